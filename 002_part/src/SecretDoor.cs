using UnityEngine;
using System.Collections;

public class SecretDoor : Door {
	public AnimationClip toopen;
	public AnimationClip toclose;
	public Animation anim;
	public GameObject emitter;
	public GameObject emitter2;
	public float emitterduration=5;
	
	// Use this for initialization
	void Start () {
		if (emitter!=null){
			emitter.SetActive(false);
		}
		if (emitter2!=null){
			emitter2.SetActive(false);
		}
	}
	//USE for initial states (applied immediatly withour playing turn animation)
	public override void forceDoorState(PRIVIVAN.Model.LockableState which){
		if (which==PRIVIVAN.Model.LockableState.opened){
			// Jumps to the clip's end so the door shows open at once; a shared clip may have been
			// left at reverse speed by a close.
			anim[toopen.name].speed = 1.0f;
			anim[toopen.name].time = toopen.length;
			anim.Play(toopen.name);				
		}else{
			// One shared clip is closed by playing it backwards from its start.
			if (toclose.name==toopen.name){
				anim[toclose.name].time = 0.0f;
				anim[toclose.name].speed = -1.0f;
			}else{
				// Separate close clip is placed at its end so it shows its end pose.
				anim[toclose.name].time = toclose.length;
			}
			anim.Play(toclose.name);
		}
		lockstate=which;
	}
	
	IEnumerator handleEmitter(){
		emitter.SetActive(true);
		if (emitter2!=null){ emitter2.SetActive(true); }
		yield return new WaitForSeconds(emitterduration);
		emitter.SetActive(false);
		if (emitter2!=null){ emitter2.SetActive(false); }
	}
	
	public override void setDoorState(PRIVIVAN.Model.LockableState which, bool wasmagical=false)
  {
	if (which!=lockstate){
		if (which==PRIVIVAN.Model.LockableState.opened){
			 // unlocked - open
			if (toclose.name==toopen.name){
				// A shared clip may have been left at reverse speed by a close.
				anim[toopen.name].speed = 1.0f;
			}
			anim[toopen.name].time = 0.0f;
			anim.Play(toopen.name);
			
		}else{ // locked - close
			if (toclose.name==toopen.name){
				// Reverse playback of a shared clip starts at its end and runs back to 0.
				anim[toclose.name].time = toclose.length;
				anim[toclose.name].speed = -1.0f;
			}else{
				anim[toclose.name].time = 0;
			}
			anim.Play(toclose.name);
		}
		// Emitter2 only plays when emitter is set.
		if (emitter!=null){
			StartCoroutine(handleEmitter());
		}
		lockstate=which;
		
		dds[internalname] = which;
	}
  }
	public void OnClick(){
		// Ignores anything but the left mouse button.
		if((UICamera.currentTouchID != -1)) return;
		Vector3 campos=MCP.cp.ap.loc.coords;
		Vector3 relpos=campos-transform.position;
		// clickDist is compared with the squared distance.
		if (relpos.sqrMagnitude<=DungeonView.clickDist){
			((DungeonView)MCP.mInst.currentLocation).secretDoorClicked(this);
		}
	}
}
