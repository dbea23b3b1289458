using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Lays out its children in a grid (NGUI table): columns per row (0 puts all in one row), each
/// column as wide as its widest child and each row as high as its highest one, plus padding, rows
/// going down or up from the table's origin. Reposition before Start only asks for a layout, which
/// then happens at the next LateUpdate after Start.
/// </summary>
public class MyUITable : MonoBehaviour
{
	public enum Direction
	{
		Down,
		Up,
	}

	public int columns = 0;
	public Direction direction = Direction.Down;
	public Vector2 padding = Vector2.zero;
	public bool sorted = false;
	public bool hideInactive = true;
	public bool repositionNow = false;

	protected bool mStarted = false;
	protected UIPanel mPanel;
	protected UIDraggablePanel mDrag;

	public static int SortByName (Transform a, Transform b) { return string.Compare(a.name, b.name); }

	void Start ()
	{
		mStarted = true;
		mPanel = GetComponentInParent<UIPanel>();
		mDrag = GetComponentInParent<UIDraggablePanel>();
		Reposition();
	}

	void LateUpdate ()
	{
		if (repositionNow)
		{
			repositionNow = false;
			Reposition();
		}
	}

	public virtual void Reposition ()
	{
		if (mStarted)
		{
			Transform myTrans = transform;
			List<Transform> list = new List<Transform>();

			for (int i = 0; i < myTrans.childCount; ++i)
			{
				Transform t = myTrans.GetChild(i);
				if (t && (!hideInactive || t.gameObject.activeSelf)) list.Add(t);
			}

			if (sorted) list.Sort(SortByName);
			if (list.Count > 0) RepositionVariableSize(list);

			// Without a draggable panel to scroll it, the table is kept inside its panel.
			if (mPanel != null && mDrag == null) mPanel.ConstrainTargetToBounds(myTrans, true);
			if (mDrag != null) mDrag.UpdateScrollbars(true);
		}
		else repositionNow = true;
	}

	protected virtual void RepositionVariableSize (List<Transform> children)
	{
		int cols = columns > 0 ? columns : children.Count;
		int rows = (children.Count + cols - 1) / cols;

		Bounds[] cell = new Bounds[children.Count];
		float[] colWidth = new float[cols];
		float[] rowHeight = new float[rows];

		for (int i = 0; i < children.Count; ++i)
		{
			Transform t = children[i];
			Bounds b = NGUIMath.CalculateRelativeWidgetBounds(t);
			Vector3 scale = t.localScale;
			b.min = Vector3.Scale(b.min, scale);
			b.max = Vector3.Scale(b.max, scale);
			cell[i] = b;
			colWidth[i % cols] = Mathf.Max(colWidth[i % cols], b.size.x);
			rowHeight[i / cols] = Mathf.Max(rowHeight[i / cols], b.size.y);
		}

		float y = 0f;
		for (int r = 0; r < rows; ++r)
		{
			float x = 0f;
			for (int c = 0; c < cols && r * cols + c < children.Count; ++c)
			{
				int i = r * cols + c;
				Bounds b = cell[i];
				Transform t = children[i];
				Vector3 pos = t.localPosition;
				// The child's left edge goes to the column's left edge, its top (or bottom, going
				// up) to the row's.
				pos.x = x + padding.x - b.min.x;
				if (direction == Direction.Down) pos.y = -y - padding.y - b.max.y;
				else pos.y = y + padding.y - b.min.y;
				t.localPosition = pos;
				x += colWidth[c] + padding.x * 2f;
			}
			y += rowHeight[r] + padding.y * 2f;
		}
	}
}
