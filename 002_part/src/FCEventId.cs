/// <summary>
/// Menu ids of the dungeon (DungeonView.setMenu and handleMenuClick); a menu id is also the
/// button's icon index in the menu atlas. handleDioContext sends 34, 33 and 52 for run-in, lockpick
/// and Foramen. Resting and switching the party are the location menu's "form camp" (23) and
/// "switch group" (53) buttons, which the dungeon handles itself; the object menu's own "form camp"
/// button is the same id. The other object commands take ids that no location menu uses.
/// </summary>
public enum FCEventId
{
	DIO_LISTEN = 29,
	DIO_ASKSIGHT = 30,
	DIO_ASKSMELL = 31,
	DIO_USE = 32,
	DIO_LOCKPICK = 33,
	DIO_RUNIN = 34,
	DIO_CASTSPELL = 35,
	DIO_FORAMEN = 52,
	REST_RESTINDANGER = 23,
	DIO_FORMCAMP = REST_RESTINDANGER,
	PARTY_SWITCH = 53
}
