using UnityEngine;

/// <summary>
/// Tints a widget (target, or else the widget on its own object) with tintColor while active and
/// gives it back its own colour afterwards.
/// </summary>
public class UICraftyColorTint : MonoBehaviour {

	public UIWidget target;
	public Color tintColor = Color.yellow;

	private Color mNormalColor;

	public bool isActive { get; private set; }

	public bool tint {
		get { return isActive; }
		set { doTint(value); }
	}

	/// <summary>
	/// Also reached by BroadcastMessage("doTint", bool); a repeated call changes nothing.
	/// </summary>
	public void doTint(bool on) {
		if (on == isActive)
			return;
		UIWidget w = target != null ? target : GetComponent<UIWidget>();
		if (w != null) {
			if (on) {
				mNormalColor = w.color;
				w.color = tintColor;
			} else {
				w.color = mNormalColor;
			}
		}
		isActive = on;
	}
}
