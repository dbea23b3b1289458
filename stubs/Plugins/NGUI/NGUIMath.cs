// Stand-in for the NGUI UI toolkit's maths helpers (NGUIMath): the bounds that the widgets under a
// transform cover, in that transform's local space.
using UnityEngine;

public static class NGUIMath
{
	// the box around the rectangles of the active widgets under t (t included), seen from t;
	// an empty box at t's origin when there are none
	public static Bounds CalculateRelativeWidgetBounds(Transform t)
	{
		bool any = false;
		Bounds b = new Bounds(Vector3.zero, Vector3.zero);
		foreach (UIWidget w in t.GetComponentsInChildren<UIWidget>()) {
			if (!w.enabled) continue;
			Vector2 half = w.relativeSize * 0.5f;
			Transform wt = w.cachedTransform;
			for (int i = 0; i < 4; i++) {
				Vector3 corner = new Vector3((i & 1) == 0 ? -half.x : half.x, (i & 2) == 0 ? -half.y : half.y, 0f);
				Vector3 p = t.InverseTransformPoint(wt.TransformPoint(corner));
				if (!any) {
					b = new Bounds(p, Vector3.zero);
					any = true;
				} else {
					b.Encapsulate(p);
				}
			}
		}
		return b;
	}
}
