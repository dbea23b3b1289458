using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using PRIVIVAN.Model;

[RequireComponent(typeof(CharacterController))]
[RequireComponent(typeof(HighlightableObject))]
[RequireComponent(typeof(BattleCharAccessory))]
public class BattleCharBehaviour : MonoBehaviour {
	
	// State stuff
	public BattleCharacter data;
	
	private HighlightableObject ho;
	private Color colflyover = new Color(0f,1f,0f,0.5f);
	private Color coltarget  = new Color(1f,0f,0f,0.5f);
	private Color colcurrent = new Color(0f,0f,1f,0.5f);
	private bool _iscurrent;
	private bool _isflyover;

	private string charState = "none";
	// Movement around the board.
	private List<Tile> pathToFollow;
	private float rotationSpeed = 135f;

	// The turnin and attacking params
	public bool divertAttack;
	private Point dest;
	private string destResponse;
	public ActionChoice chosenaction;
	public Transform IKBlock;
	private string vischar;

	// state machine's substate
	public BattleController bc;
	public float facingDelta;
	public BattleCharUI ui = null;
	private float tempDelta = 0;

	// animation stuff
	private Animator anim;
	private bool isRanged;
	private float nextIdleBreak;
	private static int idleState = Animator.StringToHash("Base Layer.BattleIdle");
	private static int[] hitstates = new int[3] {
		Animator.StringToHash("GetHit.hitfront"),
		Animator.StringToHash("GetHit.blockinghit"),
		Animator.StringToHash("GetHit.blocking")
	};
	private static int attack1 = Animator.StringToHash("Attack.attack1");
	private static int attack2 = Animator.StringToHash("Attack.attack2");
	private static int shoot   = Animator.StringToHash("Attack.shoot");

	// Turning state and effects
	private Quaternion targetRot;
	private bool turnSettingDone;
	private GameObject particle;
	private Vector3 particleOffset;
	private float particleDelay;

	// attack and spell state
	private MagicSkillType castingSpell;
	private bool attackSuccess;
	private static Dictionary<string, int> jk;
	private GameObject attackEffect;
	private EffectControl effcont; // to track the effect
	private Transform effectOrigin; // to emit particle systems at the right position.
	private string attackType;
	
	void Start () {
		ho = GetComponent<HighlightableObject>();
		_iscurrent = false;
		_isflyover = false;
		charState = "none";

		anim = GetComponentInChildren<Animator>();
		nextIdleBreak = 10f + Random.value * 15f;
	}

	public void syncHighlighting() {
		if (ho!=null) {
			ho.ReinitMaterials();
		}
	}

	/// <summary>
	/// Moves charState to nextstate once the remaining angle is within 6 degrees. Otherwise it
	/// starts a turn from idle, then matches the root rotation to targetRot once the Turn state is
	/// playing.
	/// </summary>
	private void handleTurning(string nextstate) {
		// Process turning animation and logic
		float angleNeeded = facingToDestination(dest);
		AnimatorStateInfo stateinfo = anim.GetCurrentAnimatorStateInfo(0);
		if (Mathf.Abs(angleNeeded)<=6) {
			// Good enough, done
			anim.SetFloat("Direction", 0);
			anim.SetBool("doTurn", false);
			charState = nextstate;
			tempDelta = 0;
		}
		else if (stateinfo.nameHash==idleState) {
			// Start a new turn
			anim.SetBool("doTurn", true);
			anim.SetFloat("Direction", angleNeeded);
			// targetRot is taken at the start of the turn, so MatchTarget aims at a fixed rotation
			// rather than one that moves as the body turns.
			targetRot = transform.rotation * Quaternion.AngleAxis(angleNeeded, Vector3.up);
			turnSettingDone = false;
		}
		else if (stateinfo.IsName("Base Layer.Turn") && !turnSettingDone) {
			// turn has now started.
			turnSettingDone = true;
			anim.SetBool("doTurn", false);
			// Match to target
			anim.MatchTarget(Vector3.one, targetRot, AvatarTarget.Root,
				new MatchTargetWeightMask(new Vector3(0, 0, 0), 1.0f),
				stateinfo.normalizedTime, 0.9f);
		}

	}

