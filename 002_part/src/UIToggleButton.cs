using UnityEngine;

/// <summary>
/// Button that stays down after a click and comes up with the next one. target shows normalSprite
/// or downSprite; a disabled button (buttonenabled false) is grey, takes no pointer (its collider
/// is off) and ignores clicks. Other scripts on the object that read down on a click need this one
/// to come first on the object.
/// </summary>
public class UIToggleButton : MonoBehaviour {

	public UISprite target;
	public string normalSprite = "";
	public string downSprite = "";
	public Color disabledColor = Color.grey;

	private bool mDown;
	private bool mEnabled = true;
	private Color mColor;

	public bool down {
		get { return mDown; }
		set {
			mDown = value;
			if (target != null) {
				string sprite = mDown ? downSprite : normalSprite;
				if (!string.IsNullOrEmpty(sprite))
					target.spriteName = sprite;
			}
		}
	}

	public bool buttonenabled {
		get { return mEnabled; }
		set {
			if (value == mEnabled)
				return;
			mEnabled = value;
			Collider c = collider;
			if (c != null)
				c.enabled = value;
			if (target != null) {
				if (!value)
					mColor = target.color;
				target.color = value ? mColor : disabledColor;
			}
		}
	}

	void OnClick() {
		if (mEnabled)
			down = !mDown;
	}
}
