/*
 * Runs the rest camp scenes (outdoor camp, dungeon, town, and three hostel room grades), where
 * characters take one camp duty each and then the party sleeps. Open maps the scene name to a camp
 * type. initController resets the per-camp counters and loads terrain and rest modifiers. setMenu
 * offers commands by type, and handleMenuClick starts a chain of dialog callbacks for each action.
 * The chosen character is carried between those callbacks in selectedChar, and campDuty marks what
 * each character is busy with. Timed actions go through TimeController.advanceTime, and every
 * completion callback clears TimeController.holdQueue. Sleep ends in wakeup, which either
 * regenerates the party directly or starts a battle whose result returns through
 * recoverAfterBattle, before the camp is left.
 */
using PRIVIVAN;
using static PRIVIVAN.Dice;
using PRIVIVAN.Model;
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Per-camp state is kept in the fields below and reset in Open and initController, not at
/// construction.
/// </summary>
public class CampController : InsideSceneController
{
	#region StaticReferences
	/// <summary>
	/// room_2 and room_3 are better hostel rooms: initController gives them a "rest" modifier of 3
	/// and 6, while room_1 gets none.
	/// </summary>
	public enum Type
	{
		dungeon,
		town,
		nature,
		room_1,
		room_2,
		room_3
	}

	/// <summary>
	/// Set in Open from the scene name; it selects the menu, the caption, the modifiers and the
	/// guard skill list used in wakeup.
	/// </summary>
	public Type tp;
	/// <summary>
	/// Updated only for nature camps during a journey; in other camps it keeps its previous value,
	/// which the food, water and herb modifiers still read.
	/// </summary>
	public LandRouteType lrt;
	/// <summary>
	/// Read through getMod with keys such as "hunt", "water", "herb" and "rest"; a missing key
	/// counts as 0.
	/// </summary>
	public Dictionary<string, int> modifiers;

	#endregion

	#region Variables

	/// <summary>
	/// 1-based number of the watch slot being asked for; it reaches 4 once all three slots have
	/// been handled.
	/// </summary>
	private int guardpos;
	/// <summary>
	/// Character ids for the three watch slots, where -1 marks an empty slot.
	/// </summary>
	private int[] guardnow = new int[3] { -1, -1, -1 };
	/// <summary>
	/// This and the three counters below cap each activity at two characters per camp.
	/// </summary>
	private int foodCnt;
	private int skillCnt;
	private int magicCnt;
	private int herbsCnt;
	/// <summary>
	/// Script that regenerateAfterSleep runs once and then clears.
	/// </summary>
	private string afterbattlescript = string.Empty;
	/// <summary>
	/// Chosen sleep length in hours; it drives restmod and the AU regeneration.
	/// </summary>
	private int sleepTime;
	private GameObject houseobj;
	private bool isRoom;
	/// <summary>
	/// Dialogs pass only their own result to the next callback, so the character picked earlier in
	/// a chain is kept here for the later steps.
	/// </summary>
	private PlayerCharacter selectedChar;

	#endregion

	/// <summary>
	/// Setting the house also caches its BuildingData in bd, which hostelLocationName and the
	/// hostel room captions depend on.
	/// </summary>
	public override GameObject house
	{
		set
		{
			houseobj = value;
			if (houseobj != null)
			{
				bd = value.GetComponent<BuildingData>();
			}
		}
	}

	#region Helpers

	/// <summary>
	/// Uses the "text_insidelocation" format twice: first to join the hostel name and the town,
	/// then to put the room grade caption in front of that. The room grade is the building state's
	/// val1, used as an index into GlobalSettings.hostel.rooms.
	/// </summary>
	private string hostelLocationName()
	{
		CraftyLocalization cl = CraftyLocalization.instance;
		string hostelname, placepart;
		string textlocaid = cl.Get("text_insidelocation");
		BuildingState bstate;
		if (MCP.mInst.currentLocation is TownView)
		{
			string townname = MCP.mInst.currentLocation.intname;
			// The building's ut2 is parsed as a number to build a town-specific name key; a parse
			// failure, or a null bd, falls back to the generic hostel name.
			try
			{
				int bid = System.Convert.ToInt32(bd.ut2);
				hostelname = cl.Get(townname + "_" + bid);
			}
			catch (System.Exception)
			{
				hostelname = cl.Get("text_bldtype_hostel");
			}
			// Without building data or a stored state, a new BuildingState is used so val1 can
			// still be read below, and the error is logged.
			if (bd != null)
			{
                if (MCP.cp.hasBuildingState(townname, "hostel_" + bd.ut1))
                {
                    bstate = MCP.cp.townstate[townname].bldstate["hostel_" + bd.ut1];
                }
                else
                {
                    bstate = new BuildingState();
                    UnityEngine.Debug.LogError("No buildingstate named hostel_" + bd.ut1 + " found");
                }
			}
			else
			{
				bstate = new BuildingState();
				UnityEngine.Debug.LogError("BuildingData for Hostel is null!");
			}

			string locName = cl.Get(MCP.mInst.currentLocation.displayname);
			placepart = string.Format(textlocaid, hostelname, locName);
		}
		else
		{
			// Outside a town, the map supplies the hostel key, which serves as the name and as the
			// key of its state under "map".
			string hkey = MCP.mInst.map.getHostelname();
			hostelname = cl.Get(hkey);
			bstate = MCP.cp.getBuildingState("map", hkey);
			placepart = cl.Get(hkey);
		}
		int irange = bstate.val1;
		string rangeloca = cl.Get(GlobalSettings.hostel.rooms[irange].cap);
		return string.Format(textlocaid, rangeloca, placepart);
	}

