// Stand-in for the NGUI UI toolkit's camera zoom tween (TweenOrthoSize): changes the orthographic
// size of the camera on its object (see UITweener).
using UnityEngine;

public class TweenOrthoSize : UITweener
{
	public float from = 1f;
	public float to = 1f;

	public float orthoSize {
		get {
			Camera c = GetComponent<Camera>();
			return c != null ? c.orthographicSize : to;
		}
		set {
			Camera c = GetComponent<Camera>();
			if (c != null) c.orthographicSize = value;
		}
	}

	protected override void OnUpdate(float f)
	{
		orthoSize = Mathf.Lerp(from, to, f);
	}

	public static TweenOrthoSize Begin(GameObject go, float duration, float to)
	{
		TweenOrthoSize comp = Begin<TweenOrthoSize>(go, duration);
		comp.from = comp.orthoSize;
		comp.to = to;
		return comp;
	}
}
