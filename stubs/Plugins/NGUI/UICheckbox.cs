// Stand-in for the NGUI UI toolkit's checkbox (UICheckbox): a click toggles it; a change of its state
// shows or hides checkSprite and sends functionName with the new state to eventReceiver (the
// checkbox's own object when none is set).
using UnityEngine;

public class UICheckbox : MonoBehaviour
{
	public UISprite checkSprite;
	public GameObject eventReceiver;
	public string functionName = "OnActivate";

	[SerializeField] bool mChecked;

	public bool isChecked {
		get { return mChecked; }
		set {
			if (value == mChecked) return;
			mChecked = value;
			if (checkSprite != null) checkSprite.alpha = value ? 1f : 0f;
			if (!string.IsNullOrEmpty(functionName)) {
				GameObject receiver = eventReceiver != null ? eventReceiver : gameObject;
				receiver.SendMessage(functionName, value, SendMessageOptions.DontRequireReceiver);
			}
		}
	}

	void OnClick()
	{
		isChecked = !isChecked;
	}
}