	/// <summary>
	/// Hostel rooms get the composed hostel caption, and any type without its own case reads as
	/// nature.
	/// </summary>
	public override string getLocationCap()
	{
		switch (tp)
		{
			case Type.dungeon:
				return CraftyLocalization.Loca("text_camptype_dungeon");
			case Type.town:
				return CraftyLocalization.Loca("text_camptype_city");
			case Type.room_1:
			case Type.room_2:
			case Type.room_3:
				return hostelLocationName();
			default:
				return CraftyLocalization.Loca("text_camptype_nature");
		}
	}

	#endregion

	#region Actions

	/// <summary>
	/// isRoom is cleared first so a previous room visit cannot carry over; any unlisted scene name,
	/// including "rest_nature", becomes a nature camp.
	/// </summary>
	public override void Open(GameObject scene)
	{
		isRoom = false;
		switch (scene.name)
		{
			case "rest_town":
				tp = Type.town;
				break;
			case "rest_dungeon":
				tp = Type.dungeon;
				break;
			case "rest_room1":
				isRoom = true;
				tp = Type.room_1;
				break;
			case "rest_room2":
				isRoom = true;
				tp = Type.room_2;
				break;
			case "rest_room3":
				isRoom = true;
				tp = Type.room_3;
				break;
			default:
				tp = Type.nature;
				break;
		}

		music = "rest";
		base.Open(scene);
	}

	/// <summary>
	/// Accepts the same six scene names that Open distinguishes.
	/// </summary>
	public override bool handles(string which)
	{
		if (which == "rest_dungeon" || which == "rest_town" || which == "rest_nature" ||
			which == "rest_room1" || which == "rest_room2" || which == "rest_room3")
		{
			return true;
		}
		return false;
	}

	#endregion

	/// <summary>
	/// The ids match handleMenuClick: 19 guard, 17 food, 16 herbs, 51 skill, 52 magic, 49 sleep.
	/// Food and herb search are offered only in nature, and hostel rooms have no guard.
	/// </summary>
	public override void setMenu()
	{
		switch (tp)
		{
			case Type.nature:
				MCP.setMenu(new int[] { 19, 17, 16, 51, 52, 49, (int)CmdBasic.leave },
							new string[] { "camp_guard", "camp_food", "camp_herbs", "text_useskill", "text_usemagic", "camp_sleep", "camp_cancel" });
				break;
			case Type.room_1:
			case Type.room_2:
			case Type.room_3:
				MCP.setMenu(new int[] { 51, 52, 49, (int)CmdBasic.leave },
					new string[] { "text_useskill", "text_usemagic", "camp_sleep", "camp_leaveroom" });
				break;
			default:
				MCP.setMenu(new int[] { 19, 51, 52, 49, (int)CmdBasic.leave },
							new string[] { "camp_guard", "text_useskill", "text_usemagic", "camp_sleep", "camp_cancel" });
				break;
		}
	}

	/// <summary>
	/// guardpos is not reset here; askGuard sets it to 1 whenever the guard dialog starts.
	/// </summary>
	public override void initController()
	{
		Party p = MCP.cp;
		p.resetBusy();
		guardnow = new int[3] { -1, -1, -1 };
		foodCnt = 0;
		skillCnt = 0;
		magicCnt = 0;
		herbsCnt = 0;
		if (tp == Type.nature)
		{
			modifiers = MCP.mInst.map.getModifiers();
			// The terrain is read from the road segment at the party's current progress on the
			// route.
			if (p.journey != null)
				lrt = p.journey.route.getRoadQ(p.journey.percOnRoute).type;
		}
		else
		{
			modifiers = new Dictionary<string, int>();
			if (tp == Type.room_2)
			{
				modifiers.Add("rest", 3);
			}
			if (tp == Type.room_3)
			{
				modifiers.Add("rest", 6);
			}
		}
	}

	/// <summary>
	/// Ids without a case are ignored.
	/// </summary>
	public override void handleMenuClick(int clickid)
	{
		switch (clickid)
		{
			case 19:
				askGuard();
				break;
			case 17:
				askFood();
				break;
			case 16:
				askHerbs();
				break;
			case 51:
				askSkill();
				break;
			case 52:
				askMagic();
				break;
			case 49:
				askSleep();
				break;
			case (int)CmdBasic.leave:
				Leave();
				break;
		}
	}

	public override void LeaveNow()
	{
		if (!isRoom)
		{
			base.LeaveNow();
		}
		else
		{
			// Leaving a Hostelroom
			ins.StopAnimation();
			todo = string.Empty;
			timetowait = 0;
			NGUITools.SetActive(ins.gameObject, false);
			MCP.ActivateInsideSceneNoco("hostel", houseobj);
		}
	}

	#region Guard

	/// <summary>
	/// -1 yields the localized "no guard" text instead of a lookup.
	/// </summary>
	private string getGuardName(Party p, int id)
	{
		if (id == -1)
		{
			return CraftyLocalization.Loca("camp_noguard");
		}
		return p.ap.getByID(id).shortname;
	}

