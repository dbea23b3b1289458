// Stand-in for the NGUI UI toolkit's drop-down list (UIPopupList): a list of items of which one is
// the selection, shown by textLabel. A new selection sends functionName with it to eventReceiver
// (the list's own object when none is set). A click on the list opens it: one row per item below
// the list, named after the list and the item's place (classDD_0, classDD_1...) and showing the
// item; a click on a row chooses its item and closes the list, as does another click on the list.
using System.Collections.Generic;
using UnityEngine;

public class UIPopupList : MonoBehaviour
{
	public List<string> items = new List<string>();
	public UILabel textLabel;
	public GameObject eventReceiver;
	public string functionName = "OnSelectionChange";

	[SerializeField] string mSelection = "";
	GameObject mChild;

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

	void OnClick()
	{
		if (mChild != null) {
			Close();
			return;
		}
		mChild = new GameObject("popup");
		mChild.transform.parent = transform;
		for (int i = 0; i < items.Count; i++) {
			GameObject row = new GameObject(name + "_" + i);
			row.transform.parent = mChild.transform;
			row.AddComponent<UILabel>().text = items[i];
			row.AddComponent<BoxCollider>();
			row.AddComponent<Row>().list = this;
		}
	}

	void Close()
	{
		Destroy(mChild);
		mChild = null;
	}

	public class Row : MonoBehaviour
	{
		public UIPopupList list;

		void OnClick()
		{
			UIPopupList l = list;
			l.Close();
			l.selection = GetComponent<UILabel>().text;
		}
	}
}
