using UnityEngine;
using System.Collections;
using PRIVIVAN.Model;

/// <summary>
/// A plain dungeon door: its leaf swings about its own vertical axis (the hinge) by openAngle.
/// It stands open while unlocked (open, opened) or broken in (wedged), and shut while locked or
/// with a broken lock. The leaf is modelled shut. A click goes to DungeonView.doorClicked, where
/// the script may answer first; else a locked door offers run-in, lock picking and Foramen.
/// </summary>
public class DungeonDoor : Door {
	public Transform leaf;
	public float openAngle = 90f;
	public float swingTime = 1f;
	/// <summary>
	/// Shown while a spell opens the door.
	/// </summary>
	public GameObject magicEffect;

	private bool hasShutRotation;
	private Quaternion shutRot;

	void Start () {
		if (magicEffect!=null){
			magicEffect.SetActive(false);
		}
	}

	private Transform leafTrans {
		get { return leaf!=null ? leaf : transform; }
	}

	// the modelled pose, taken at the first use (the floor may still be inactive then)
	private Quaternion shutRotation {
		get {
			if (!hasShutRotation){
				shutRot=leafTrans.localRotation;
				hasShutRotation=true;
			}
			return shutRot;
		}
	}

	private static bool isOpen(LockableState which) {
		return which==LockableState.open || which==LockableState.opened || which==LockableState.wedged;
	}

	public override void forceDoorState(LockableState which) {
		base.forceDoorState(which);
		showState(which, false, false);
	}

	public override void setDoorState(LockableState which, bool wasmagical=false) {
		bool wasOpen=isOpen(lockstate);
		base.setDoorState(which, wasmagical);
		if (isOpen(which)!=wasOpen){
			showState(which, true, wasmagical);
		}
	}

	private void showState(LockableState which, bool animated, bool wasmagical) {
		Quaternion target=shutRotation;
		if (isOpen(which)){
			target=shutRotation*Quaternion.Euler(0f, openAngle, 0f);
		}
		StopAllCoroutines();
		// A door on an inactive floor cannot run a coroutine; it takes its pose at once.
		animated=animated && gameObject.activeInHierarchy;
		if (magicEffect!=null){
			magicEffect.SetActive(animated && wasmagical);
		}
		if (animated){
			StartCoroutine(swing(target));
		}else{
			leafTrans.localRotation=target;
		}
	}

	IEnumerator swing(Quaternion target) {
		Transform t=leafTrans;
		Quaternion from=t.localRotation;
		float elapsed=0f;
		while (elapsed<swingTime){
			elapsed+=Time.deltaTime;
			t.localRotation=Quaternion.Slerp(from, target, elapsed/swingTime);
			yield return null;
		}
		t.localRotation=target;
		if (magicEffect!=null){
			magicEffect.SetActive(false);
		}
	}

	public void OnClick(){
		// Ignores anything but the left mouse button.
		if((UICamera.currentTouchID != -1)) return;
		Vector3 relpos=MCP.cp.ap.loc.coords-transform.position;
		// clickDist is compared with the squared distance.
		if (relpos.sqrMagnitude<=DungeonView.clickDist){
			((DungeonView)MCP.mInst.currentLocation).doorClicked(this);
		}
	}
}
