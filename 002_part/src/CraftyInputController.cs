/*
 * Turns player input into first-person party movement each frame. Update first checks the movement
 * locks, then chooses run or walk speed and motion blur. It builds a move direction either by
 * strafing or by turning, blocks steps onto water and feeds the result to the CharacterMotor. A
 * coroutine started in OnEnable writes the party position to the game model every half second and
 * reveals fog of war on the map. LateUpdate tilts the party camera toward the ground slope ahead
 * unless camera mouselook is active. Mouselook switches body and camera look together and swaps
 * the cursor, and other code reaches it through the static cic.
 */
using UnityEngine;
using System.Collections;
using System.IO; // streamreader

public class CraftyInputController : MonoBehaviour {
	
	CharacterMotor motor;
	CharacterController cc;
	CraftyMouseLook bodyLook;
	/// <summary>
	/// Fetched only in toggleMouselook; while it is null or disabled, LateUpdate applies the slope
	/// tilt.
	/// </summary>
	CraftyMouseLook camLook;
	
	public float rotationSpeed;
	public bool strafeActive;
	/// <summary>
	/// When set, releasing the mouselook button turns mouselook off again, so it works as
	/// hold-to-look. The value is read from PlayerPrefs.
	/// </summary>
	public bool adsiniMouselook;
	/// <summary>
	/// Non-null only while the run button is held.
	/// </summary>
	MotionBlur mb;
	Transform mtrans;
	int waterlayer;
	public float ccSkinWidth = 0.03f;
	public float slopeDetectionDistance = 0.34f;
	public float runSpeed = 10.0f;
	public float walkSpeed = 4.0f;
	/// <summary>
	/// Base camera pitch in degrees, added to the slope angle and used alone when the slope ray
	/// hits nothing.
	/// </summary>
	public float slopeDelta = -5;
	
	public static CraftyInputController cic;
	
	//
	// MonoBehaviour Functions
	//
	
	// Use this for initialization
	void Start () {
		cic = this;
		motor = GetComponent<CharacterMotor>();
		cc = GetComponent<CharacterController>();
		bodyLook = GetComponent<CraftyMouseLook>();
		mtrans = transform;
		DontDestroyOnLoad(gameObject); // cause: child of playercontainer.
		waterlayer = LayerMask.NameToLayer("Water");
		strafeActive = PlayerPrefs.GetInt("strafeActive",0)==1;
		adsiniMouselook = PlayerPrefs.GetInt("mouselook_adsini",0)==1;
	}
	
	void OnEnable() {
		mtrans = transform; // OnEnable runs before Start, and the coroutine's first pass at once
		StartCoroutine(UpdatePartyPosition());
	}
	
