/*
 * Asks the map to pause when clicked and shows a localized pause tooltip while hovered.
 */
using UnityEngine;


public class MapPauseButton : MonoBehaviour
{
	public MapView map;

 
	private void Start()
	{
	}

 
	private void OnClick()
	{
		this.map.askPause();
	}

 
	private void OnTooltip(bool isIn)
	{
		if (isIn)
		{
			UICraftyTooltip.ShowText("maptext_pause", string.Empty);
		}
		else
		{
			UICraftyTooltip.ShowText(null, string.Empty);
		}
	}
}
