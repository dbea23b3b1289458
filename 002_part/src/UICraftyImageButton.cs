using UnityEngine;

/// <summary>
/// Image button with a caption (targetLabel). A disabled button shows disabledSprite and a grey
/// caption, and takes no pointer: its collider is off and its sprite no longer follows hover and
/// press.
/// </summary>
public class UICraftyImageButton : UIImageButton {

	public UILabel targetLabel;
	public string disabledSprite = "";
	public Color disabledColor = Color.grey;

	private bool mEnabled = true;
	private Color mLabelColor;

	public bool isEnabled {
		get { return mEnabled; }
		set {
			if (value == mEnabled)
				return;
			mEnabled = value;
			Collider c = collider;
			if (c != null)
				c.enabled = value;
			if (targetLabel != null) {
				if (!value)
					mLabelColor = targetLabel.color;
				targetLabel.color = value ? mLabelColor : disabledColor;
			}
			if (target != null) {
				string sprite = value ? normalSprite : disabledSprite;
				if (!string.IsNullOrEmpty(sprite))
					target.spriteName = sprite;
			}
			// The image button's hover and press handling rests while the button is disabled.
			enabled = value;
		}
	}
}