	// Update is called once per frame
	void Update () {
		if (motor==null) { Start(); } // weird race cond. with mainmenu scene.
		if (motor==null) { return; } // weird race cond.
		
		if (Input.GetButtonDown("toggleMouselook")) {
			Debug.Log("Movement locked state: " + MCP.lockMovement + " / " + MCP.lockMovementScene + " / " + UICamera.inputHasFocus + " / " + !MCP.canMove + "\n" + MCP.cp.ap.whyCantMove());
		}
		
		// While any lock is active, mouselook is switched off and motor input is zeroed, and the
		// method returns before any movement. Head bobbing and footsteps stop only for
		// lockMovement or when the party itself cannot move.
		if (MCP.lockMovement || MCP.lockMovementScene || UICamera.inputHasFocus || !MCP.canMove) {
				if (bodyLook.enabled) {
					toggleMouselook();
				}
				motor.inputMoveDirection = Vector3.zero;
				motor.inputJump = false;
				if (MCP.lockMovement || !MCP.cp.ap.canMove) {
					MCP.mInst.partycam.BroadcastMessage("setBobbingEffect",0f,SendMessageOptions.DontRequireReceiver);
					FootstepSoundControl.moving=0;
				}
				// only warn on a movement input
				if (!MCP.lockMovement && Input.GetAxis("Vertical")!=0) {
					// Warns only on forward or back input and never under lockMovement.
					MCP.warnCantMove();
				}
			return;

		}

		// MOVEMENT
		bool run = false;
		if (Input.GetButton("runModifier")) {
			// The blur component is fetched and enabled on the first running frame. Releasing run
			// disables and forgets it, so it is fetched again next time.
			if (mb == null) {
				// clean required, if mainmenu is being loaded.
				mb = MCP.mInst.partycam.GetComponent<MotionBlur>();
				mb.enabled = true;
			}
			motor.movement.maxForwardSpeed = runSpeed;
			motor.movement.maxSidewaysSpeed = runSpeed;
			run=true;
		} else {
			if (mb != null) {
				mb.enabled = false;
				mb = null;
			}
			motor.movement.maxForwardSpeed = walkSpeed;
			motor.movement.maxSidewaysSpeed = walkSpeed;
		}

		// The strafe setting is saved at once, and Start reads it back.
		if (Input.GetButtonDown("strafeToggle")) { strafeActive = !strafeActive; PlayerPrefs.SetInt("strafeActive",(strafeActive)?(1):(0)); }
		Vector3 direction;
		if (strafeActive) {
			direction = new Vector3(Input.GetAxis("Horizontal"), 0, Input.GetAxis("Vertical"));
		} else {
			direction = new Vector3(0, 0, Input.GetAxis("Vertical"));
			// Without strafing, the horizontal axis turns the body at rotationSpeed degrees per
			// second instead of sidestepping.
			float curRotAngle = Input.GetAxis("Horizontal")*rotationSpeed*Time.deltaTime;
			mtrans.Rotate(Vector3.up * curRotAngle);
		}
		
		// Cancel movement-lag if direction a unit-vec.
		if (direction!=Vector3.zero) {
			// Normalizes the input, then scales it by the square of its clamped length. The
			// diagonal (1,0,1), of length 1.41, becomes unit length, and a half-pressed stick at
			// 0.5 moves at 0.25.
			float tmpl = direction.magnitude;
			direction = direction / tmpl;
			// Alternativ: begrenzen...
			tmpl = Mathf.Min(1, tmpl);
			tmpl = tmpl*tmpl; // TESTTESTTEST, anlaufenden char simulieren.
			direction = direction * tmpl;
		}
		
		if (MCP.mInst.partycam != null) {
			MCP.mInst.partycam.BroadcastMessage("setBobbingEffect",Mathf.Abs(Input.GetAxis("Vertical")));
		}

		// Mouselook-feature
		if (Input.GetButtonDown("toggleMouselook")) {
			toggleMouselook();
		}
		// Hold-to-look mode: releasing the button undoes the toggle made when it was pressed.
		if (Input.GetButtonUp("toggleMouselook") && adsiniMouselook && bodyLook.enabled) {
			toggleMouselook();
		}
		
		// *** FOOTSTEP SOUND ***
		if (direction.sqrMagnitude <= 0.1f) {
			FootstepSoundControl.moving=0;
		} else {
			FootstepSoundControl.moving=(run)?(2):(1);
		}

		// Rotates the input from body space into world space.
		Vector3 deltapos = mtrans.rotation * direction;
		
		// water-check - human backwards movement noklipper
		if (hasWater(deltapos)) {
			// A step toward water pushes the body back at the opposite velocity, and this frame's
			// move input is dropped.
			motor.SetVelocity(deltapos*-1);
			deltapos=Vector3.zero;
		}
		
		motor.inputMoveDirection = deltapos;
		motor.inputJump = false;
	}
	