	/// <summary>
	/// Three entry paths: if slots are already filled this camp, ask whether to reassign them;
	/// otherwise, if the party has a stored guard list, offer to reuse it; otherwise ask for guards
	/// directly.
	/// </summary>
	private void askGuard()
	{
		CraftyLocalization cl = CraftyLocalization.instance;
		Party p = MCP.cp;
		guardpos = 1;
		if (guardnow[0] != -1 || guardnow[1] != -1 || guardnow[2] != -1)
		{
			Confirmbox.askNormal(cl.Get("camp_newguard",
				new object[] { getGuardName(p, guardnow[0]), getGuardName(p, guardnow[1]), getGuardName(p, guardnow[2]) }),
				askGuardReset, true);
		}
		else if (p.guardlist[0] != -1 || p.guardlist[1] != -1 || p.guardlist[2] != -1)
		{
			Confirmbox.askNormal(cl.Get("camp_oldguard",
				new object[] { getGuardName(p, p.guardlist[0]), getGuardName(p, p.guardlist[1]), getGuardName(p, p.guardlist[2]) }),
				askGuardLastSet, true);
		}
		else
		{
			askGuardReally();
		}
	}

	/// <summary>
	/// Confirming frees the current guards from their duty so they can be picked again; the old ids
	/// stay in guardnow until overwritten. Declining does nothing.
	/// </summary>
	private void askGuardReset(bool doit)
	{
		if (doit)
		{
			for (int i = 0; i < 3; i++)
			{
				if (guardnow[i] != -1)
				{
					MCP.cp.ap.getByID(guardnow[i]).campDuty = string.Empty;
				}
			}
			askGuardReally();
		}
	}

	/// <summary>
	/// Accepting copies the stored list and marks those guards without any further dialog, while
	/// declining falls through to a fresh selection.
	/// </summary>
	private void askGuardLastSet(bool doit)
	{
		if (doit)
		{
			for (int i = 0; i < 3; i++)
			{
				guardnow[i] = MCP.cp.guardlist[i];
				if (guardnow[i] != -1)
					MCP.cp.ap.getByID(guardnow[i]).campDuty = "guard";
			}
		}
		else
		{
			askGuardReally();
		}
	}

	/// <summary>
	/// Lists the slots filled so far and asks for slot guardpos; for example, with guardpos 2 it
	/// shows "1. &lt;name&gt;" and asks who takes watch 2.
	/// </summary>
	private void askGuardReally()
	{
		Party p = MCP.cp;
		string guard = string.Empty;
		int i = 1;
		for (; i < guardpos; i++)
		{
			guard += string.Format("{0}. {1}\n", i, getGuardName(p, guardnow[i - 1]));
		}
		guard += CraftyLocalization.Loca("camp_whoshallguard", new object[] { i });
		CharChoiceBox.showSingle(CraftyLocalization.Loca("camp_whoguard", new object[] { guard }), setGuard, true);
	}

	/// <summary>
	/// A character busy with another duty leaves the slot empty and the next slot is asked for. A
	/// character already on guard is accepted again, so one character can hold several slots. Once
	/// guardpos passes 3, the slots are stored in the party guard list for later camps.
	/// </summary>
	private void setGuard(PlayerCharacter pc)
	{
		if (pc.campDuty != string.Empty && pc.campDuty != "guard")
		{
			guardnow[guardpos - 1] = -1;
			guardpos++;
			if (guardpos <= 3)
			{
				// The message callback reopens the selection, and the return stops a second dialog
				// from opening below.
				Messagebox.show("camp_justoneoption", new Messagebox.Callback(askGuardReally), false);
				return;
			}
			else
			{
				Messagebox.show("camp_justoneoption", false);
			}
		}
		else
		{
			guardnow[guardpos - 1] = pc.id;
			guardpos++;
			pc.campDuty = "guard";
		}
		if (guardpos <= 3)
		{
			askGuardReally();
		}
		else
		{
			for (int i = 0; i < 3; i++)
			{
				MCP.cp.guardlist[i] = guardnow[i];
			}
		}
	}

	#endregion

	#region GeneralModifiers

	/// <summary>
	/// Flyover text for the character choice; an empty string means the character is free.
	/// </summary>
	private string checkNotBusy(PlayerCharacter pc)
	{
		if (pc.campDuty != string.Empty)
		{
			return CraftyLocalization.Loca("camp_duty", new object[] { CraftyLocalization.Loca("camp_duty_" + pc.campDuty) });
		}
		return string.Empty;
	}

	/// <summary>
	/// Shows the reason in a message box and returns false for a character who already has a duty
	/// or cannot act.
	/// </summary>
	private bool checkGeneralCanAct(PlayerCharacter pc)
	{
		if (pc.campDuty != string.Empty)
		{
			Messagebox.show("camp_justoneoption", false);
			return false;
		}
		if (!pc.canAct)
		{
			Messagebox.show(CraftyLocalization.Loca("text_incapacitated", new object[] { pc.shortname }), false);
			return false;
		}
		return true;
	}

	private void displayLogMessage(string msg)
	{
		MCP.LogDiceroll(msg);
	}

	private int getMod(string name)
	{
		if (modifiers != null && modifiers.ContainsKey(name))
		{
			return modifiers[name];
		}
		return 0;
	}
	#endregion

	#region Food

	private void askFood()
	{
		CharChoiceBox.showSingle("camp_whofood", executeFood, true);
		CharChoiceBox.setFlyoverInfo(new string[] { "orientierung", "sinnensch", "wildnisleben", "tierkunde", "faehrtens", "KL", "IN", "GE" });
		CharChoiceBox.setFlyoverCB(checkNotBusy);
	}

