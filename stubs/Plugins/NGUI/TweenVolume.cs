// Stand-in for the NGUI UI toolkit's volume tween (TweenVolume): changes the volume of the audio
// source on its object (see UITweener).
using UnityEngine;

public class TweenVolume : UITweener
{
	public float from = 1f;
	public float to = 1f;

	public float volume {
		get {
			AudioSource s = GetComponent<AudioSource>();
			return s != null ? s.volume : to;
		}
		set {
			AudioSource s = GetComponent<AudioSource>();
			if (s != null) s.volume = value;
		}
	}

	protected override void OnUpdate(float f)
	{
		volume = Mathf.Lerp(from, to, f);
	}

	public static TweenVolume Begin(GameObject go, float duration, float targetVolume)
	{
		TweenVolume comp = Begin<TweenVolume>(go, duration);
		comp.from = comp.volume;
		comp.to = targetVolume;
		return comp;
	}
}
