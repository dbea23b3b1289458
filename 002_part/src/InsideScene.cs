/*
 * Moves a camera and the point it looks at along two iTween paths so the view flies into or out of
 * a scene. EnterScene plays the forward paths and ExitScene plays paths named "Reverse" plus the
 * forward path name. Start hooks the camera tween's completion to animationComplete, which clears
 * animationActive and tells the controller. A mouse click during a run stops both tweens and jumps
 * the camera to the run's end point; if the run was an exit, the click also calls
 * controller.LeaveNow.
 */
using UnityEngine;

[ExecuteInEditMode]
public class InsideScene : MonoBehaviour {
	
	// Always set the camera object! None objects need set anytime
	public Camera cam;
	public Transform camTarget;
	public InsideSceneController controller;
	public iTweenEvent twCam;
	public iTweenEvent twCamTarget;
	public iTweenPath pCam;
	public iTweenPath pCamTarget;
	public bool fog;
	public Color ambient = new Color(0.4f,0.4f,0.4f);
	
	public bool showgui = true;
	public bool animationActive {
		get; private set;
	}
	/// <summary>
	/// Direction of the current run: EnterScene sets it to true and ExitScene sets it to false.
	/// StopAnimation and Update read it.
	/// </summary>
	private bool animationEndInside;
	
	// Use this for initialization
	private void Start () {
		ResetCam();
		const string strComplete = "animationComplete";
		// Only the camera tween gets the callback, so animationComplete runs once per run. The key
		// check stops a second Start from adding the same keys again.
		if(twCam != null && !twCam.Values.ContainsKey("oncomplete")) {
			twCam.Values.Add("oncomplete", strComplete);
			twCam.Values.Add("oncompletetarget", gameObject);
		}
		animationActive = false;
	}
	
	// Update is called once per frame
	private void Update () {
		if(Input.GetMouseButtonDown(0)) {
			// skip animation
			if(animationActive) {
				StopAnimation();
				// A skipped exit must still leave the scene. A skipped entry only needs the camera
				// left at the inside end.
				if(!animationEndInside) {
					controller.LeaveNow();
				}
			}
		}
	}
	
	/// <summary>
	/// With true, the camera goes to the first node of pCam and faces the first node of pCamTarget;
	/// with false, both use the last nodes. It always ends in animationComplete, so
	/// controller.animDone also runs from Start.
	/// </summary>
	public void ResetCam(bool toBeginning = true) {
		if(toBeginning) {
			if(pCam != null && cam != null) {
				cam.transform.position = pCam.nodes[0];
			}
			if(pCamTarget != null) {
				if(cam != null) {
					cam.transform.LookAt(pCamTarget.nodes[0]);
				}
				if(camTarget != null) {
					camTarget.position = pCamTarget.nodes[0];
				}
			}
		}
		else {
			if(pCam != null && cam != null) {
				cam.transform.position = pCam.nodes[pCam.nodeCount-1];
			}
			if(pCamTarget != null) {
				if(cam != null) {
					cam.transform.LookAt(pCamTarget.nodes[pCamTarget.nodeCount-1]);
				}
				if(camTarget != null) {
					camTarget.position = pCamTarget.nodes[pCamTarget.nodeCount-1];
				}
			}
		}
		animationComplete();
	}
	
	public void EnterScene() {
		if(pCam != null && twCam != null && twCamTarget != null && pCamTarget != null) {
			twCam.Values["path"] = pCam.pathName;
			twCamTarget.Values["path"] = pCamTarget.pathName;
			
			twCamTarget.Play();
			twCam.Play();
			
			animationActive = true;
			animationEndInside = true;
		}
	}
	
	public void ExitScene() {
		if(pCam != null && twCam != null && twCamTarget != null && pCamTarget != null) {
			
			// The reverse paths must exist under the name "Reverse" plus the forward path name, or
			// the tweens have no path to follow.
			twCam.Values["path"] = "Reverse" + pCam.pathName;
			twCamTarget.Values["path"] = "Reverse" + pCamTarget.pathName;
			
			twCam.Play();
			twCamTarget.Play();
			
			animationActive = true;
			animationEndInside = false;
		}
	}
	
	public void animationComplete() {
		if(animationActive) {
			animationActive = false;
		}
		if(controller != null) {
			controller.animDone();
		}
	}
	
	public void StopAnimation() {
		if(twCam != null)  {
			twCam.Stop();
		}
		if(twCamTarget != null) {
			twCamTarget.Stop();
		}
		// This must be tested before ResetCam, because ResetCam clears animationActive through
		// animationComplete. After an entry it resets to the last nodes; after an exit it resets
		// to the first nodes.
		if(animationActive) {
			ResetCam(!animationEndInside);
		}
	}
	
	private void OnGUI() {
	}
}