	/// <summary>
	/// Mountain adds 2, seawater and desert add 0, and any other terrain adds -2, before the "hunt"
	/// modifier is added.
	/// </summary>
	private int getFoodModifier()
	{
		switch (lrt)
		{
			case LandRouteType.seawater:
				return getMod("hunt");
			case LandRouteType.desert:
				return getMod("hunt");
			case LandRouteType.mountain:
				return 2 + getMod("hunt");
			default:
				return -2 + getMod("hunt");
		}
	}

	/// <summary>
	/// 99 marks seawater, where water counts as found without a roll. Desert gives -3, mountain -2
	/// and other terrain +4, each plus "water"; for example, desert with water 1 gives -2.
	/// </summary>
	private int getWaterModifier()
	{
		switch (lrt)
		{
			case LandRouteType.seawater:
				return 99;
			case LandRouteType.desert:
				return -3 + getMod("water");
			case LandRouteType.mountain:
				return -2 + getMod("water");
			default:
				return 4 + getMod("water");
		}
	}

	/// <summary>
	/// The duty and count are recorded before time passes, and finalizeFood runs after two hours.
	/// </summary>
	private void executeFood(PlayerCharacter pc)
	{
		if (!checkGeneralCanAct(pc))
		{
			return;
		}
		if (foodCnt == 2)
		{
			Messagebox.show("camp_nomorethan2", false);
		}
		else
		{
			selectedChar = pc;
			foodCnt++;
			pc.campDuty = "food";
			TimeController.advanceTime(2 * PRIVIVANTime.oneHour, new TimeController.Callback(finalizeFood));
		}
	}

	/// <summary>
	/// On success every member of every party part has thirst lowered by the maximum, not only the
	/// active group.
	/// </summary>
	private string searchForWater()
	{
		string msg;
		PlayerCharacter pc = selectedChar;
		int water = getWaterModifier();
		SkillRoll water_result = new SkillRoll();
		if (water != 99)
		{
			water_result = pc.checkMetaSkill("wassersuche", new string[] { "orientierung", "sinnensch", "wildnisleben" }, new string[] { "KL", "IN", "IN" }, water);
		}

		if (water == 99 || water_result.isSuccess)
		{
			msg = CraftyLocalization.Loca("camp_waterfound", new object[] { pc.shortname });
			foreach (PartyPart ppart in MCP.cp.partypart)
			{
				foreach (PlayerCharacter member in ppart.character)
				{
					member.modifyThirst(-GlobalSettings.charset.maxThirst);
				}
			}
		}
		else
		{
			msg = CraftyLocalization.Loca("camp_waterfailed", new object[] { pc.shortname });
		}
		return msg;
	}

	/// <summary>
	/// Without a ready ranged weapon the setting's huntNorangedModifier is added. A success with
	/// more than 1 point of skill left gives three rations per point. They are handed out only when
	/// they outnumber the active characters: each character receives rations divided by characters,
	/// and if any remain the finder receives one more share of that size. Example: restskill 4
	/// gives 12 rations; with 5 characters each gets 2, 2 remain, and the finder gets 2 more.
	/// </summary>
	private string searchForFood()
	{
		PlayerCharacter pc = selectedChar;
		int food = getFoodModifier();
		MCP.LogDiceroll("Base Food modifier " + food);
		if (!pc.isRangedWeapon || !pc.checkWeaponReady(false))
		{
			food += GlobalSettings.camp.huntNorangedModifier;
			MCP.LogDiceroll("Not Ranged weapon or ranged weapon not ready, final mod " + food);
		}
		SkillRoll food_result = pc.checkMetaSkill("nahrungssuche", new string[] { "wildnisleben", "tierkunde", "faehrtens" }, new string[] { "KL", "IN", "GE" }, food);
		string msg;
		if (food_result.isSuccess)
		{
			msg = CraftyLocalization.Loca("camp_foodfound", new object[] { pc.shortname });
			foreach (PartyPart ppart in MCP.cp.partypart)
			{
				foreach (PlayerCharacter member in ppart.character)
				{
					member.modifyHunger(-GlobalSettings.charset.maxHunger);
				}
			}
			if (food_result.restskill > 1)
			{
				int restRations = food_result.restskill * 3;
				msg += "\n" + CraftyLocalization.Loca("camp_foodrations", new object[] { restRations });
				int charCount = MCP.cp.ap.character.Count;
				if (restRations > MCP.cp.ap.character.Count)
				{
					int max = restRations / charCount;
					foreach (PlayerCharacter member in MCP.cp.ap.character)
					{
						try
						{
							// When adding fails, the inventory-full text is appended and that
							// member's share is not subtracted.
							Item rationitem = new Item(GlobalSettings.camp.rationItemid);
							rationitem.count = max;
							member.addToInventory(rationitem);
							restRations -= max;
						}
						catch (Exception)
						{
							msg += CraftyLocalization.Loca("text_inventoryfull", new object[] { member.shortname });
						}
					}
					if (restRations > 0)
					{
						try
						{
							Item rationitem = new Item(GlobalSettings.camp.rationItemid);
							rationitem.count = max;
							pc.addToInventory(rationitem);
							restRations -= max;
						}
						catch (Exception)
						{
							msg += CraftyLocalization.Loca("text_inventoryfull", new object[] { pc.shortname });
						}
					}
				}
			}
		}
		else
		{
			msg = CraftyLocalization.Loca("camp_foodfailed", new object[] { pc.shortname });
		}
		return msg;
	}

