// Stand-in for the NGUI UI toolkit's alpha tween (TweenAlpha): fades the widget or the panel on its
// object (see UITweener).
using UnityEngine;

public class TweenAlpha : UITweener
{
	public float from = 1f;
	public float to = 1f;

	public float alpha {
		get {
			UIWidget w = GetComponent<UIWidget>();
			if (w != null) return w.alpha;
			UIPanel p = GetComponent<UIPanel>();
			return p != null ? p.alpha : 1f;
		}
		set {
			UIWidget w = GetComponent<UIWidget>();
			if (w != null) w.alpha = value;
			UIPanel p = GetComponent<UIPanel>();
			if (p != null) p.alpha = value;
		}
	}

	protected override void OnUpdate(float f)
	{
		alpha = Mathf.Lerp(from, to, f);
	}

	public static TweenAlpha Begin(GameObject go, float duration, float alpha)
	{
		TweenAlpha comp = Begin<TweenAlpha>(go, duration);
		comp.from = comp.alpha;
		comp.to = alpha;
		return comp;
	}
}
