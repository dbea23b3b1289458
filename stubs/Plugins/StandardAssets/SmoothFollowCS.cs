// Stand-in for the standard assets' follow camera (SmoothFollowCS): keeps its object distance behind
// and height above target, easing into place (heightDamping, rotationDamping per second), looking
// at the target.
using UnityEngine;

public class SmoothFollowCS : MonoBehaviour
{
	public Transform target;
	public float distance = 10f;
	public float height = 5f;
	public float heightDamping = 2f;
	public float rotationDamping = 3f;

	void LateUpdate()
	{
		if (target == null) return;
		float wantedAngle = target.eulerAngles.y;
		float wantedHeight = target.position.y + height;
		float angle = Mathf.LerpAngle(transform.eulerAngles.y, wantedAngle, rotationDamping * Time.deltaTime);
		float currentHeight = Mathf.Lerp(transform.position.y, wantedHeight, heightDamping * Time.deltaTime);
		Vector3 pos = target.position - Quaternion.Euler(0f, angle, 0f) * Vector3.forward * distance;
		pos.y = currentHeight;
		transform.position = pos;
		transform.LookAt(target);
	}
}
