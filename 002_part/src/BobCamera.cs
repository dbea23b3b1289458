/*
 * Bobs the object each physics step: while bobbingEffect is nonzero, one local coordinate, picked
 * by axis, follows a sine wave around midpoint, scaled by bobbingAmount and bobbingEffect; at zero
 * it stays at midpoint. The other two coordinates keep their values.
 */
using UnityEngine;

public class BobCamera : MonoBehaviour {
	
	public enum Axis { x, y, z };
	public Axis axis = Axis.y; 
	public float bobbingSpeed = 0.18f; 
	public float bobbingAmount = 0.2f; 
	public float midpoint = 2.0f; 
	private float timer = 0.0f; 
	
	public float bobbingEffect = 0;

	//*** Cache Transform
	private Transform t;
	
	void Start() {
		t = transform;
	}

	void setBobbingEffect( float val ) {
		bobbingEffect = Mathf.Clamp(val,0f,1f);
	}
	
	void FixedUpdate () {
		// *** Calculate what the new position should be
		float waveslice = 0.0f; 
		float newposition = midpoint;
		Vector3 localpos = t.localPosition;
		
		if (bobbingEffect == 0) {
			// A zero effect resets the phase, so the next bob starts from sin(0) at midpoint.
			timer = 0.0f; 
		} else {
			waveslice = Mathf.Sin(timer);
			timer = timer + bobbingSpeed;
			if (timer > Mathf.PI * 2) {
				timer = timer - (Mathf.PI * 2); 
			}
		}
		
		if (waveslice != 0) {
			float translateChange = waveslice * bobbingAmount;
			// Clamped again because the public field can be set outside 0..1 directly. For
			// example, sine 1, amount 0.2 and effect 0.5 give 2 + 0.1 = 2.1.
			float effect = Mathf.Clamp(bobbingEffect, 0f, 1f);
			translateChange = effect * translateChange;
			newposition = midpoint + translateChange;
		} 
		
		// *** Apply position to the object
		switch (axis) {
		case Axis.x:
			localpos.x = newposition;
			break;
		case Axis.y:
			localpos.y = newposition;
			break;
		case Axis.z:
			localpos.z = newposition;
			break;
		}
		t.localPosition = localpos; 
	}
}
