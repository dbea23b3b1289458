// Stand-in for the standard assets' character motor (CharacterMotor, CharacterMotorMovement): walks
// its object by inputMoveDirection (a world direction, length up to 1) at up to maxForwardSpeed
// along the object's facing and maxSidewaysSpeed across it, each frame by Time.deltaTime. A
// velocity set by SetVelocity carries the object for the next frame instead. Physics is blank: there
// is no gravity, ground or collision, so inputJump is kept but lifts nothing.
using System;
using UnityEngine;

[Serializable]
public class CharacterMotorMovement
{
	public float maxForwardSpeed = 3f;
	public float maxSidewaysSpeed = 2f;
	// the velocity of the last frame
	public Vector3 velocity = Vector3.zero;
}

public class CharacterMotor : MonoBehaviour
{
	public Vector3 inputMoveDirection = Vector3.zero;
	public bool inputJump;
	public CharacterMotorMovement movement = new CharacterMotorMovement();

	bool mVelocitySet;

	public void SetVelocity(Vector3 velocity)
	{
		movement.velocity = velocity;
		mVelocitySet = true;
	}

	void Update()
	{
		if (mVelocitySet) mVelocitySet = false;
		else movement.velocity = DesiredVelocity();
		transform.position += movement.velocity * Time.deltaTime;
	}

	// the input direction scaled by the speed for its forward and sideways parts
	Vector3 DesiredVelocity()
	{
		Vector3 local = transform.InverseTransformDirection(inputMoveDirection);
		local.y = 0f;
		if (local.magnitude > 1f) local = local.normalized;
		local.x *= movement.maxSidewaysSpeed;
		local.z *= movement.maxForwardSpeed;
		return transform.TransformDirection(local);
	}
}
