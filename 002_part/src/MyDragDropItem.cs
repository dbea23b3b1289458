using UnityEngine;

/// <summary>
/// An object that the left mouse button drags around (NGUI drag and drop). The first drag event
/// lifts it under DragDropRoot.root, later ones move it; letting go after a drag drops it. Drop
/// puts it back under the parent it was lifted from, where it was let go; subclasses decide where
/// a drop really goes.
/// </summary>
public class MyDragDropItem : MonoBehaviour
{
	protected Transform mTrans;
	protected bool mIsDragging = false;
	protected Transform mParent;

	void Awake ()
	{
		mTrans = transform;
	}

	protected virtual void Drop ()
	{
		mTrans.parent = mParent;
		Vector3 pos = mTrans.localPosition;
		pos.z = 0f;
		mTrans.localPosition = pos;
		mTrans.BroadcastMessage("CheckParent", SendMessageOptions.DontRequireReceiver);
	}

	protected virtual void OnDrag (Vector2 delta)
	{
		if (UICamera.currentTouchID != -1) return;

		if (!mIsDragging)
		{
			mIsDragging = true;
			mParent = mTrans.parent;
			if (DragDropRoot.root != null) mTrans.parent = DragDropRoot.root;
			Vector3 pos = mTrans.localPosition;
			pos.z = 0f;
			mTrans.localPosition = pos;
			mTrans.BroadcastMessage("CheckParent", SendMessageOptions.DontRequireReceiver);
		}
		else mTrans.localPosition += (Vector3)delta;
	}

	protected virtual void OnPress (bool isPressed)
	{
		bool wasDragging = mIsDragging;
		mIsDragging = false;

		// The collider is off while pressed, so what lies beneath the item is what it is dropped on.
		Collider c = collider;
		if (c != null) c.enabled = !isPressed;

		if (!isPressed && wasDragging) Drop();
	}
}
