/*
 * On each click, passes the toggle's pressed state to the map's forced-march setting, and shows a
 * localized tooltip while hovered.
 */
using UnityEngine;

public class ForcedMarchButton : MonoBehaviour
{
	public MapView map;
	private UIToggleButton toggle;

	private void Start()
	{
		this.toggle = base.GetComponent<UIToggleButton>();
	}

	private void OnClick()
	{
		this.map.setForcedMarch(this.toggle.down);
	}

	private void OnTooltip(bool isIn)
	{
		if (isIn)
		{
			UICraftyTooltip.ShowText("maptext_forcedmarch", string.Empty);
		}
		else
		{
			UICraftyTooltip.ShowText(null, string.Empty);
		}
	}
}
