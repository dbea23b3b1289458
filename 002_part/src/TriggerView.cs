/*
 * Forwards trigger entry and exit to msgtarget by SendMessage, passing this object's name; when
 * oneshot is set, entry is forwarded only once.
 */
using UnityEngine;

public class TriggerView : MonoBehaviour {
	public GameObject msgtarget;
	public bool alreadyshot=false;
	public bool oneshot=true;
	protected virtual void OnTriggerEnter(){
		if ((!alreadyshot)||(!oneshot)){
			alreadyshot=true;
			msgtarget.SendMessage("triggerEntered", gameObject.name);
		}
	}
	protected virtual void OnTriggerExit(){
		msgtarget.SendMessage("triggerLeft", gameObject.name);
	}
}
