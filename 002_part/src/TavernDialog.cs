using System.Collections.Generic;
using UnityEngine;
using PRIVIVAN.Model;

/// <summary>
/// The talk with the landlord of a tavern (TavernController): the dialog partner "tavern" of the
/// dialog files, whose answers lead to the tavern's orders. The price class (1..priceclasscount)
/// sets the prices, the fill state is how full the tavern is that day (1d3).
///   "eat"     a meal for each living member of the active party, at the hostel's meal price of
///             that quality (the price class); nobody is hungry afterwards.
///   "drink"   a drink for each, a drink costing as many Heller as the price class; nobody is
///             thirsty afterwards, and whoever fails a check of Zechen is drunk (betrunken).
///   "round"   a drink for each guest (fillstate) and each member; the party drinks along, and
///             word of it fills the tavern by roundfill of the price class.
///   "thought" one of the partner's entries randomThoughtStart..randomThoughtEnd, at random.
/// An order goes on at the entry of its name; at "drunk" when someone got drunk by it; at
/// "nomoney" when the party cannot pay; at "thrownout" when a party that is all drunk orders more
/// to drink: the landlord throws it out (lockout). Entry texts take {0} the price of a meal for
/// the party, {1} of a drink for it, {2} of a round, {3} what the last order cost, {4} who got
/// drunk by it.
/// </summary>
public class TavernDialog : GeneralDialog
{
	public int priceclass;
	public int fillstate;
	public bool lockout;

	private int lastcost;
	private string lastdrunk = string.Empty;

	public TavernDialog(PartyPart activeParty, ResultCallback callback)
		: base("tavern", activeParty, callback, MCP.mInst.currentLocation)
	{
	}

	/// <summary>
	/// Sets the entry to begin with; execute shows it, once the prices are known.
	/// </summary>
	public void initializeDialog(string entry)
	{
		current = dlg.data[entry];
		currentid = entry;
	}

	public override void execute()
	{
		string text = CraftyLocalization.Loca(current.text);
		if(text == current.text) // the text is a key!
			MCP.HandleVoiceover(dlg.id + "_" + currentid, true);
		text = string.Format(text, CraftyLocalization.LocaPrice(mealPrice), CraftyLocalization.LocaPrice(drinkPrice),
			CraftyLocalization.LocaPrice(roundPrice), CraftyLocalization.LocaPrice(lastcost), lastdrunk);
		Dialog.show(text, string.Empty, dlg.name, current.getBtCap(ap), new Dialog.dlgResult(dlgResponse));
	}

	protected override bool doReaction(string reaction)
	{
		if(reaction == "eat" || reaction == "drink" || reaction == "round")
			reaction = order(reaction);
		else if(reaction == "thought")
			reaction = randomThought();
		return base.doReaction(reaction);
	}

	private List<PlayerCharacter> served {
		get {
			List<PlayerCharacter> result = new List<PlayerCharacter>();
			foreach(PlayerCharacter pc in ap.character) {
				if(!pc.isDead) result.Add(pc);
			}
			return result;
		}
	}

	private int mealPrice {
		get { return GlobalSettings.hostel.getMealCost(priceclass) * served.Count; }
	}

	private int drinkPrice {
		get { return priceclass * served.Count; }
	}

	private int roundPrice {
		get { return priceclass * (fillstate + served.Count); }
	}

	private int roundfill {
		get {
			GlobalSettings.TavernSettings ts = GlobalSettings.tavern;
			if(priceclass <= 1) return ts.roundfill1;
			if(priceclass == 2) return ts.roundfill2;
			return ts.roundfill3;
		}
	}

	/// <summary>
	/// Serves and charges an order; returns the entry that answers it.
	/// </summary>
	private string order(string what)
	{
		List<PlayerCharacter> guests = served;
		lastdrunk = string.Empty;
		if(what == "eat") lastcost = mealPrice;
		else if(what == "drink") lastcost = drinkPrice;
		else lastcost = roundPrice;
		if(what != "eat" && guests.Count > 0 && guests.TrueForAll(pc => pc.hasDurableEffect("betrunken"))) {
			lockout = true;
			return "thrownout";
		}
		if(ap.totalWealth < lastcost) return "nomoney";
		ap.changeWealth(-lastcost);

		string next = what;
		if(what == "eat") {
			foreach(PlayerCharacter pc in guests)
				pc.modifyHunger(-GlobalSettings.charset.maxHunger);
		} else {
			if(what == "round") fillstate += roundfill;
			List<string> drunk = new List<string>();
			foreach(PlayerCharacter pc in guests) {
				pc.modifyThirst(-GlobalSettings.charset.maxThirst);
				if(!pc.hasDurableEffect("betrunken") && !pc.checkSkill("zechen").isSuccess) {
					pc.addDurableEffect("betrunken", true);
					drunk.Add(pc.shortname);
				}
			}
			lastdrunk = string.Join(", ", drunk.ToArray());
			if(drunk.Count > 0) next = "drunk";
		}
		DDCharacters.updateCharacterView(false);
		return next;
	}

	/// <summary>
	/// A random one of the partner's entries numbered randomThoughtStart..randomThoughtEnd.
	/// </summary>
	private string randomThought()
	{
		GlobalSettings.TavernSettings ts = GlobalSettings.tavern;
		List<string> thoughts = new List<string>();
		int id;
		foreach(string key in dlg.data.Keys) {
			if(int.TryParse(key, out id) && id >= ts.randomThoughtStart && id <= ts.randomThoughtEnd)
				thoughts.Add(key);
		}
		// Without such entries the first number is asked for, and doReaction reports it unknown.
		if(thoughts.Count == 0) return ts.randomThoughtStart.ToString();
		return thoughts[UnityEngine.Random.Range(0, thoughts.Count)];
	}
}