	/// <summary>
	/// Water is searched before food, and both results are shown in one message; the time queue is
	/// released and the character view refreshed only when it closes.
	/// </summary>
	private void finalizeFood()
	{
		string totalmsg = searchForWater();
		totalmsg += "\n" + searchForFood();

		Messagebox.show(totalmsg, delegate
		{
			TimeController.holdQueue = false;
			DDCharacters.updateCharacterView();
		}, false);
	}

	#endregion

	#region Herbs
	private void askHerbs()
	{
		CharChoiceBox.showSingle("camp_whoherbs", askHerbsDuration, true);
		CharChoiceBox.setFlyoverInfo(new string[] { "wildnisleben", "pflanzenk", "KL", "IN", "FF" });
		CharChoiceBox.setFlyoverCB(checkNotBusy);
	}

	/// <summary>
	/// Hours are asked in the range 1 to 5 only after the busy, able and two-searcher checks pass.
	/// </summary>
	private void askHerbsDuration(PlayerCharacter pc)
	{
		selectedChar = pc;
		if (!checkGeneralCanAct(pc))
		{
			return;
		}
		if (herbsCnt == 2)
		{
			Messagebox.show("camp_nomorethan2", false);
		}
		else
		{
			CraftyInputBox.Show("camp_herbshowlong", 1, 5, 1, new CraftyInputBox.Callback(executeHerbs));
		}
	}

	/// <summary>
	/// Cancelling changes nothing, so no search slot is used.
	/// </summary>
	private void executeHerbs(bool doit, int howlong)
	{
		if (doit)
		{
			PlayerCharacter pc = selectedChar;
			herbsCnt++;
			pc.campDuty = "herbs";
			TimeController.advanceTime(howlong * PRIVIVANTime.oneHour, delegate { finalizeHerbs(howlong); });
		}
	}

	/// <summary>
	/// The modifier is -6 plus hours plus "herb"; for example, 5 hours with no herb modifier gives
	/// -1. A success without a journey is reported as a failure.
	/// </summary>
	private void finalizeHerbs(int howlong)
	{
		PlayerCharacter pc = selectedChar;
		int herb = -6 + howlong + getMod("herb");
		SkillRoll herb_result = pc.checkMetaSkill("kraeutersuche", new string[] { "pflanzenk", "pflanzenk", "wildnisleben" }, new string[] { "KL", "IN", "FF" }, herb);
		if (herb_result.isSuccess && MCP.cp.journey != null)
		{
			// Successful find
			GlobalSettings.CampSettings sets = GlobalSettings.camp;
			GlobalSettings.CampSettings.HerbList hlist = null;
			// A terrain missing from the herb settings is logged and reported as a failed search,
			// and the queue is still released.
			if (sets.findableHerbs.ContainsKey(lrt))
			{
				hlist = sets.findableHerbs[lrt];
			}
			else
			{
				UnityEngine.Debug.LogError("LandRouteType " + lrt.ToString() + " not in findableHerbs Settings!");
				displayLogMessage("LandRouteType " + lrt.ToString() + " not in findableHerbs Settings!");
				Messagebox.show(CraftyLocalization.Loca("camp_herbsfailed", new object[] { pc.shortname }), delegate {
					TimeController.holdQueue = false;
				}, false);
				return;
			}

			Dictionary<int, Item> foundHerbs = new Dictionary<int,Item>();
			// One weighted draw per leftover skill point plus one, so restskill 2 gives 3 draws;
			// repeated ids stack into one item count.
			for (int i = 0; i < herb_result.restskill + 1; i++)
			{
				int herbid = hlist.getWeightedItemid();
				if (!foundHerbs.ContainsKey(herbid))
				{
					Item it = new Item(herbid);
					it.count = 1;
					foundHerbs.Add(herbid, it);
				}
				else
				{
					foundHerbs[herbid].count++;
				}
			}
			string resulttext = string.Empty;
			foreach (Item it in foundHerbs.Values)
			{
				resulttext += string.Format("{0}x {1}\n", it.count, it.name);
				// A NotImplementedException from addToInventory is reported as a full inventory
				// and stops adding the remaining herbs, though they were already listed.
				try
				{
					pc.addToInventory(it);
				}
				catch (NotImplementedException)
				{
					resulttext += CraftyLocalization.Loca("text_inventoryfull", new object[] { pc.shortname });
					break;
				}
			}
			Messagebox.show(CraftyLocalization.Loca("camp_herbsfound", new object[] {
				pc.shortname,
				resulttext
			}), delegate {
				TimeController.holdQueue = false;
			}, false);
		}
		else
		{
			Messagebox.show(CraftyLocalization.Loca("camp_herbsfailed", new object[] { pc.shortname }), delegate {
				TimeController.holdQueue = false;
			}, false);
		}
	}

	#endregion

	/// <summary>
	/// Like checkNotBusy, but it also reports characters who cannot use magic.
	/// </summary>
	private string checkNotBusyAndMagic(PlayerCharacter pc)
	{
		if (pc.campDuty != string.Empty)
		{
			return CraftyLocalization.Loca("camp_duty", new object[] { CraftyLocalization.Loca("camp_duty_" + pc.campDuty) });
		}
		else if (!pc.canDoMagic)
		{
			return CraftyLocalization.Loca("text_nomagic", new object[] { pc.shortname });
		}
		return string.Empty;
	}

