// Stand-in for the NGUI UI toolkit's drop-down list (UIPopupList): a list of items of which one is
// the selection, shown by textLabel. A new selection sends functionName with it to eventReceiver
// (the list's own object when none is set).
using System.Collections.Generic;
using UnityEngine;

public class UIPopupList : MonoBehaviour
{
	public List<string> items = new List<string>();
	public UILabel textLabel;
	public GameObject eventReceiver;
	public string functionName = "OnSelectionChange";

	[SerializeField] string mSelection = "";

	public string selection {
		get { return mSelection; }
		set {
			if (value == mSelection) return;
			mSelection = value;
			if (textLabel != null) textLabel.text = value;
			if (!string.IsNullOrEmpty(functionName)) {
				GameObject receiver = eventReceiver != null ? eventReceiver : gameObject;
				receiver.SendMessage(functionName, value, SendMessageOptions.DontRequireReceiver);
			}
		}
	}
}
