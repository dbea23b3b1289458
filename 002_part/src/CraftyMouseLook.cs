using UnityEngine;

/// <summary>
/// Turns its object with the mouse while enabled: "Mouse X" turns it round its up axis, "Mouse Y"
/// tilts it up and down within minimumY..maximumY degrees. axes says which of the two it follows
/// (the party body turns, the party camera tilts).
/// </summary>
public class CraftyMouseLook : MonoBehaviour {

	public enum RotationAxes { MouseXAndY, MouseX, MouseY }

	public RotationAxes axes = RotationAxes.MouseXAndY;
	public float sensitivityX = 15f;
	public float sensitivityY = 15f;
	public float minimumY = -60f;
	public float maximumY = 60f;

	// the tilt in degrees, up positive
	private float rotationY = 0f;

	void Start() {
		resetRotationY();
	}

	void Update() {
		if (axes != RotationAxes.MouseY) {
			transform.Rotate(new Vector3(0f, Input.GetAxis("Mouse X") * sensitivityX, 0f));
		}
		if (axes != RotationAxes.MouseX) {
			rotationY = Mathf.Clamp(rotationY + Input.GetAxis("Mouse Y") * sensitivityY, minimumY, maximumY);
			Vector3 ea = transform.localRotation.eulerAngles;
			transform.localRotation = Quaternion.Euler(-rotationY, ea.y, ea.z);
		}
	}

	/// <summary>
	/// Takes the tilt the object has now, so that turning mouse look on does not make it jump.
	/// </summary>
	public void resetRotationY() {
		float x = transform.localRotation.eulerAngles.x;
		if (x > 180f)
			x -= 360f;
		rotationY = Mathf.Clamp(-x, minimumY, maximumY);
	}
}
