/*
 * Makes an item follow the pointer while dragged and drop it on release, acting only on touch ID
 * -1. On the first drag event it moves under DragDropRoot.root, goes slightly forward in z and
 * broadcasts CheckParent.
 */
using UnityEngine;

[AddComponentMenu("NGUI/CS/DragnDrop Item")]
public class CSDragDropItem : MyDragDropItem
{
	protected override void OnDrag (Vector2 delta)
	{
		if (UICamera.currentTouchID != -1) return;

		if (!mIsDragging)
		{
			mIsDragging = true;
			mParent = mTrans.parent;
			mTrans.parent = DragDropRoot.root;
			Vector3 pos = mTrans.localPosition;
			pos.z = -.1f;
			mTrans.localPosition = pos;
			mTrans.BroadcastMessage("CheckParent", SendMessageOptions.DontRequireReceiver);			
		}
		else mTrans.localPosition += (Vector3)delta;
	}

	protected override  void OnPress (bool isPressed)
	{
		bool wasDragging = mIsDragging;
		mIsDragging = false;

		// The collider is off while pressed and back on at release. Drop runs only when the
		// release ends a drag, so a plain click never drops.
		Collider c = collider;
		if (c != null)
			c.enabled = !isPressed;

		if (!isPressed && wasDragging)
		{
			Drop();
		}
	}
}
