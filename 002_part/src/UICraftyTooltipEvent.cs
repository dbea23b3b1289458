using UnityEngine;

/// <summary>
/// Shows the tooltip for its object while the pointer rests on it: tipHeadline is a localization
/// key.
/// </summary>
public class UICraftyTooltipEvent : MonoBehaviour {

	public string tipHeadline = string.Empty;

	void OnTooltip(bool isOver) {
		if (isOver)
			UICraftyTooltip.ShowText(tipHeadline, string.Empty);
		else
			UICraftyTooltip.ShowText(null, string.Empty);
	}
}