	/// <summary>
	/// Requires pathToFollow to be non-empty. The first waypoint is read without checking Count.
	/// </summary>
	private void followPath() {
		// Pathfinding to see if our paht has been completed.
		if ((charState == "none") ||(charState == "target") || (charState=="current")) {
			dest = pathToFollow[0].LocationStraight;
			float angle = facingToDestination(dest);
			if (angle != 0) {
				charState = "rotateFollow";			
			}
			else {
				charState = "run";
			}
		}
		// "Expensive" rotation towards movement direction
		if ((charState=="rotateFollow") || (charState=="run")) {
			if (charState=="rotateFollow") {
				handleTurning("run");
			}
			else {
				float angle = facingToDestination(dest);
				float thisrot = rotationSpeed;
				// Characters whose vischar does not contain "dwarf" turn 1.75 times as fast. At
				// 135 degrees per second that is about 236 degrees per second.
				if (!vischar.Contains("dwarf")) {
					thisrot=thisrot*1.75f;
				}
				float delta = Mathf.Sign(angle) * thisrot * Time.deltaTime;
				// Stops the rotation on the target angle instead of overshooting it. With 5
				// degrees left and a 4.7 degree step, the step becomes exactly 5.
				if (Mathf.Abs(angle)<Mathf.Abs(delta)) {
					// we are close enough, turn the rest
					delta = angle;
				}
				if (charState!="run") {
					// Are we turning close enough to state run?
					charState = "run";
				}

				this.transform.Rotate(Vector3.up, delta);
			}
		}
		if (charState=="run") {
			// we are turning at running.
			Vector2 c = new Vector2(dest.X, dest.Y) - new Vector2(transform.localPosition.x,transform.localPosition.z);
			float animspeed = 1f;
			// The arrival radius is 0.75 for intermediate waypoints, so the character cuts
			// corners. The last waypoint gets 1.5 so it can slow down on approach.
			if ((pathToFollow.Count>1 && c.magnitude<0.75f) ||(pathToFollow.Count<=1 && c.magnitude<1.5f)) {
				// moved to a new waypoint, update the position already
				data.position = pathToFollow[0].LocationStraight;
				// get next waypoint
				if (pathToFollow.Count>1) {
					pathToFollow.RemoveAt(0);
					// We should turn to next point.
					dest = pathToFollow[0].LocationStraight;
				}
				else {
					// Last point, do triggers and reset trace
					animspeed = c.magnitude/1.5f;
					if (c.magnitude<0.3f) {
						charState = "none";
						pathToFollow = null;
						// pathToFollow is cleared before the callback, so the controller can
						// safely assign a new path from inside VisualMoveDone.
						bc.VisualMoveDone();
						animspeed = 0f;
					}
				}
			}
			anim.SetFloat("Speed", animspeed);
		}

	}

	/// <summary>
	/// Only changes the state while idle ("none"). A move, turn or attack in progress is never
	/// overwritten.
	/// </summary>
	public void setState(string which = "target") {
		nextIdleBreak = 5f + Random.value * 15f;
		if (this.charState == "none") {
			// This should still work.
			charState = which;
		}
	}

// TURN actions
	public void turnTowards(Point poi, float delta = 0.0f) {
		if ((charState == "none" || charState=="current" || charState=="target")) {
			nextIdleBreak = 15f + Random.value * 5f;
			float fnewangle = facingToDestination(poi) + delta;
			
			// Turns under 2 degrees report completion right away, without entering the "turn"
			// state.
			if (Mathf.Abs(fnewangle) < 2) {
				// No need to do this...
				bc.VisualTurnDone(this);
			}
			else {
				dest = poi;
				tempDelta = delta;
				charState = "turn";
			}
		}
	}

	private void handleAttackGo() {
		// needed to make sure attacks are correctly aligned to animations!
		anim.SetInteger("Attack", Random.Range(1,3));
		charState = "attackRun";
	}

