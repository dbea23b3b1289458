// Stand-in for the standard assets' mouse orbit camera (MouseOrbit): circles its object around
// target at distance, turned by the mouse axes ("Mouse X", "Mouse Y"), the height angle kept
// between yMinLimit and yMaxLimit.
using UnityEngine;

public class MouseOrbit : MonoBehaviour
{
	public Transform target;
	public float distance = 10f;
	public float xSpeed = 250f;
	public float ySpeed = 120f;
	public float yMinLimit = -20f;
	public float yMaxLimit = 80f;

	float mX;
	float mY;

	void Start()
	{
		Vector3 angles = transform.eulerAngles;
		mX = angles.y;
		mY = angles.x;
	}

	void LateUpdate()
	{
		if (target == null) return;
		mX += Input.GetAxis("Mouse X") * xSpeed * 0.02f;
		mY -= Input.GetAxis("Mouse Y") * ySpeed * 0.02f;
		mY = Mathf.Clamp(mY, yMinLimit, yMaxLimit);
		Quaternion rotation = Quaternion.Euler(mY, mX, 0f);
		transform.rotation = rotation;
		transform.position = rotation * new Vector3(0f, 0f, -distance) + target.position;
	}
}
