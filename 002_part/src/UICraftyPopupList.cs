using UnityEngine;

/// <summary>
/// Drop-down list (UIPopupList) that also gives the position of its selection in items. Setting
/// selection sends functionName to eventReceiver at once, as the list does on a choice.
/// </summary>
public class UICraftyPopupList : UIPopupList {

	/// <summary>
	/// Index of the selection in items, -1 when it is not one of them.
	/// </summary>
	public int selectionIndex {
		get { return items.IndexOf(selection); }
	}
}
