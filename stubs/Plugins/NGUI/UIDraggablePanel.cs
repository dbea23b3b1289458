// Stand-in for the NGUI UI toolkit's draggable panel (UIDraggablePanel): content under a clipping
// panel that scrolls. The bounds of its content are what its scroll bars show; UpdateScrollbars
// measures them again.
using UnityEngine;

public class UIDraggablePanel : MonoBehaviour
{
	Bounds mBounds;
	bool mCalculated;

	// the box around the widgets of the content, in the panel's local space
	public Bounds bounds {
		get {
			if (!mCalculated) UpdateScrollbars(true);
			return mBounds;
		}
	}

	public void UpdateScrollbars(bool recalculateBounds)
	{
		if (!recalculateBounds && mCalculated) return;
		mBounds = NGUIMath.CalculateRelativeWidgetBounds(transform);
		mCalculated = true;
	}
}
