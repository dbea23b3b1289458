// Stand-in for the NGUI UI toolkit's widget base (UIWidget): a UI element with a colour, an alpha
// and a size. Nothing is drawn; the widget keeps its state, which the start's `screen` prints.
// Its rectangle is relativeSize (in local units, scaled by the transform) centred on its transform.
using UnityEngine;

public class UIWidget : MonoBehaviour
{
	[SerializeField] Color mColor = Color.white;
	Transform mTrans;
	UIPanel mPanel;

	public Color color { get { return mColor; } set { mColor = value; } }

	public float alpha { get { return mColor.a; } set { mColor.a = Mathf.Clamp01(value); } }

	public Transform cachedTransform { get { if (mTrans == null) mTrans = transform; return mTrans; } }

	// the panel this widget belongs to: the nearest one on this object or a parent
	public UIPanel panel { get { return UIPanel.Find(cachedTransform); } }

	// the size in local units; 1x1 unless the widget measures itself (UILabel)
	public virtual Vector2 relativeSize { get { return Vector2.one; } }

	// the panel this widget belongs to; when there is none, one is added at the top of its hierarchy
	public UIPanel CreatePanel()
	{
		UIPanel p = panel;
		if (p == null) p = cachedTransform.root.gameObject.AddComponent<UIPanel>();
		if (p != mPanel) {
			if (mPanel != null) mPanel.RemoveWidget(this);
			mPanel = p;
			p.AddWidget(this);
		}
		return p;
	}

	// snaps the widget onto whole pixels: position and scale rounded
	public virtual void MakePixelPerfect()
	{
		Transform t = cachedTransform;
		Vector3 pos = t.localPosition;
		pos.x = Mathf.Round(pos.x);
		pos.y = Mathf.Round(pos.y);
		t.localPosition = pos;
		Vector3 scale = t.localScale;
		scale.x = Mathf.Max(1f, Mathf.Round(scale.x));
		scale.y = Mathf.Max(1f, Mathf.Round(scale.y));
		t.localScale = scale;
	}

	protected virtual void OnEnable()
	{
		mPanel = panel;
		if (mPanel != null) mPanel.AddWidget(this);
	}

	protected virtual void OnDisable()
	{
		if (mPanel != null) mPanel.RemoveWidget(this);
		mPanel = null;
	}
}
