// Stand-in for the NGUI UI toolkit's rotation tween (TweenRotation): turns its object's local
// rotation (see UITweener).
using UnityEngine;

public class TweenRotation : UITweener
{
	public Quaternion from = Quaternion.identity;
	public Quaternion to = Quaternion.identity;

	protected override void OnUpdate(float f)
	{
		transform.localRotation = Quaternion.Slerp(from, to, f);
	}

	public static TweenRotation Begin(GameObject go, float duration, Quaternion rot)
	{
		TweenRotation comp = Begin<TweenRotation>(go, duration);
		comp.from = go.transform.localRotation;
		comp.to = rot;
		return comp;
	}
}