	private void handleAttackRun() {
		// Attack wait.
		AnimatorStateInfo stateinfo = anim.GetCurrentAnimatorStateInfo(0);
		if (stateinfo.nameHash == attack1 || stateinfo.nameHash == attack2 || stateinfo.nameHash == shoot) {
			// The trigger value is cleared only once the attack state has been entered. That way
			// VisualAttackStarted fires once, and the animation is not restarted.
			if (anim.GetInteger("Attack")!=0) {
				// animation has transitioned!
				anim.SetInteger("Attack", 0);
				bc.VisualAttackStarted();
			}
			// AttackHit and AttackBlock are animation curves. They are checked every frame, so the
			// callbacks fire on each frame the curve stays above 0.9.
			if (anim.GetFloat("AttackHit")>0.9f){
				bc.VisualGetHit();
			}
			if (anim.GetFloat("AttackBlock")>0.9f){
				bc.VisualBlock();
			}
			// sub-state machine specific logic
			stateinfo = anim.GetNextAnimatorStateInfo(0);
			// The attack is over once the animator is already transitioning to idle, not when idle
			// is reached.
			if (stateinfo.nameHash == idleState) {
				charState = "none";
				bc.VisualMoveDone();
				// Reset all our parameters that need to be reset.
				divertAttack = false;
			}
		}

	}

	private void handleAttackCast() {
		int castAnim = 1;
		if (attackSuccess) {
			attackEffect = BattleEffectManager.getEffect(castingSpell.visual,gameObject);
			castAnim = castingSpell.anim;
		}
		else {
			attackEffect = BattleEffectManager.getEffect("failed", gameObject);
			castAnim = 1; // standard cast anim.
		}
		effcont = attackEffect.GetComponent<EffectControl>();
		effectOrigin = anim.GetBoneTransform(HumanBodyBones.RightHand);
		// A placed effect is hidden here. It is expected to appear at the target when StartEffect
		// runs.
		if (effcont is PlacedEffectControl) {
			// Effect anchored at target, leave at anchor.
			attackEffect.SetActive(false);
		}
		else {
			// Efect anchored at character, move to caster.
			attackEffect.transform.position = effectOrigin.position;
		}

		if (attackSuccess && castAnim==1) {
			bc.bav.activateFollowCam(attackEffect.transform);
		}

		// set control variables
		anim.SetInteger("cast", 1);
		charState = "attackEffect";

	}

	private void handleAttackShoot() {
		attackEffect = BattleEffectManager.getEffect("arrow", gameObject);
		effcont = attackEffect.GetComponent<EffectControl>();
		GameObject go = MCP.findTagInChildren(anim.GetBoneTransform(HumanBodyBones.RightHand), "missile");
		if (go!=null) {
			effectOrigin = go.transform;
		}
		else {
			effectOrigin = anim.GetBoneTransform(HumanBodyBones.RightHand);
		}
		attackEffect.transform.position = effectOrigin.position;
		attackEffect.transform.rotation = effectOrigin.rotation; // sync rotation too

		if (attackSuccess) {
			bc.bav.activateFollowCam(attackEffect.transform);
		}
		

		// set control variables
		anim.SetInteger("Attack", 3);
		charState = "attackEffect";
	}

	private void handleAttackEffect() {
		// Attack wait.
		if (effcont != null) {
			// The effect is launched when the projectileFly curve passes 0.9. Until then it stays
			// attached to the hand or missile bone.
			if (!effcont.isActive && anim.GetFloat("projectileFly")>0.9f) {
				// Start again...
				if ((attackType=="missile")&& !attackSuccess) {
					// A missed arrow is aimed half a unit to the target's left, so it visibly
					// flies past.
					effcont.StartEffect(bc.targetTransform.position + bc.targetTransform.rotation * Vector3.left * 0.5f, this);
				} 
				else {
					effcont.StartEffect(bc.targetTransform.position, this);
				}
				anim.SetInteger("Attack", 0);
			} else {
				if (!effcont.isActive) {
					// not yet flying, follow the origin
					attackEffect.transform.position = effectOrigin.position;
				}
			}
		}
		// Check for impact
		else {
			AnimatorStateInfo stateinfo = anim.GetCurrentAnimatorStateInfo(0);
			if (stateinfo.nameHash == idleState) {
				charState = "none";
				bc.VisualMoveDone();
			}
		}
	}

	private void handleAttack() {

		switch (charState) {
			case "attackGo" :
				handleAttackGo();
				break;
			case "attackRun" :
				handleAttackRun();
				break;
			case "attackShoot" :
				handleAttackShoot();
				break;
			case "attackCast" :
				handleAttackCast();
				break;
			case "attackEffect" :
				handleAttackEffect();
				break;
			default:
				break;
		} // switch
	} // handleattack

