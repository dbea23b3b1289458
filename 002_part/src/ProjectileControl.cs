/*
 * Flies an effect in a straight line to a target, plays an impact, and destroys itself, reporting
 * impact and completion to the caster. state runs 0 idle, 1 flying, 2 impact playing, 3 finishing
 * and 4 done. StartEffect sets 1 and Update does the rest.
 */
using UnityEngine;

public class ProjectileControl : EffectControl {
	public float impactDuration = 2;
	public float speed = 1;
	public bool deactivateMain = true;

	public GameObject mainEffect;
	public GameObject impactEffect;

	Vector3 dir;
	Vector3 dest;
	float timeRemain;
    float lastdist;
    Transform cTrans;

	void Start() {
		state = 0;
        mainEffect.SetActive(false);
        if (impactEffect != null) {
            impactEffect.SetActive(false);
        }
        // StartEffect uses cTrans, so it depends on Start having run.
        cTrans = transform;
	}
	
	public override void StartEffect(Vector3 destination, BattleCharBehaviour caster) {
		state = 1;

        dest = destination;
        // The aim point is 0.9 units above the given destination.
        dest.y = destination.y + 0.9f;
		// Start looking at destination
		cTrans.LookAt(dest);
		// get direction
		dir =  dest - cTrans.position;

        lastdist = dir.sqrMagnitude;
        dir.Normalize();
		// dir is now the velocity per second, so speed 10 moves 10 units each second whatever the
		// distance.
		dir *= speed;

		origin = caster;
		mainEffect.SetActive (true);
	}

	void Update () {
		if (state == 1) { 
			// Move projectile
			cTrans.position += dir*Time.deltaTime;
			// check distance to impact
			Vector3 v = cTrans.position-dest;
			// Impact triggers within about 0.32 units (0.1 squared) or as soon as the distance
			// grows, so a projectile that overshoots still hits.
			if (v.sqrMagnitude < 0.1f || lastdist < v.sqrMagnitude) {
				//tell battlecontroller impact has happened
				origin.effectImpact();

				state = 2;
				timeRemain = impactDuration;

				mainEffect.SetActive(!deactivateMain);
                if (impactEffect != null) {
                    impactEffect.SetActive(true);
                }
			} else {
                lastdist = v.sqrMagnitude;
            }
		} else if (state == 2) {
			// decrease time
			timeRemain -= Time.deltaTime;
			// if below 0 -> finished
			if (timeRemain <= 0)  {
				state = 3;
                if (impactEffect != null) {
                    impactEffect.SetActive(false);
                }
			}
		}

		// This is checked after state 2 so completion is reported in the same frame the impact
		// time runs out. State 4 stops any further reports.
		if (state == 3) {
			//tell battlecontroller effect done
			origin.effectDone();
			state = 4;
			Destroy(gameObject,0.01f);
		}

	}
}