	#region Magic

	private void askMagic()
	{
		CharChoiceBox.showSingle("text_whousemagic", askMagicType, true);
		CharChoiceBox.setFlyoverCB(checkNotBusyAndMagic);
	}

	/// <summary>
	/// The options are 0 cast spell, 1 meditate, and a third for staff or dagger ritual classes;
	/// executeMagicType handles only 0 and 1 and logs a warning for anything else.
	/// </summary>
	private void askMagicType(PlayerCharacter pc)
	{
		if (!checkGeneralCanAct(pc))
		{
			return;
		}
		if (magicCnt == 2)
		{
			Messagebox.show("camp_nomorethan2", false);
		}
		else
		{
			selectedChar = pc;
			List<string> choices = new List<string>();
			choices.Add(CraftyLocalization.Loca("text_castspell"));
			choices.Add(CraftyLocalization.Loca("magic_meditate"));
			if (pc.klasse.magicritual=="staff")
			{
				choices.Add(CraftyLocalization.Loca("magic_staffmagic"));
			}
			else if (pc.klasse.magicritual == "dagger")
			{
				choices.Add(CraftyLocalization.Loca("magic_daggerritual"));
			}
			MultiChoiceBox.show(pc.longname, "text_usemagic", choices.ToArray(), executeMagicType);
		}
	}

	private void executeMagicType(int which)
	{
		switch (which)
		{
			case 0:
				askWhichSpell();
				break;
			case 1:
				askMeditate();
				break;
			default:
				UnityEngine.Debug.LogWarning("No callback for ID " + which);
				break;
		}
	}

	/// <summary>
	/// Meditation turns LE into AE one for one, leaving at least 6 LE. Example: cLE 20, AE 30, cAE
	/// 25 gives leToSpend 14 and aeToGet 5, so at most 5 with 2 suggested. The transfer is applied
	/// after two hours.
	/// </summary>
	private void askMeditate()
	{
		int leToSpend = selectedChar.attr("cLE") - 6;
		int aeToGet = selectedChar.attr("AE") - selectedChar.attr("cAE");
		int maxForMeditate = UnityEngine.Mathf.Min(leToSpend, aeToGet);
		if (leToSpend <= 0)
		{
			Messagebox.show(CraftyLocalization.Loca("camp_meditatenotenoughle", new object[] { selectedChar.shortname }), false);
		}
		else if (aeToGet <= 0)
		{
			Messagebox.show(CraftyLocalization.Loca("camp_meditatenoaeneeded", new object[] { selectedChar.shortname }), false);
		}
		else
		{
			CraftyInputBox.Show("camp_meditatehowmuch", 0, maxForMeditate, 1, maxForMeditate / 2, delegate(bool success, int val)
			{
				if (success && val > 0)
				{
					selectedChar.campDuty = "magic";
					magicCnt++;
					TimeController.advanceTime(PRIVIVANTime.oneHour * 2, delegate
					{
						selectedChar.attribs["cAE"].val += val;
						selectedChar.attribs["cLE"].val -= val;
						TimeController.holdQueue = false;
					});
				}
			});
		}
	}

	/// <summary>
	/// An RPGException from spell selection is shown as a message instead of propagating.
	/// </summary>
	private void askWhichSpell()
	{
		try
		{
			SpellSelection.choose(selectedChar, spellSelected);
		}
		catch (RPGException e)
		{
			Messagebox.show(e.Message);
		}
	}

	/// <summary>
	/// Records only the duty, the count and a log line.
	/// </summary>
	private void spellSelected(string spellname)
	{
		selectedChar.campDuty = "magic";
		magicCnt++;
		displayLogMessage("Casting Spell " + spellname);
	}
	#endregion

	#region Skill

	private void askSkill()
	{
		CharChoiceBox.showSingle("text_whoskill", askWhichSkill, true);
		CharChoiceBox.setFlyoverInfo(new string[] { "heilengift", "heilenkrankh", "heilenwunde", "alchimie", "MU", "KL", "CH", "IN", "FF" });
		CharChoiceBox.setFlyoverCB(checkNotBusy);
	}

	/// <summary>
	/// Offers four skills; executeSkill checks the character and records the duty but does not use
	/// the chosen index.
	/// </summary>
	private void askWhichSkill(PlayerCharacter pc)
	{
		selectedChar = pc;
		MultiChoiceBox.show(pc.longname, "text_whichskill", new string[]
		{
			SkillDefinition.getSkillLoca("heilengift"),
			SkillDefinition.getSkillLoca("heilenkrankh"),
			SkillDefinition.getSkillLoca("heilenwunde"),
			SkillDefinition.getSkillLoca("alchimie"),
		}, executeSkill);
	}

	private void executeSkill(int id)
	{
		if (!checkGeneralCanAct(selectedChar))
		{
			return;
		}
		if (skillCnt == 2)
		{
			Messagebox.show("camp_nomorethan2", false);
		}
		else
		{
			selectedChar.campDuty = "skill";
			skillCnt++;
		}
	}
	#endregion

