/*
 * A timed effect that switches itself on, starts the base timers, and then moves to the
 * destination as its local position.
 */
using UnityEngine;

public class PlacedEffectControl : SimpleEffectControl {
	
	public override void StartEffect(Vector3 destination, BattleCharBehaviour caster) {
        gameObject.SetActive(true);
        base.StartEffect(destination, caster);
        transform.localPosition = destination;
    }
}
