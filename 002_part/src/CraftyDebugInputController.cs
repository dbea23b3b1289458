using UnityEngine;
using System.IO; // streamreader

/// <summary>
/// Debug movement: walk or run, turn or strafe, and stop before stepping onto water.
/// </summary>
public class CraftyDebugInputController : MonoBehaviour {
	
	CharacterMotor motor;
	CraftyMouseLook bodyLook;
	CraftyMouseLook camLook;
	
	public float rotationSpeed;
	public bool strafeActive;
	public float ccSkinWidth = 0.03f;
	public float slopeDetectionDistance = 0.34f;
	public float runSpeed = 10.0f;
	public float walkSpeed = 4.0f;
	
	static CraftyDebugInputController cic;
	
	//
	// MonoBehaviour Functions
	//
	
	// Use this for initialization
	void Start () {
		cic = this;
		motor = GetComponent<CharacterMotor>();
		bodyLook = GetComponent<CraftyMouseLook>();
	}
	
	// Update is called once per frame
	void Update () {
		// Start is retried here while the motor is still missing; Update returns until it is
		// found.
		if (motor==null) { Start(); } // weird race cond. with mainmenu scene.
		if (motor==null) { return; } // weird race cond.

		// MOVEMENT
		if (Input.GetButton("runModifier")) {
			motor.movement.maxForwardSpeed = runSpeed;
			motor.movement.maxSidewaysSpeed = runSpeed;
		} else {
			motor.movement.maxForwardSpeed = walkSpeed;
			motor.movement.maxSidewaysSpeed = walkSpeed;
		}

		if (Input.GetButtonDown("strafeToggle")) { strafeActive = !strafeActive; }
		Vector3 direction;
		if (strafeActive) {
			direction = new Vector3(Input.GetAxis("Horizontal"), 0, Input.GetAxis("Vertical"));
		} else {
			direction = new Vector3(0, 0, Input.GetAxis("Vertical"));
			float curRotAngle = Input.GetAxis("Horizontal")*rotationSpeed*Time.deltaTime;
			transform.Rotate(Vector3.up * curRotAngle);
		}
		
		// Cancel movement-lag if direction a unit-vec.
		if (direction!=Vector3.zero) {
			// The input is normalised and then scaled by its squared length, capped at 1: an axis
			// value of 0.5 gives speed 0.25 and diagonal input is never faster than 1.
			float tmpl = direction.magnitude;
			direction = direction / tmpl;
			// Alternativ: begrenzen...
			tmpl = Mathf.Min(1, tmpl);
			tmpl = tmpl*tmpl; // TESTTESTTEST, anlaufenden char simulieren.
			direction = direction * tmpl;
		}
		
		// Mouselook-feature
		if (Input.GetButtonDown("toggleMouselook")) {
			toggleMouselook();
		}
		
		Vector3 deltapos = transform.rotation * direction;
		
		// water-check - human backwards movement noklipper
		if (hasWater(deltapos)) {
			// Stepping toward water pushes the motor backwards and drops this frame's move input.
			motor.SetVelocity(deltapos*-1);
			deltapos=Vector3.zero;
		}
		
		motor.inputMoveDirection = deltapos;
		motor.inputJump = false;
	}
	
	void OnExternalVelocity() {
	}
	
	private bool hasWater(Vector3 deltapos) {
		// get the position in the direction moving
		Vector3 poschr = transform.position+deltapos;
		// cast ray downwards at that pos
		Ray ray = new Ray(poschr,Vector3.down);
		RaycastHit hit;
		// The probe is a 4-unit ray straight down from the spot one move step ahead.
		if (Physics.Raycast(ray,out hit, 4.0f)) {
			if (hit.collider.gameObject.layer==LayerMask.NameToLayer("Water")) {
				Debug.DrawRay(ray.origin, ray.direction.normalized*hit.distance, Color.blue, 10);
				return true;
			}
		}
		return false; // not really interesting, we're on the ground, aren't we? .... or?
	}
	
	//
	// Custom Functions
	//
	public static void setMouselook(bool enable) {
		// Sets the opposite state first so the toggle below lands on the requested one.
		cic.bodyLook.enabled = !enable;
		cic.toggleMouselook();
	}
	
	private void toggleMouselook() {
		if (bodyLook.enabled) {
			bodyLook.enabled = false;
			Screen.showCursor = !bodyLook.enabled;
			Screen.lockCursor = bodyLook.enabled;
		} else {
			bodyLook.enabled = true;
			Screen.showCursor = !bodyLook.enabled;
			Screen.lockCursor = bodyLook.enabled;
		}
	}
}
