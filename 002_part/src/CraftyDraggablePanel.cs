using UnityEngine;

/// <summary>
/// Scrolling content under a clipping panel (UIDraggablePanel): the widgets below this object are
/// the content, panel.clipRange the window onto it (a zero size is the whole screen). Scrolling
/// moves the clip range over the content and this object the other way, so the window stays where
/// it is on screen while the content moves, as SpringPanel does.
/// </summary>
[RequireComponent(typeof(UIPanel))]
public class CraftyDraggablePanel : UIDraggablePanel {

	private UIPanel mPanel;

	public UIPanel panel {
		get {
			if (mPanel == null)
				mPanel = GetComponent<UIPanel>();
			return mPanel;
		}
	}

	/// <summary>
	/// True when the content is taller than the clip area, so that there is something to scroll.
	/// </summary>
	public bool shouldMoveVertically {
		get {
			UpdateScrollbars(true);
			return bounds.size.y > clipSize.y;
		}
	}

	private Vector2 clipSize {
		get {
			Vector4 cr = panel.clipRange;
			if (cr.z <= 0f || cr.w <= 0f)
				return new Vector2(Screen.width, Screen.height);
			return new Vector2(cr.z, cr.w);
		}
	}

	/// <summary>
	/// Measures the content again and shows its top left corner.
	/// </summary>
	public void ResetPosition() {
		UpdateScrollbars(true);
		SetDragAmount(0f, 0f, false);
	}

	/// <summary>
	/// Shows the part of the content given by x (0 its left edge, 1 its right edge) and y (0 its
	/// top, 1 its bottom); along an axis where the content fits nothing moves. updateScrollbars
	/// measures the content again first.
	/// </summary>
	public void SetDragAmount(float x, float y, bool updateScrollbars) {
		UpdateScrollbars(updateScrollbars);
		Bounds b = bounds;
		Vector2 size = clipSize;
		Vector4 cr = panel.clipRange;
		Vector2 centre = new Vector2(cr.x, cr.y);
		if (b.size.x > size.x)
			centre.x = Mathf.Lerp(b.min.x + size.x * 0.5f, b.max.x - size.x * 0.5f, Mathf.Clamp01(x));
		if (b.size.y > size.y)
			centre.y = Mathf.Lerp(b.max.y - size.y * 0.5f, b.min.y + size.y * 0.5f, Mathf.Clamp01(y));

		Transform t = transform;
		Vector3 scale = t.localScale;
		Vector3 pos = t.localPosition;
		pos.x -= (centre.x - cr.x) * scale.x;
		pos.y -= (centre.y - cr.y) * scale.y;
		t.localPosition = pos;
		cr.x = centre.x;
		cr.y = centre.y;
		panel.clipRange = cr;
	}
}
