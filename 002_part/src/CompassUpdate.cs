using UnityEngine;

/// <summary>
/// Turns a minimap compass so that it follows the yaw of rotationCopy, which is the tagged Player
/// when left unset.
/// </summary>
public class CompassUpdate : MonoBehaviour
{
	public Transform rotationCopy;

	private void Start()
	{
		if ((UnityEngine.Object)rotationCopy == (UnityEngine.Object)null)
		{
			GameObject gameObject = GameObject.FindGameObjectWithTag("Player");
			if ((UnityEngine.Object)gameObject != (UnityEngine.Object)null)
			{
				rotationCopy = gameObject.transform;
			}
		}
	}

	/// <summary>
	/// LateUpdate runs after this frame's movement, so the heading is current.
	/// </summary>
	private void LateUpdate()
	{
		if ((UnityEngine.Object)rotationCopy != (UnityEngine.Object)null)
		{
			base.transform.eulerAngles = new Vector3(270f, 45f, rotationCopy.eulerAngles.y);
		}
	}
}
