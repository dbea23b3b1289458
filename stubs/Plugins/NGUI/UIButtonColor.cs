// Stand-in for the NGUI UI toolkit's colour button (UIButtonColor): tints the widget on tweenTarget
// (its own object when none is set) with hover while the pointer is on it and with pressed while it
// is held, and back to the widget's own colour after.
using UnityEngine;

public class UIButtonColor : MonoBehaviour
{
	public GameObject tweenTarget;
	public Color hover = Color.white;
	public Color pressed = Color.grey;
	public float duration = 0.2f;

	Color mDefaultColor;
	bool mStarted;
	bool mHovered;

	void Start()
	{
		if (tweenTarget == null) tweenTarget = gameObject;
		UIWidget w = tweenTarget.GetComponent<UIWidget>();
		mDefaultColor = w != null ? w.color : Color.white;
		mStarted = true;
	}

	void OnHover(bool isOver)
	{
		if (!mStarted) return;
		mHovered = isOver;
		TweenColor.Begin(tweenTarget, duration, isOver ? hover : mDefaultColor);
	}

	void OnPress(bool isPressed)
	{
		if (!mStarted) return;
		TweenColor.Begin(tweenTarget, duration, isPressed ? pressed : (mHovered ? hover : mDefaultColor));
	}
}
