/*
 * Draws the seconds since the level loaded as an immediate-mode GUI label on every GUI pass.
 */
using UnityEngine;

public class DisplayTimeElapsed : MonoBehaviour
{
	
	void Start()
	{
	}
	
	
	void OnGUI()
	{
	GUILayout.Label(Time.timeSinceLevelLoad.ToString());
	}

}
