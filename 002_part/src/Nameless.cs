/*
 * Swaps a standing model for a destroyed one when the state becomes "destroy", with an emitter
 * running alongside. doDestroy times two events from the same start: the swap at replaceStat
 * seconds and the emitter shutdown at emitterTotal seconds.
 */
using UnityEngine;
using System.Collections;

public class Nameless : DungeonInteractionObject
{
	
	public GameObject standing;
	public GameObject destroyed;
	public float replaceStat=2;
	public GameObject emitter;
	public float emitterTotal=3;
	
		
	void Start () {
		emitter.SetActive(false);
		destroyed.SetActive(false);
	}
	
	private IEnumerator doDestroy(){
		emitter.SetActive(true);
		// With the defaults of 2 and 3, the swap happens at 2 seconds and the emitter stops at 3
		// seconds.
		if (emitterTotal>replaceStat){
			yield return new WaitForSeconds(replaceStat);
			setState("done");
			
			yield return new WaitForSeconds(emitterTotal-replaceStat);
			emitter.SetActive(false);
		}else{
			yield return new WaitForSeconds(emitterTotal);
			emitter.SetActive(false);
			
			if (replaceStat-emitterTotal>0){
				yield return new WaitForSeconds(replaceStat-emitterTotal);
			}
			setState("done");
		}
	}
	
	public override void setState(string newstate)
	{
		base.setState(newstate);
		if (newstate=="destroy"){
			StartCoroutine(doDestroy());
		}
		if (newstate=="done"){
			standing.SetActive(false);
			destroyed.SetActive(true);
		}
		
	}
}
