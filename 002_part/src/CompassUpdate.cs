/*
 * Each LateUpdate, sets this object's rotation to fixed 270 and 45 degree angles plus the target's
 * yaw as its third angle; the target defaults to the Player-tagged object.
 */
using UnityEngine;

public class CompassUpdate : MonoBehaviour
{
	public Transform rotationCopy;

	private void Start()
	{
		if (rotationCopy == null)
		{
			GameObject player = GameObject.FindGameObjectWithTag("Player");
			if (player != null)
			{
				rotationCopy = player.transform;
			}
		}
	}

	private void LateUpdate()
	{
		if (rotationCopy != null)
		{
			base.transform.eulerAngles = new Vector3(270f, 45f, rotationCopy.eulerAngles.y);
		}
	}
}