	/// <summary>
	/// Samples the ground one step ahead with a 4-unit downward ray. It is true only when the first
	/// collider hit is on the Water layer.
	/// </summary>
	private bool hasWater(Vector3 deltapos) {
		// get the position in the direction moving
		Vector3 poschr = mtrans.position+deltapos;
		// cast ray downwards at that pos
		Ray ray = new Ray(poschr,Vector3.down);
		RaycastHit hit;
		if (Physics.Raycast(ray,out hit, 4.0f)) {
			// CACHING!
			if (hit.collider.gameObject.layer==waterlayer) {
				Debug.DrawRay(ray.origin, ray.direction.normalized*hit.distance, Color.blue, 10);
				return true;
			}
		}
		return false; // not really interesting, we're on the ground, aren't we? .... or?
	}
	
	private IEnumerator UpdatePartyPosition() {
		while(true) {
			// Skipped while there is no party model or movement is locked; otherwise it runs every
			// 0.5 seconds.
			if (MCP.cp != null && !MCP.lockMovement && !MCP.lockMovementScene) {
				MCP.cp.setLocation(mtrans.position,mtrans.rotation.eulerAngles.y);
				if (MCP.mInst.mapActive) {
					MCP.mInst.mapsys.RevealFogOfWarAtPoint(mtrans.position);
				}
			}
			yield return new WaitForSeconds(0.5f);
		}
	}
	
	void LateUpdate() {
		if (MCP.mInst.partycam!=null) {
			// Slope-detection-raycast / partyview-rotation
			if (camLook==null || !camLook.enabled) {
				// The ray starts slopeDetectionDistance ahead of the body and is cast 2 units down
				// against the Default layer only.
				Vector3 odir = mtrans.position+mtrans.rotation*Vector3.forward*slopeDetectionDistance;
				Ray ray = new Ray(odir,Vector3.down);
				RaycastHit hit;
				float targetAngle=slopeDelta; // return to default.
				Quaternion cq = MCP.mInst.partycam.transform.rotation;
				Vector3 ea = cq.eulerAngles;
	
				int layerMask = 1 << LayerMask.NameToLayer("Default");
				if (Physics.Raycast(ray,out hit,2f,layerMask)) {
					Debug.DrawRay(ray.origin, ray.direction.normalized*hit.distance);
					// Subtracting half the controller height and the skin width leaves the drop
					// below the feet. A drop of 0.34 at distance 0.34 gives atan(1) = 45 degrees,
					// plus slopeDelta -5, a 40-degree downward pitch.
					float effdistance = hit.distance-cc.height/2-ccSkinWidth;
					targetAngle = 360/(2*Mathf.PI)*Mathf.Atan(effdistance/slopeDetectionDistance) + slopeDelta;
				} else {
					Debug.DrawRay(ray.origin, ray.direction.normalized*2, Color.red);
				}
				if (ea.x != targetAngle) {
					Quaternion newrot = Quaternion.identity;
					newrot.eulerAngles = new Vector3(targetAngle,cq.eulerAngles.y,cq.eulerAngles.z);
					// Each frame covers a deltaTime fraction of the remaining turn, about 1.7
					// percent at 60 fps, which eases the camera in.
					newrot = Quaternion.Slerp(cq,newrot,Time.deltaTime);
					MCP.mInst.partycam.transform.rotation = newrot;
				}
			}
		}
	}
	
	//
	// Custom Functions
	//
	public static bool getMouselook() {
		return cic.bodyLook.enabled;
	}
	
	public static void setMouselook(bool enable) {
		// Sets body look to the opposite of the request and then toggles it, so it ends in the
		// requested state. This needs Start to have run so that cic is set.
		cic.bodyLook.enabled = !enable;
		cic.toggleMouselook();
	}
	
	private void toggleMouselook() {
		// The camera look is fetched on every toggle, and its Y rotation is reset before it is
		// enabled.
		camLook = MCP.mInst.partycam.GetComponent<CraftyMouseLook>();
		if (bodyLook.enabled) {
			bodyLook.enabled = false;
			camLook.enabled = false;
			MCP.toggleCursor(true);
		} else {
			camLook.resetRotationY();
			bodyLook.enabled = true;
			camLook.enabled = true;
			MCP.toggleCursor(false);
		}
	}
}
