/*
 * Reports impact and then completion to the caster after two delays, both timed from StartEffect,
 * and then destroys itself. With the defaults, impact comes at 1 second and completion at 3,
 * moving state from 1 to 2 to 3.
 */
using UnityEngine;
using System.Collections;

public class SimpleEffectControl : EffectControl {
	public float impactDuration = 1;
	public float effectDuration = 3;
	
	public override void StartEffect(Vector3 destination, BattleCharBehaviour caster) {
		state = 1;
		origin = caster;
		StartCoroutine(delayImpact());
		StartCoroutine(delayDone());
	}
	
	IEnumerator delayImpact() {
		yield return new WaitForSeconds(impactDuration);
		state++;
		origin.effectImpact();
	}
	
	IEnumerator delayDone() {
		yield return new WaitForSeconds(effectDuration);
		state++;
		origin.effectDone();
		
		Destroy(gameObject,0.01f);
	}	
}
