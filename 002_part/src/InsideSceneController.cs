using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class InsideSceneController : MonoBehaviour
{
	/// <summary>
	/// Write-only; caches BuildingData from the given object and throws MissingComponentException
	/// when the object is null or lacks that component.
	/// </summary>
	public virtual GameObject house
	{
		set
		{
			if (value != null)
			{
				bd = value.GetComponent<BuildingData>();
				if (bd == null)
				{
					throw new MissingComponentException("HouseController needs Component BuildingData attached");
				}
			}
			else
			{
				throw new MissingComponentException("InsideSceneController needs Component BuildingData attached");
			}
		}
	}

	public InsideScene ins;

	protected BuildingData bd;

	protected string todo = string.Empty;

	protected float timetowait;

	protected bool entering = true;

	private bool animationSkip;

	private bool enterActive;

	protected string music = "tavern";

	private string _dbg;

	public abstract void handleMenuClick(int clickid);

	public abstract void setMenu();

	public abstract bool handles(string which);

	public abstract string getLocationCap();

	protected string defaultname = "INSSC";

	protected virtual string myname
	{
		get
		{
			try
			{
				// Any failure here, such as bd being null or ut2 not convertible, falls back to
				// defaultname.
				int id = Convert.ToInt32(bd.ut2);
				return CraftyLocalization.Loca(MCP.mInst.currentLocation.intname + "_" + id, new object[0]);
			}
			catch (Exception)
			{
				return defaultname;
			}
		}
	}

	protected bool hadMouselook;

	protected Color beforeAmbilight;

	protected bool beforeFog;

	public virtual string debugInfo
	{
		get
		{
			return _dbg;
		}
		set
		{
			_dbg = value;
			MCP.mInst.devInfoLabel.text = _dbg;
		}
	}

	public virtual bool needsSubscene 
	{
		get
		{
			return true;
		}
	}

	public virtual void initController()
	{
		// Mouselook is remembered only when on and adsiniMouselook is off, so leaveFinalize
		// re-enables it only in that case.
		hadMouselook = CraftyInputController.getMouselook() && !CraftyInputController.cic.adsiniMouselook;
		CraftyInputController.setMouselook(false);
	}

	public virtual void Open(GameObject scene)
	{
		MCP.lockMovementScene = true;
		ins = scene.GetComponent<InsideScene>();
		ins.controller = this;
		MCP.setUIPartyCamActive(false);
		if (music != string.Empty)
		{
			MusicControl.PlayAmbient(music, false);
		}
		StartCoroutine(Enter());
	}

	protected virtual void Update()
	{
		if (todo != string.Empty)
		{
			// Only "leavenow" is acted on; any other pending value is simply cleared once the
			// timer runs out.
			timetowait -= Time.deltaTime;
			if (timetowait <= 0f)
			{
				switch (todo)
				{
				case "leavenow":
					LeaveNow();
					break;
				}
				timetowait = 0f;
				todo = string.Empty;
			}
		}
		if (Input.GetMouseButtonDown(0) && enterActive)
		{
			animationSkip = true;
		}
	}

	public virtual System.Collections.IEnumerator Leave()
	{
		entering = false;
		// A second Leave while the five-second wait is pending skips the rest of the wait.
		if (todo == string.Empty)
		{
			ins.ExitScene();
			todo = "leavenow";
			timetowait = 5f;
			debugInfo = "Leaving";
		}
		else
		{
			LeaveNow();
		}
		// No yield appears, so the whole body runs when the method is called and the result is
		// null.
		return null;
	}

	public virtual void leaveFinalize()
	{
		todo = string.Empty;
		timetowait = 0f;
		debugInfo = string.Empty;
		RenderSettings.ambientLight = beforeAmbilight;
		RenderSettings.fog = beforeFog;
		MCP.lockMovement = false;
		MCP.lockMovementScene = false;
		MCP.cp.ISactive = string.Empty;
		MCP.cp.ISid = string.Empty;
		MCP.mInst.locationLabel.text = MCP.mInst.currentLocation.displayname;
		MCP.mInst.resetController();
		if(hadMouselook)
		{
			CraftyInputController.setMouselook(true);
		}
	}

	public virtual void LeaveNow()
	{
		ins.StopAnimation();
		NGUITools.SetActive(ins.gameObject, false);
		MCP.mInst.currentLocation.gameObject.SetActive(true);
		leaveFinalize();
	}

	public virtual void animDone()
	{
	}

	protected virtual void enterPrepare(){
		entering = true;
		animationSkip = false;
		setMenu();
		initController();
		MCP.mInst.locationLabel.text = getLocationCap();
		UICraftyTooltip.ShowText(null, string.Empty);
		// Saved before the scene's ambient and fog override them, so leaveFinalize can restore
		// them.
		beforeAmbilight = RenderSettings.ambientLight;
		beforeFog = RenderSettings.fog;
		if(ins != null){
			RenderSettings.ambientLight = ins.ambient;
			RenderSettings.fog = ins.fog;
		}
		
	}
	public virtual System.Collections.IEnumerator Enter()
	{
		enterPrepare();
		ins.showgui = false;
		ins.ResetCam(true);
		MCP.mInst.currentLocation.gameObject.SetActive(false);
		NGUITools.SetActive(ins.gameObject, true);
		ins.cam.gameObject.SetActive(true);
		ins.cam.enabled = true;
		enterActive = true;
		// Real time is used, so the one-second limit ignores Time.timeScale; the loop also ends as
		// soon as Update sets animationSkip.
		for (float waitTime = Time.realtimeSinceStartup + 1f; waitTime - Time.realtimeSinceStartup > 0f && !animationSkip; )
		{
			yield return new WaitForEndOfFrame();
		}
		enterActive = false;
		if (!animationSkip)
		{
			ins.EnterScene();
		}
		else
		{
			// Skipping only resets the camera, with false instead of the true used before
			// entering, and does not call EnterScene.
			ins.ResetCam(false);
		}
		yield break;
	}
}
