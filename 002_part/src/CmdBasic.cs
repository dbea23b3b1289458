/// <summary>
/// Menu ids of the trader's buttons (Trader.setMenu); a menu id is also the button's icon index in
/// the menu atlas. talk and leave are the ids every building uses for speaking and leaving (58,
/// 57); the trade buttons take ids that no other menu uses.
/// </summary>
public enum CmdBasic
{
	traderbuy = 14,
	tradersell = 15,
	startbarter = 18,
	leave = 57,
	talk = 58
}
