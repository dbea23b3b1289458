// Stand-in for the NGUI UI toolkit's panel (UIPanel): groups the widgets beneath it (up to the next
// panel), fades them with its alpha and clips them to clipRange (centre x, y and size z, w in local
// units; a zero size clips to the screen). Nothing is drawn; the panel keeps its widget list, which
// the start's `screen` may walk, and moves content into its clip area on request.
using System.Collections.Generic;
using UnityEngine;

public class UIPanel : MonoBehaviour
{
	[SerializeField] float mAlpha = 1f;
	[SerializeField] Vector4 mClipRange = Vector4.zero;
	readonly List<UIWidget> mWidgets = new List<UIWidget>();
	Transform mTrans;

	public float alpha { get { return mAlpha; } set { mAlpha = Mathf.Clamp01(value); } }

	public Vector4 clipRange { get { return mClipRange; } set { mClipRange = value; } }

	public Transform cachedTransform { get { if (mTrans == null) mTrans = transform; return mTrans; } }

	// the widgets this panel holds
	public List<UIWidget> widgets { get { return mWidgets; } }

	// the nearest panel on t or one of its parents
	public static UIPanel Find(Transform t)
	{
		for (; t != null; t = t.parent) {
			UIPanel p = t.GetComponent<UIPanel>();
			if (p != null) return p;
		}
		return null;
	}

	public void AddWidget(UIWidget w)
	{
		if (!mWidgets.Contains(w)) mWidgets.Add(w);
	}

	public void RemoveWidget(UIWidget w)
	{
		mWidgets.Remove(w);
	}

	void Start()
	{
		Refresh();
	}

	// collects the widget list anew: widgets that were moved to another panel, hidden or destroyed
	// leave it, the active ones beneath it that belong to no nearer panel join it
	public void Refresh()
	{
		mWidgets.Clear();
		foreach (UIWidget w in GetComponentsInChildren<UIWidget>())
			if (w.enabled && w.panel == this) mWidgets.Add(w);
	}

	// moves target (a child) by the least offset that brings the bounds of its widgets into the clip
	// area: at once when immediate, else with a spring
	public void ConstrainTargetToBounds(Transform target, bool immediate)
	{
		Vector3 offset = CalculateConstrainOffset(target);
		if (offset.sqrMagnitude == 0f) return;
		if (immediate) {
			target.localPosition += offset;
		} else {
			SpringPanel sp = SpringPanel.Begin(target.gameObject, target.localPosition + offset, 13f);
			sp.updateClipRange = false;
		}
	}

	Vector3 CalculateConstrainOffset(Transform target)
	{
		Bounds b = NGUIMath.CalculateRelativeWidgetBounds(target);
		// the target's widget bounds seen from the panel
		Vector3 a = cachedTransform.InverseTransformPoint(target.TransformPoint(b.min));
		Vector3 c = cachedTransform.InverseTransformPoint(target.TransformPoint(b.max));
		Vector2 min = new Vector2(Mathf.Min(a.x, c.x), Mathf.Min(a.y, c.y));
		Vector2 max = new Vector2(Mathf.Max(a.x, c.x), Mathf.Max(a.y, c.y));
		Vector2 centre = new Vector2(mClipRange.x, mClipRange.y);
		Vector2 size = new Vector2(mClipRange.z, mClipRange.w);
		if (size.x <= 0f || size.y <= 0f) size = new Vector2(Screen.width, Screen.height);
		Vector2 areaMin = centre - size * 0.5f;
		Vector2 areaMax = centre + size * 0.5f;
		return new Vector3(Fit(min.x, max.x, areaMin.x, areaMax.x, false), Fit(min.y, max.y, areaMin.y, areaMax.y, true), 0f);
	}

	// the shift that brings [min, max] into [areaMin, areaMax]; content larger than the area keeps
	// its start at the area's start: the left edge, or the top (highest) one
	static float Fit(float min, float max, float areaMin, float areaMax, bool fromTop)
	{
		if (max - min > areaMax - areaMin) return fromTop ? areaMax - max : areaMin - min;
		if (min < areaMin) return areaMin - min;
		if (max > areaMax) return areaMax - max;
		return 0f;
	}
}
