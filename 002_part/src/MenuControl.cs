/// <summary>
/// Holds the ids of the location menu's buttons that a location handles itself.
/// </summary>
public static class MenuControl
{
	/// <summary>
	/// TOWN_REST is the location menu's "form camp" button (LocationView.setMenu), which a town
	/// turns into resting in town.
	/// </summary>
	public enum MenuButtons
	{
		TOWN_REST = 23
	}
}