	public void effectImpact() {
		// This is sent from the effect controller to handle the impact of the effect, mostly graphical stuff.
		if (attackSuccess) {
			bc.VisualGetHit();
		}
		// set control variables
		anim.SetInteger("cast", 0);
		anim.SetInteger("Attack", 0);		
	}

	public void effectDone() {
		// Free ourselves of the effect, would leak memory otherwise.
		effcont = null;
		attackEffect = null;
	}

	// Update Cycle handling turning, attacking and getting hit.
	void Update () {
		if (pathToFollow != null) {
			// path not finished - do it!
			followPath();
		}
		else if (charState.Length>=6 && charState.Substring(0,6) == "attack") {
			// This is never true for the first frame after we finish an attackRun
			handleAttack();
		}
		else if (charState == "turn") {
			handleTurning("turnDone");
		}
		else if (charState == "turnDone") {
			charState = "none";
			bc.VisualTurnDone(this);
		}
		else {
		// get hit / turn reset
			AnimatorStateInfo stateinfo = anim.GetCurrentAnimatorStateInfo(0);
			// Once a hit reaction is playing, GetHit is reset so the reaction does not start
			// again.
			foreach (int h in hitstates) {
				if (stateinfo.nameHash == h) {
					anim.SetInteger("GetHit", 0);
					break;
				}
			}
			if (charState == "none") {
				nextIdleBreak -= Time.deltaTime;
				if (nextIdleBreak <=0) {
					anim.SetBool("IdleBreak", true);
					nextIdleBreak = 5f + Random.value * 15f;
				}
				else {
					anim.SetBool("IdleBreak", false);
				}
			}
		}


		if (data != null) {
			// position sync is handled here assuming that no direct move is necessary.
			if ((charState.Contains("attack") || charState.Contains("turn") || charState == "none")) {
				// also false at this frame if we just finished.
				Vector3 offset = new Vector3(transform.localPosition.x-data.position.X, 
					0, transform.localPosition.z-data.position.Y);
				if (offset.sqrMagnitude>0.001f) {
					transform.localPosition -= (offset * Time.deltaTime * 2f);
				}
			}
		}
	}

	public void attackMelee(bool isblocked = false) {
		// Start an attack series. Add facing to target. 
		divertAttack = isblocked;
		charState = "attackGo";
		attackType = "melee";
	}

	public void attackRanged(string result) {
		// Start an attack series. Do ranged stuff.
		// Add facing to target. 
		charState = "attackShoot";
		attackType = "missile";


		attackSuccess = (result != "miss");
	}

	public void attackCast(string spellid, string result) {
		castingSpell = SkillDefinition.magicskills[spellid];

		attackSuccess = (result!="miss");
		charState = "attackCast";
		attackType = "magic";
	}





// highlighting
	public bool iscurrent {
		// current character (indicates your chars turn)
		set {
			if (_iscurrent!=value) {
				_iscurrent = value;
				if (ho!=null) {
					if (_iscurrent) {
						ho.ConstantOn(colcurrent);
					}
					else {
						ho.ConstantOff();
					}
				}
			}
		}
	}

	public bool highlight {
		// flyover ("I can attack this char")
		set {
			if (_isflyover!=value) {
				_isflyover = value;
				if (ho!=null) {
					if (_isflyover) {
						ho.ConstantOn(colflyover);
					}
					else {
						if (_iscurrent) {
							ho.ConstantOn(colcurrent);
						}
						else {
							ho.ConstantOff();
						}
					}
				}
			}
		}
	}

	public bool highlight_target {
		// flyover ("I can attack this char")
		set {
			// This shares _isflyover with highlight. Setting either one changes the value the
			// other compares against.
			if (_isflyover!=value) {
				_isflyover = value;
				if (ho!=null) {
					if (_isflyover) {
						ho.ConstantOn(coltarget);
					}
					else {
						if (_iscurrent) {
							ho.ConstantOn(colcurrent);
						}
						else {
							ho.ConstantOff();
						}
					}
				}
			}
		}
	}
	// Visual helper functions
	private float facingToDestination(Point dest) { 
		// Return the difference between the current facing and the direction to face the destination square. In Degree, (-180 ... 180)
		Vector3 currdir = transform.localRotation * Vector3.forward * -1f;
		Vector3 desdir = transform.localPosition - new Vector3(dest.X, transform.localPosition.y, dest.Y);
		Quaternion quat = Quaternion.identity;
		quat.SetFromToRotation(desdir, currdir);
		float angle = quat.eulerAngles.y + facingDelta + tempDelta;
		// An euler y of 90 gives -90, and 270 gives 90.
		if (angle < 180) {
			return -angle;
		}
		return 360 - angle;
	}

