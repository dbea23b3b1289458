/*
 * Stops ambient music and plays this object's audio source when clicked.
 */
using PRIVIVAN;
using UnityEngine;


public class PlayEastereggSound : MonoBehaviour
{
	private void OnClick()
	{
		MusicControl.StopAmbient();
		base.audio.Play();
	}
}