	#region Sleeping boys
	private void askSleep()
	{
		Party p = MCP.cp;
		// The default sleep length is the number of hours until five o'clock. If that point has
		// already passed today, a day is added to it, so the
		// suggestion stays at least 1 hour. The input box then limits the choice to 2 to 24 hours.
		float fiveHours = PRIVIVANTime.oneHour * 5;
		float timeToFive = fiveHours + p.ctime.dateFraction - p.ctime.timestamp;
		if (timeToFive <= 0)
		{
			timeToFive++;
		}
		// Partial hours round up, so 3.2 hours gives a suggestion of 4.
		int hoursToFive = UnityEngine.Mathf.CeilToInt(timeToFive / PRIVIVANTime.oneHour);
		string question = CraftyLocalization.Loca("camp_confirmsleep") + "\n" + CraftyLocalization.Loca("camp_sleephowlong");
		CraftyInputBox.Show(question, 2, 24, 1, hoursToFive, new CraftyInputBox.Callback(reallySleep));
	}

	/// <summary>
	/// Hostel rooms are never attacked. A journey event's forcecampfight always causes a fight;
	/// otherwise the camp stays quiet when the roll exceeds attackProb.
	/// </summary>
	private void wakeup()
	{
		Dice encounterdice = new Dice(100, 0, 1);
		Party p = MCP.cp;
		string forcedFight = string.Empty;
		if (MCP.cp.journey != null && MCP.cp.journey.currentevent != null
			&& !string.IsNullOrEmpty(MCP.cp.journey.currentevent.forcecampfight))
		{
			forcedFight = MCP.cp.journey.currentevent.forcecampfight;
		}
		if (isRoom || (string.IsNullOrEmpty(forcedFight) && encounterdice.roll() > GlobalSettings.camp.attackProb))
		{
			// All save!
			regenerateAfterSleep();
		}
		else
		{
			FightDefinition fd;
			// A forced fight name missing from the repository falls back to a random camp fight.
			if (!string.IsNullOrEmpty(forcedFight) && GlobalFight.repo.ContainsKey(forcedFight))
			{
				fd = GlobalFight.repo[forcedFight];
			}
			else
			{
				fd = GlobalFight.getRandomFight("camp");
			}
			// The roll minus one indexes guardnow, so one watch slot is on duty when the attack
			// comes; an empty slot leaves awakechars at 0.
			int guardch = Dice.roll(3);
			fd.awakechars = 0;
			if (guardnow[guardch-1] != -1)
			{
				PlayerCharacter guardpc = p.ap.getByID(guardnow[guardch-1]);
				string[] skillrolls;
				// Town camps roll streetwise ("gassenwissen") where other camps roll wilderness
				// ("wildnisleben") in the same ten-entry list.
				if (tp == Type.town)
				{
					skillrolls = new string[] { "selbstbeh", "selbstbeh", "selbstbeh",
												"sinnensch", "sinnensch", "sinnensch", "sinnensch",
												"gassenwissen", "verstecken", "schleichen" };
				}
				else
				{
					skillrolls = new string[] { "selbstbeh", "selbstbeh", "selbstbeh",
												"sinnensch", "sinnensch", "sinnensch", "sinnensch",
												"wildnisleben", "verstecken", "schleichen" };
				}
				SkillRoll guardout = guardpc.checkMetaSkill("Wache halten", skillrolls,
											new string[]{"MU", "IN", "KK"} );
															
				// Success wakes 1 plus restskill on a critical, otherwise 1 plus 6; a plain
				// failure wakes 1, and a bad failure wakes none.
				if (guardout.isSuccess)
				{
					fd.awakechars = 1;
					if (guardout.res == RollResult.criticalsuccess)
					{
						fd.awakechars += guardout.restskill;
					}
					else
					{
						fd.awakechars += 6;
					}
				}
				else if (!guardout.isBadFail)
				{
					fd.awakechars = 1;
				}
			}
			
			afterbattlescript = string.Empty;
			// Capped at the active characters, so 7 with four characters becomes 4.
			fd.awakechars = UnityEngine.Mathf.Min(fd.awakechars, MCP.cp.ap.character.Count);
			// Bandits!
			MCP.startBattle(fd.getArena(), fd);
		}
	}

	/// <summary>
	/// Called after a camp battle; the given script is run by regenerateAfterSleep, which then
	/// leaves the camp.
	/// </summary>
	public void recoverAfterBattle(string script)
	{
		afterbattlescript = script;
		regenerateAfterSleep();
	}

	private void reallySleep(bool doit, int howlong)
	{
		if (doit)
		{
			sleepTime = howlong;
			TimeController.advanceTime(PRIVIVANTime.oneHour * sleepTime, delegate { wakeup(); });
		}
	}