	public void playGetHit(int gethit, bool grounded, bool useparticle = true) {
		anim.SetInteger("GetHit", gethit);
		anim.SetInteger("grounded", grounded ? 1 : 0);
		if (grounded) {
			// Need to use own colliders since target colliders are disabled while straight on floor.
			GetComponent<CharacterController>().enabled = false;
		}
		if (useparticle) {
			// Hit types 1 and 3 spawn blood. Any other value spawns sparks, with a 0.3 second
			// delay.
			if (gethit==1 || gethit==3) {
				if (!grounded) {
					particle = Resources.Load("battle/particle/BloodEffect") as GameObject;
				} else {
					particle = Resources.Load("battle/particle/LargeBloodEffect") as GameObject;
				}
				particleOffset = new Vector3(0,1.0f,0.3f);
				particleDelay = 0;
			}
			else {
				particle = Resources.Load("battle/particle/Sparks") as GameObject;
				particleOffset = new Vector3(0,1.3f,0.5f);
				particleDelay = 0.3f;
			}
			StartCoroutine(InstantiateParticle(particle, particleOffset, particleDelay));
		}
	}
	/// <summary>
	/// Takes the particle, offset and delay of its own hit, so a second playGetHit during the
	/// sparks delay does not change what this one spawns.
	/// </summary>
	private IEnumerator InstantiateParticle(GameObject particle, Vector3 particleOffset, float particleDelay) {
		if (particleDelay>0) {
			yield return new WaitForSeconds(particleDelay);
		}
		Instantiate(particle, transform.position + particleOffset, Quaternion.identity);
	}
	public float facingToAngle(FaceDir fd) {
		// Angle on this character is -angle of the get.
		return (((int)fd) * 45f);
	}

	public FaceDir angleToFacing(float angle) {
		// Get the angle in character coordinates
		float fmin = 360;
		int imin = -1;
		float charangle = transform.localRotation.eulerAngles.y - facingDelta;
		if (charangle < 0) {
			charangle += 360;
		}
		// The loop covers 0..8 inclusive, so index 8 matches angles near 360. Like fmin, it
		// ignores the angle parameter.
		for (int i=0; i<=8; i++) {
			float fdiff = Mathf.Abs(i*45f - charangle);
			if (fdiff<fmin) {
				fmin = fdiff;
				imin = i;
			}
		}
		return (FaceDir)imin;
	}

	public void syncFacing()  {
		// Directly set the facing (e.g. in start)
		Quaternion rot = transform.localRotation;
		Vector3 vec = rot.eulerAngles;
		// The facing is snapped to a multiple of 45 degrees plus the model offset facingDelta.
		vec.y = facingToAngle(data.facing) + facingDelta;
		rot.eulerAngles = vec;
		transform.localRotation = rot;
	}

	public void setFollowPath(List<Tile> p) {
		Debug.Log("Character "+data.cname+" in state "+charState+" following path from "+p[0].LocationStraight+" to "+p[p.Count-1].LocationStraight );
		pathToFollow = p;
	}

	public void OnHover(bool isIn) {
		bc.OnCharacterHover(this, isIn);
	}

	public void OnClick() {
		bc.OnCharacterClick(this);
	}

	public void setVisChar(string res) {
		vischar = res;
	}

	public void setEquipment(BattleCharAccessory bca) {
		// Heroes must have "weapon" and "shield" inventory entries. NPCs get generated equipment
		// instead.
		if (!data.isnpc) {
			// hero character, get equipment across!
			PlayerCharacter pc = data.chara as PlayerCharacter;
			Item weapon = pc.inventory["weapon"];
			Item shield = pc.inventory["shield"];
			bca.setHero(weapon, shield, pc.charsetup.acc);
		}
		else {
			// generate random equipment.
			bca.generateWithSanity();
		}
	}

} // BattleCharBehaviour
