using UnityEngine;
using System.Collections;

/// <summary>
/// A chest of a dungeon floor, found by chestid on its floor; its loot is the item set
/// "chest_floor_chestid" of the dungeon state. A click goes to DungeonView.chestClicked, where the
/// script may answer first; else a locked chest offers lock picking and Foramen, an unlocked one
/// opens: playOpen raises the lid and then calls back (loot), TriggerClose lowers it after looting.
/// The lid turns about its local x axis (its hinge) by openAngle and is modelled shut.
/// </summary>
public class Chest : DungeonInteractionObject {
	public int chestid;
	public Transform lid;
	public float openAngle = -80f;
	public float openTime = 1f;
	/// <summary>
	/// Shown while a spell opens the chest.
	/// </summary>
	public GameObject magicEffect;

	private bool hasShutRotation;
	private Quaternion shutRot;

	public delegate void Callback();

	void Start () {
		if (magicEffect!=null){
			magicEffect.SetActive(false);
		}
	}

	private Transform lidTrans {
		get { return lid!=null ? lid : transform; }
	}

	private Quaternion shutRotation {
		get {
			if (!hasShutRotation){
				shutRot=lidTrans.localRotation;
				hasShutRotation=true;
			}
			return shutRot;
		}
	}

	public void playOpen(bool wasmagical, Callback cb) {
		StopAllCoroutines();
		if (magicEffect!=null){
			magicEffect.SetActive(wasmagical);
		}
		StartCoroutine(turnLid(shutRotation*Quaternion.Euler(openAngle, 0f, 0f), cb));
	}

	public void TriggerClose() {
		StopAllCoroutines();
		StartCoroutine(turnLid(shutRotation, null));
	}

	IEnumerator turnLid(Quaternion target, Callback done) {
		Transform t=lidTrans;
		Quaternion from=t.localRotation;
		float elapsed=0f;
		while (elapsed<openTime){
			elapsed+=Time.deltaTime;
			t.localRotation=Quaternion.Slerp(from, target, elapsed/openTime);
			yield return null;
		}
		t.localRotation=target;
		if (magicEffect!=null){
			magicEffect.SetActive(false);
		}
		if (done!=null){
			done();
		}
	}

	public void OnClick(){
		// Ignores anything but the left mouse button.
		if((UICamera.currentTouchID != -1)) return;
		Vector3 relpos=MCP.cp.ap.loc.coords-transform.position;
		// clickDist is compared with the squared distance.
		if (relpos.sqrMagnitude<=DungeonView.clickDist){
			((DungeonView)MCP.mInst.currentLocation).chestClicked(this);
		}
	}
}
