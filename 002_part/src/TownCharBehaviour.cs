/*
 * Walks a character through the nodes of its iTweenPath in an endless loop by way of a
 * CharacterMotor. Each frame it turns toward the current node by at most rotationSpeed degrees per
 * second. It moves to the next node once within one unit horizontally, wrapping to the first, and
 * feeds the facing direction to the motor. Update calls Start again while either component is
 * missing.
 */
using UnityEngine;

[RequireComponent(typeof(CharacterMotor))]
[RequireComponent(typeof(iTweenPath))]
[ExecuteInEditMode]
public class TownCharBehaviour : MonoBehaviour {
	iTweenPath pt;
	CharacterMotor motor;
	int currentWP;
	public bool initialized = false;

	float rotationSpeed = 45f;

	void Start () {
		motor = GetComponent<CharacterMotor>();
		pt = GetComponent<iTweenPath>();
	}
	
	void Update () {
		if(motor==null || pt==null) Start();
		if(motor==null || pt==null) return;

		float face = facingToDestination(pt.nodes[currentWP]);
		float rotToFace = Mathf.Sign(face) * rotationSpeed * Time.deltaTime;

		// Clamps the step so a small remaining angle is covered exactly; e.g. face 2 with a
		// 4.5-degree step turns only 2 degrees.
		if(Mathf.Abs(face)<Mathf.Abs(rotToFace)) rotToFace=face;

		transform.Rotate(Vector3.up, rotToFace);
		
		checkWaypointReached ();

		var targetDirection = transform.rotation * Vector3.forward;

		motor.inputMoveDirection = targetDirection;
		motor.inputJump = false;
	}

	float facingToDestination(Vector3 dest) {
		// Both vectors are reversed, so the rotation is the one between the forward direction and
		// the direction to the target; its yaw becomes a signed turn, so 30 gives -30 and 300
		// gives 60.
		Vector3 fwd = transform.localRotation * Vector3.forward*(-1f);
		Vector3 dirtotarg = transform.position - new Vector3(dest.x,transform.localPosition.y,dest.z);
		Quaternion rot = Quaternion.identity;
		rot.SetFromToRotation(dirtotarg,fwd);
		float angle = rot.eulerAngles.y;
		
		if(angle<180f) {
			return -angle;
		}else{
			return 360f-angle;
		}
	}

	void checkWaypointReached () {
		Vector3 dest = new Vector3(pt.nodes[currentWP].x,transform.position.y,pt.nodes[currentWP].z);

		Vector3 diff = transform.position - dest;
	
		// A squared distance under 1 means the node is less than one unit away.
		float dist = diff.sqrMagnitude;
	
		if (dist < 1f) currentWP++;
		
		if (currentWP >= pt.nodes.Count) currentWP = 0;
	}
}
