// Stand-in for the NGUI UI toolkit's anchor (UIAnchor, as the scripts use it, with a pixel offset):
// keeps its object at a side or corner of the screen plus absoluteOffset pixels. UI units are
// pixels with the origin at the screen's centre, in the parent's space.
using UnityEngine;

public class UIAnchor : MonoBehaviour
{
	public enum Side { BottomLeft, Left, TopLeft, Top, TopRight, Right, BottomRight, Bottom, Center }

	public Side side = Side.Center;
	public Vector2 absoluteOffset = Vector2.zero;

	void Update()
	{
		float w = Screen.width * 0.5f;
		float h = Screen.height * 0.5f;
		float x = 0f, y = 0f;
		if (side == Side.BottomLeft || side == Side.Left || side == Side.TopLeft) x = -w;
		if (side == Side.BottomRight || side == Side.Right || side == Side.TopRight) x = w;
		if (side == Side.TopLeft || side == Side.Top || side == Side.TopRight) y = h;
		if (side == Side.BottomLeft || side == Side.Bottom || side == Side.BottomRight) y = -h;
		Vector3 pos = transform.localPosition;
		pos.x = Mathf.Round(x + absoluteOffset.x);
		pos.y = Mathf.Round(y + absoluteOffset.y);
		transform.localPosition = pos;
	}
}
