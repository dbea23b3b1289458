/*
 * Lets a click on a stair act like walking into a trigger. Only clicks with touch id -1 that are
 * within DungeonView.clickDist squared distance of the camera fire it, and they can fire it
 * repeatedly because oneshot is cleared.
 */
using UnityEngine;

public class Stair : TriggerView
{
	public string targetStair=string.Empty;
	public string targetName = "dungeon_1";
	// Use this for initialization
	void Start () {
		oneshot=false;
		gameObject.layer = LayerMask.NameToLayer("DungeonClickable");
	}
	
	void OnClick(){
		if((UICamera.currentTouchID != -1)) return;
		Vector3 campos=MCP.cp.ap.loc.coords;
		Vector3 relpos=campos-transform.position;
		if (relpos.sqrMagnitude<=DungeonView.clickDist){
			OnTriggerEnter();
		}else{
			Debug.Log("Stair too far with "+relpos.sqrMagnitude.ToString()+" sqr",this);
		}
	}
}