	/// <summary>
	/// Each watch slot held by a character lowers that character's multiplier by 0.33, so one slot
	/// gives 0.67.
	/// </summary>
	private void regenerateAfterSleep()
	{
		Party p = MCP.cp;
		foreach (PlayerCharacter pc in p.ap.character)
		{
			float guardMulti = 1;
			if (pc.campDuty == "guard")
			{
				for (int i = 0; i < 3; i++)
				{
					if (pc.id == guardnow[i])
					{
						guardMulti-=0.33f;
					}
				}
			}
			
			// Characters already full on LE, AE (for casters) and AU are skipped.
			if (pc.attr("cLE") < pc.attr("LE") || (pc.canDoMagic && pc.attr("cAE") < pc.attr("AE"))
				|| pc.attr("cAU") < pc.attr("AU"))
			{
				int effectle = 0, effectae = 0;
				foreach (Effect ef in pc.effect)
				{
					if (ef.effects.ContainsKey("regeneratele"))
					{
						effectle += ef.effects["regeneratele"];
					}
					if (ef.effects.ContainsKey("regenerateae"))
					{
						effectae += ef.effects["regenerateae"];
					}
				}
				// Under 3 hours gives -1, 3 to 5 gives 0, and longer adds hours minus 5, then
				// "rest"; 8 hours in room_3 gives 3 + 6 = 9.
				int restmod = 0;
				if (sleepTime < 3)
				{
					restmod = -1;
				}
				else if (sleepTime > 5)
				{
					restmod = sleepTime - 5;
				}
				restmod += getMod("rest");
				
				// LE and AE each roll this d6 separately.
				Dice regenDice = new Dice(6);
				// LE
				if (pc.attr("cLE") < pc.attr("LE") && pc.canRegenerate)
				{
					int resultDice = regenDice.roll();
					int sumBaseResult = resultDice + effectle + restmod;
					
					int potentialHeal = pc.attr("LE") - pc.attr("cLE");
					int effectiveHeal = 0;
					// A positive sum yields at least 1 after the guard multiplier and is capped at
					// the missing points; roll 4 with restmod 3 and multiplier 0.67 gives
					// ceil(4.69) = 5.
					if (sumBaseResult > 0)
					{
						effectiveHeal = UnityEngine.Mathf.Max(1, UnityEngine.Mathf.CeilToInt(sumBaseResult * guardMulti));
					}
					if (effectiveHeal > 0)
					{
						effectiveHeal = UnityEngine.Mathf.Min(effectiveHeal, potentialHeal);
						displayLogMessage(CraftyLocalization.Loca("camp_regeneratele", new object[]{pc.shortname, effectiveHeal}));
					}
					MCP.LogDiceroll(string.Format("{0} LE ({6}/{7}) regen: roll {1}, Effects {2}, BaseMod {3}, result {4}, sum {5} x guardmult {9} = finalregen {8}",
										pc.shortname, resultDice, effectle, restmod, resultDice + effectle + restmod,
										sumBaseResult, pc.attr("cLE"), pc.attr("LE"), effectiveHeal, guardMulti));
					pc.attribs["cLE"].val += effectiveHeal;
				}
				else if (!pc.canRegenerate)
				{
					MCP.LogDiceroll(string.Format("{0} cannot regenerate LE because of {1}", pc.shortname, pc.getRegenerateBlock()));
				}
				if (pc.canDoMagic && pc.attr("cAE") < pc.attr("AE") && pc.canRegenerate)
				{
					int resultDice = regenDice.roll();
					int sumBaseResult = resultDice + effectae + restmod;
					
					int potentialHeal = pc.attr("AE") - pc.attr("cAE");
					int effectiveHeal = 0;
					if (sumBaseResult > 0)
					{
						effectiveHeal = UnityEngine.Mathf.Max(1, UnityEngine.Mathf.CeilToInt(sumBaseResult * guardMulti));
					}
					if (effectiveHeal > 0)
					{
						effectiveHeal = UnityEngine.Mathf.Min(effectiveHeal, potentialHeal);
						displayLogMessage(CraftyLocalization.Loca("camp_regenerateae", new object[]{pc.shortname, effectiveHeal}));
					}
					MCP.LogDiceroll(string.Format("{0} AE ({6}/{7}) regen: roll {1}, Effects {2}, BaseMod {3}, result {4}, sum {5}, final {8}, guardmult {9}",
										pc.shortname, resultDice, effectae, restmod, resultDice + effectae + restmod,
										sumBaseResult, pc.attr("cAE"), pc.attr("AE"), effectiveHeal, guardMulti));
					pc.attribs["cAE"].val += effectiveHeal;
				}
				else if (!pc.canRegenerate)
				{
					MCP.LogDiceroll(string.Format("{0} cannot regenerate AE because of {1}", pc.shortname, pc.getRegenerateBlock()));
				}
				
				// handle AU
				if (pc.attr("cAU") < pc.attr("AU"))
				{
					// AU uses no die: twice the hours plus the LE effects plus restmod; 8 hours
					// with restmod 3 gives 22, and one watch slot makes it ceil(14.74) = 15.
					int sumBaseResult = 2 * sleepTime + effectle + restmod;
					
					int potentialHeal = pc.attr("AU") - pc.attr("cAU");
					int effectiveHeal = 0;
					if (sumBaseResult > 0)
					{
						effectiveHeal = UnityEngine.Mathf.Min(potentialHeal,
													UnityEngine.Mathf.Max(1, UnityEngine.Mathf.CeilToInt(sumBaseResult * guardMulti)));
					}
					MCP.LogDiceroll(string.Format("{0} AU ({1}/{2}) regen: base {3} x guard {4}, Effects {5}, BaseMod {6}, result {7}, effective {8}",
										pc.shortname, pc.attr("cAU"), pc.attr("AU"), 2 * sleepTime, guardMulti, effectle, restmod, sumBaseResult,
										effectiveHeal));
					pc.attribs["cAU"].val += effectiveHeal;
				}
			}
		}
		
		// The after-battle script runs once regeneration is done, and only after the battle that
		// set it. The camp is left after every sleep.
		if (afterbattlescript != string.Empty)
		{
			MCP.mInst.currentLocation.engine.Execute(afterbattlescript);
			afterbattlescript = string.Empty;
		}
		// Releases the time queue held by the sleep, refreshes the view and always leaves the
		// camp.
		TimeController.holdQueue = false;
		DDCharacters.updateCharacterView();
		Leave();
	}
	#endregion
}
