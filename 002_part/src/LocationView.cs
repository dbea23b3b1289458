/*
 * Defines the base Unity component for game locations, which hosts a Jurassic JavaScript engine
 * and lets location scripts drive the game through C# methods. InitEngine registers most of the
 * public virtual methods below as global script functions, so subclasses change script behaviour
 * by overriding them. Scripts act on the party in the cp field and on global state in MCP. Results
 * go back to scripts through enginecall, which runs a named global script function such as
 * OnInterval, OnDialogResult, OnTimePassed or a callback name the script supplied. InitEngine must
 * run before intervals are used, and setMPH before the party menu buttons that need mph are
 * clicked.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using PRIVIVAN;
using PRIVIVAN.Model;
using System;
using Jurassic;
using Jurassic.Library;

public abstract class LocationView : MonoBehaviour {
	/// <summary>
	/// Used as the localization key prefix in displayname and as the bracketed prefix of every
	/// awardXP reason.
	/// </summary>
	public string intname;
	/// <summary>
	/// Created in InitEngine; enginecall, enginereturn and the Dings result objects all depend on
	/// it.
	/// </summary>
	public ScriptEngine engine;

	/// <summary>
	/// Set by startBattle and cleared only by battleEnded, so a second startBattle before
	/// battleEnded is ignored.
	/// </summary>
	protected bool _inbattle;

	public MapPhotoData mapPhoto;
	/// <summary>
	/// Holds the ids of other parties currently in range, kept free of duplicates by updatePIR; an
	/// empty list disables one of the party menu buttons.
	/// </summary>
	public List<string> partiesInRange;
	/// <summary>
	/// The party that nearly all script functions read and change; a few methods use MCP.cp
	/// instead.
	/// </summary>
	public Party cp;

	public bool insideSceneActive = false;

	/// <summary>
	/// Subclasses store location-specific named string values; scripts reach these through the
	/// setSpecialState and getSpecialState globals.
	/// </summary>
	public abstract void setSpecialState(string valname, string val);
	public abstract string getSpecialState(string valname);

#region MenuActions
	/// <summary>
	/// Must be set through setMPH before handleMenuClick receives one of the split, switch or unite
	/// ids.
	/// </summary>
	protected MultiPartyHandling mph;
	/// <summary>
	/// Synchronises the parties as soon as the handler is assigned, so it starts from the current
	/// party layout.
	/// </summary>
	public void setMPH(MultiPartyHandling _mph) {
		mph = _mph;
		mph.syncParties();
	}

#endregion


	/// <summary>
	/// Set only by the chooseItem dialog callback and read by removeChosenItem; chooseItemDlg and
	/// setJourneyState reset it to null.
	/// </summary>
	protected PRIVIVAN.Model.ItemSet.ItemEntry chosenItem;
	protected string callbackname;
	/// <summary>
	/// Created empty in InitEngine and stays null until then, which is why OnEnable checks it for
	/// null.
	/// </summary>
	protected List<IntervalEntry> intervals;

	/// <summary>
	/// One repeating script timer: it fires once the game time passes nextcall, and each firing
	/// moves nextcall one interval further.
	/// </summary>
	public class IntervalEntry
	{
		public float nextcall;
		public string name;
		public float interval;
		public bool needremoval = false;
		public IntervalEntry(string n, float i)
		{
			name = n;
			interval = i;
			// Schedules the first call one interval after creation, not at once.
			didCall();
		}
		/// <summary>
		/// Strictly less-than, so an entry fires only after the game time has moved past nextcall.
		/// </summary>
		public bool needsCall { get { return nextcall < MCP.currentTime; }}
		/// <summary>
		/// Measured from the current time, not from the old nextcall, so a late call pushes every
		/// later call back as well.
		/// </summary>
		public void didCall() { nextcall = MCP.currentTime + interval; }
	}

	void Start () {
		partiesInRange = new List<string>();
	}

	/// <summary>
	/// The dialog that getNumberDlg reports back to and setInsideScene writes into; both expect it
	/// to be non-null.
	/// </summary>
	protected internal GeneralDialog currentDlg;

#region ScriptVariables
	/// <summary>
	/// Each delegate type gives one shape of C# signature for engine.SetGlobalFunction, so the
	/// engine can match script arguments and return values to a method.
	/// </summary>
	protected delegate string StringReturn ();
	protected delegate void StringDoubleInt (string s1, int i1, int i2);
	protected delegate void DoubleString (string param1, string param2);
	protected delegate void DoubleAndString (string p, double i1);
	protected delegate void SingleInt (int i1);
	protected delegate void StringInt (string s1, int i1);
	protected delegate void DoubleInt (int i1, int i2);
	protected delegate void SingleString (string param);
	protected delegate void VarParams(params object[] args);

	/// <summary>
	/// Lets rollCheck return its result object to the calling script.
	/// </summary>
	protected delegate Dings FreeParams(ObjectInstance param);

	protected delegate void FreeParamsIn(ObjectInstance param);

	protected delegate void DialoguePlusCallback(string dlgname, ObjectInstance param);

	protected delegate int StringIntOut (string i1);
	protected delegate int IntInOut (int i1);
	protected delegate int DoubleIntOut (int i1, int i2);

	protected delegate void NoParam();

	protected delegate int DoubleToInt (double i1);

	protected delegate double GetDouble ();

	protected delegate int GetInt ();

	protected delegate string SingleStringReturn (string param);

	protected delegate string SingleIntStringReturn (int param);

	protected delegate string LangStringReturn(string param, ObjectInstance param2);

	/// <summary>
	/// Deactivating a GameObject stops its coroutines, so the interval loop is restarted here on
	/// re-enable if entries remain.
	/// </summary>
	void OnEnable() {
		if(intervals != null && intervals.Count > 0)
			StartCoroutine(IntervalsCaller());
	}

	/// <summary>
	/// Binds each script-visible name to a delegate over a virtual method, so a subclass override
	/// runs when the script calls the name; subclasses that override this should call the base to
	/// keep these bindings and the interval list.
	/// </summary>
	protected virtual void InitEngine() {
		engine = new ScriptEngine ();
		// Lets scripts work with exposed CLR types besides the registered functions.
		engine.EnableExposedClrTypes = true;
		engine.SetGlobalFunction ("setSpecialState", new DoubleString (setSpecialState));
		engine.SetGlobalFunction ("getSpecialState", new SingleStringReturn (getSpecialState));
		engine.SetGlobalFunction ("showMessage", new SingleString (showMessage));
		engine.SetGlobalFunction ("startBattle", new VarParams (startBattle));
		engine.SetGlobalFunction("rollCheck", new FreeParams(rollCheck));
		engine.SetGlobalFunction("getName", new SingleIntStringReturn(getName));
		engine.SetGlobalFunction("getGender", new SingleIntStringReturn(getGender));

		engine.SetGlobalFunction("getLangString", new LangStringReturn(getLangString));

		engine.SetGlobalFunction("showDialogue", new DialoguePlusCallback(showDialogue));
		engine.SetGlobalFunction ("awardXP", new StringDoubleInt (awardXP));
		engine.SetGlobalFunction ("dealDamage", new FreeParamsIn (dealDamage));
		engine.SetGlobalFunction ("setHunger", new SingleInt (setPartyHunger));
		engine.SetGlobalFunction ("setThirst", new SingleInt (setPartyThirst));
		engine.SetGlobalFunction ("passTime", new DoubleAndString (passTime));
		engine.SetGlobalFunction ("getTime", new GetDouble (getTime));
		engine.SetGlobalFunction ("activateInterval", new StringInt (activateInterval));
		engine.SetGlobalFunction ("deactivateInterval", new SingleString (deactivateInterval));
		engine.SetGlobalFunction ("chooseItem", new FreeParamsIn (chooseItemDlg));
		engine.SetGlobalFunction("removeChosenItem", new SingleInt(removeChosenItem));
		engine.SetGlobalFunction ("giveItem", new DoubleInt (giveItem));
		engine.SetGlobalFunction ("showItemset", new SingleString (showItemset));
		engine.SetGlobalFunction ("debugLog", new SingleString (debugLog));
		engine.SetGlobalFunction ("modifyGodGrace", new StringInt (modifyGodGrace));
		engine.SetGlobalFunction ("rollRandom", new DoubleIntOut (rollRandom));
		engine.SetGlobalFunction ("leaveLocation", new NoParam (leaveLocation));
		engine.SetGlobalFunction ("releaseTrap", new FreeParamsIn (releaseTrap));
		engine.SetGlobalFunction ("findInventoryItem", new IntInOut (findInventoryItem));
		engine.SetGlobalFunction ("findInventoryItemAt", new DoubleIntOut (findInventoryItemAt));
		engine.SetGlobalFunction ("findRopeLength", new IntInOut (findRopeLength));
		engine.SetGlobalFunction ("removeInventoryItem", new DoubleIntOut (removeInventoryItem));
		engine.SetGlobalFunction ("getPartyCount", new GetInt (getPartyCount));

		engine.SetGlobalFunction("addEffect", new FreeParamsIn(addEffect));
		engine.SetGlobalFunction("removeEffect", new FreeParamsIn(removeEffect));

		engine.SetGlobalFunction("getWealth", new GetInt(getWealth));
		engine.SetGlobalFunction("changeWealth", new IntInOut(changeWealth));

		engine.SetGlobalFunction("getNumber", new FreeParamsIn(getNumber));
		engine.SetGlobalFunction("getNumberDlg", new FreeParamsIn(getNumberDlg));

		engine.SetGlobalFunction("autoSave", new NoParam(autoSave));
		engine.SetGlobalFunction("getRotation", new GetInt(getRotation));
		engine.SetGlobalFunction("splitLeaveCharacter", new SingleInt(splitLeaveCharacter));
		engine.SetGlobalFunction("chooseSingleCharacter", new DoubleString(chooseSingleCharacter));

		engine.SetGlobalFunction("jumpToLocation", new FreeParamsIn(jumpToLocation));
		engine.SetGlobalFunction("getQuestState", new StringIntOut(getQuestState));
		engine.SetGlobalFunction("setQuestState", new StringInt(setQuestState));

		engine.SetGlobalFunction("getDateWeekday", new GetInt(getDateWeekday));
		engine.SetGlobalFunction("getDateSeason", new GetInt(getDateSeason));
		engine.SetGlobalFunction("getDateDay", new GetInt(getDateDay));
		engine.SetGlobalFunction("getDateTime", new GetDouble(getDateTime));
		engine.SetGlobalFunction("round", new DoubleToInt(round));

		engine.SetGlobalFunction("getHintKnown", new StringIntOut(getHintKnown));

		engine.SetGlobalFunction("printSpecialStates", new NoParam(printSpecialStates));

		// startdlg and startDialogue are two script names for the same method.
		engine.SetGlobalFunction("startdlg", new SingleString(startDialogue));
		engine.SetGlobalFunction("startDialogue",new SingleString(startDialogue));
		engine.SetGlobalFunction("startDialogueCallback",new DoubleString(startDialogueCallback));
		engine.SetGlobalFunction("startDialogueAt", new DoubleString(startDialogueAt));
		engine.SetGlobalFunction("setJourneyState", new FreeParamsIn(setJourneyState));

		engine.SetGlobalFunction("addMappiece", new SingleInt(addMappiece));
		engine.SetGlobalFunction("getMappieceCount", new GetInt(getMappieceCount));

		engine.SetGlobalFunction("setInsideScene", new SingleString (setInsideScene));
		engine.SetGlobalFunction("hasNPC", new StringIntOut(hasNPC));

		// The interval list is created only here, so activateInterval and deactivateInterval need
		// InitEngine to have run first.
		intervals = new List<IntervalEntry>();
		#endregion

	}
	/// <summary>
	/// Looks up the localization key made from intname plus "_0".
	/// </summary>
	public virtual string displayname { get { return CraftyLocalization.instance.Get(intname+"_0"); }}

	/// <summary>
	/// Switches to the main UI and shows six menu buttons, whose ids are the values handleMenuClick
	/// switches on, then sets their enabled state.
	/// </summary>
	public virtual void setMenu()
	{
		MCP.mInst.setActiveUI(MCP.UIType.main);
		MCP.setMenu(new int[]{53, 54, 55, 45, 52, 23}, new string[]{"text_switchgroup", "text_dividegroup", "text_unitegroup", "text_questbook", "text_usemagic", "text_formcamp"});
		updatePartypartManagement();
	}

	/// <summary>
	/// The current party object is hidden while an inside scene is active and shown again when it
	/// ends.
	/// </summary>
	public virtual void activateInsideScene(bool active)
	{
		MCP.mInst.currentParty.SetActive(!active);
		insideSceneActive = active;
	}

	public virtual void clearPIR()
	{
		partiesInRange.Clear();
	}

	/// <summary>
	/// Adds an id only if it is missing and removes it only if it is present, then recomputes which
	/// party menu buttons are enabled.
	/// </summary>
	public virtual void updatePIR(string partyid, bool inRange)
	{
		if(inRange && partiesInRange.Contains(partyid)==false)
			partiesInRange.Add(partyid);
		else if(inRange==false && partiesInRange.Contains(partyid))
			partiesInRange.Remove(partyid);
		updatePartypartManagement();
	}

	public virtual void battleEnded()
	{
		_inbattle = false;
	}

	/// <summary>
	/// Reads MCP.cp rather than cp. Button 0 is disabled when the party has one part, button 2 also
	/// when no other party is in range, and button 1 when the active part has one character.
	/// </summary>
	public virtual void updatePartypartManagement()
	{
		MCP.disableMenuButton(0, MCP.cp.partypart.Count == 1);
		MCP.disableMenuButton(2, MCP.cp.partypart.Count == 1 || partiesInRange.Count == 0);
		MCP.disableMenuButton(1, MCP.cp.ap.character.Count == 1);
	}

	/// <summary>
	/// Only ids 45, 53, 54 and 55 are handled here; the other ids passed in setMenu fall through to
	/// the warning unless a subclass handles them.
	/// </summary>
	public virtual void handleMenuClick(int id)
	{
		switch(id) {
		case 45:
			QuestbookControl.show();
			break;
		case 54:
			mph.splitParty();
			break;
		case 53:
			mph.switchParty();
			break;
		case 55:
			mph.uniteParty();
			break;
		default:
			Debug.LogWarning("Unhandled Location MenuButton clicked, ID: "+id.ToString());
			break;
		}
	}

	/// <summary>
	/// Empty in the base class; subclasses supply what leaving the location does.
	/// </summary>
	public virtual void leaveLocation()
	{
	}

	#region ScriptFunctions

		/// <summary>
		/// Scripts get 1 for a known hint and 0 otherwise, because they receive numbers rather than
		/// booleans.
		/// </summary>
		public virtual int getHintKnown(string which)
		{
			return cp.tipKnown(which) ? 1 : 0;
		}

		/// <summary>
		/// Goes through float and Mathf.RoundToInt, which rounds halves to the even neighbour, so
		/// 2.5 gives 2 and 3.5 gives 4.
		/// </summary>
		public virtual int round(double i)
		{
			return Mathf.RoundToInt((float)i);
		}
		public virtual double getDateTime()
		{
			return MCP.cTime.timeFraction;
		}

		public virtual int getDateDay()
		{
			// Flooring dateFraction turns the fractional date into a whole day number.
			return Mathf.FloorToInt(MCP.cTime.dateFraction);
		}

		public virtual int getDateWeekday()
		{
			return MCP.cTime.weekday;
		}

		public virtual int getDateSeason()
		{
			return MCP.cTime.season;
		}

		public virtual void setQuestState(string questname, int step)
		{
			cp.setQuestState(questname, step);
		}

		public virtual int getQuestState(string questname)
		{
			// Returns only the step of the quest state.
			return cp.getQuestState(questname).step;
		}

		/// <summary>
		/// Hands out the amount in stacks no larger than the item's itemsPerStack; for example 25
		/// items with 10 per stack go out as 10, 10 and 5, while non-stackable items go one at a
		/// time.
		/// </summary>
		public virtual void giveItem(int itemid, int amount) {
			while (amount > 0) {
				// A fresh Item is built on each pass, so no stack added to an inventory is reused
				// for the next one.
				Item newitem = new Item(itemid);
				if(newitem.isStackable)
					newitem.count = amount > newitem.baseitem.itemsPerStack ? newitem.baseitem.itemsPerStack : amount;
				else newitem.count = 1;
				int stack = newitem.count;
				bool done = false;
				// Tries each character of the active part in order and stops at the first one
				// whose inventory accepts the stack.
				for (int i = 0; i < cp.ap.character.Count; i++) {
					try {
						cp.ap.character[i].addToInventory(newitem);
						amount -= stack;
						done = true;
						break;
					} catch (NotImplementedException) {
						// character did not have free inventory slots, try adding to other character
					}
				}
				// No character took the stack, so the loop stops instead of retrying forever, and
				// the log reports the amount not yet given.
				if(!done) {
					errorLog("giveItem: no more slots available in active party Inventory! failed to give "+amount.ToString()+"x "+newitem.name);
					break;
				}
			}
		}

	/// <summary>
	/// Validates a getNumber parameter object: message, callback and a parseable max are required,
	/// min defaults to 0 and step to 1 when missing or unparseable. For example {message:"m",
	/// callback:"cb", max:"5"} yields min 0, max 5, step 1.
	/// </summary>
	private bool parseParamsNumber(ObjectInstance param, out string msg, out string cb, out int min, out int max, out int step) {
		min = max = step = 0;
		cb = string.Empty;
		msg = string.Empty;
		if(!param.HasProperty("message")) {
			Debug.LogWarning("getNumber(Dlg): 'message' must be given");
			return false;
		}
		if(!param.HasProperty("callback")) {
			Debug.LogWarning("getNumber(Dlg): 'callback' must be given");
			return false;
		}
		if(!param.HasProperty("max")) {
			Debug.LogWarning("getNumber(Dlg): 'max' must be given");
			return false;
		}
		msg = param["message"].ToString();
		cb = param["callback"].ToString();
		if(int.TryParse(param["max"].ToString(), out max)==false) {
			Debug.LogWarning("getNumber: 'max' parsing failed!");
			return false;
		}
		if(!param.HasProperty("min") || int.TryParse(param["min"].ToString(), out min)==false) {
			// default is 0, but needs no parsing
			min = 0;
		}

		if(!param.HasProperty("step") || int.TryParse(param["step"].ToString(), out step)==false) {
			step = 1;
		}
		Debug.Log("ParseForGetNumber Complete");
		return true;
	}

	/// <summary>
	/// Shows a numeric input box and calls the script callback with the chosen value only when the
	/// box reports success; on cancel the script hears nothing.
	/// </summary>
	public virtual void getNumber(ObjectInstance param) {
		string cb = string.Empty;
		string msg = string.Empty;
		int min = 0;
		int max = 0;
		int step = 0;
		if(parseParamsNumber(param, out msg, out cb, out min, out max, out step))
			CraftyInputBox.Show(msg, min, max, step, (success, val) => {
				if(success)
					enginecall(cb, val);
		});
	}

	/// <summary>
	/// Unlike getNumber, the result goes through currentDlg.callback with both the success flag and
	/// the value, so the open dialog decides what a cancel means; currentDlg must be set.
	/// </summary>
	public virtual void getNumberDlg(ObjectInstance param) {
		string cb = string.Empty;
		string msg = string.Empty;
		int min = 0;
		int max = 0;
		int step = 0;
		if(parseParamsNumber(param, out msg, out cb, out min, out max, out step)) {
			Debug.Log("Showing CIB with: "+msg+", "+cb+", "+min.ToString()+", "+max.ToString()+", "+step.ToString());
			CraftyInputBox.Show(msg, min, max, step, (success, val) => {
				currentDlg.callback("getNumberDlg", cb, success, val);
			});
		} else
			Debug.LogWarning("Call to getNumberDlg failed");
	}

	public virtual int getWealth() {
		return cp.ap.totalWealth;
	}

	/// <summary>
	/// With all of x, y and z present it loads a precise LocationState, otherwise it loads the
	/// location by its name in 'where'.
	/// </summary>
	public virtual void jumpToLocation(ObjectInstance param) {
		if(!param.HasProperty("where")) {
			errorLog("jumpToLocation: 'where' must be given");
			return;
		}
		var where = param["where"].ToString();
		if(param.HasProperty("x") && param.HasProperty("y") && param.HasProperty("z")) {
			LocationState ls = new LocationState();
			float x, y, z;
			// Each unparseable coordinate falls back to 0 on its own, so a bad y alone still gives
			// (x, 0, z).
			if(float.TryParse(param["x"].ToString(), out x)==false)
				x = 0;
			if(float.TryParse(param["y"].ToString(), out y)==false)
				y = 0;
			if(float.TryParse(param["z"].ToString(), out z)==false)
				z = 0;
			ls.coords = new Vector3(x, y, z);
			// Reuses x as scratch for the rotation; without a valid rot the party keeps its
			// current facing.
			if(!param.HasProperty("rot") || float.TryParse(param["rot"].ToString(), out x)==false)
				ls.rotation = cp.ap.loc.rotation;
			else
				ls.rotation = x;
			ls.dungeon = where;
			int lvl;
			// The dungeon level defaults to 0 when lvl is missing or unparseable.
			if(!param.HasProperty("lvl") || int.TryParse(param["lvl"].ToString(), out lvl)==false)
				ls.dlevel = 0;
			else
				ls.dlevel = lvl;
			MCP.mInst.LoadLocation(ls);
		} else
			MCP.mInst.LoadLocation(where);
	}

	/// <summary>
	/// Returns 1 on success and 0 on failure; the RPGException message is shown to the player
	/// instead of reaching the script.
	/// </summary>
	public virtual int changeWealth(int amount) {
		try {
			cp.ap.changeWealth(amount);
			return 1;
		} catch (RPGException ex) {
			showMessage(ex.Message);
			return 0;
		}
	}

	public virtual int getRotation() {
		return Mathf.FloorToInt(cp.ap.loc.rotation);
	}

	/// <summary>
	/// Builds a list of every character of the active part except the one at index leavingid and
	/// passes it to splitPartyExecute, then rebuilds the menu for the new layout. An index at or
	/// above the character count is logged and does nothing.
	/// </summary>
	public virtual void splitLeaveCharacter(int leavingid) {
		if(leavingid < cp.ap.character.Count) {
			List<PlayerCharacter> leaving = new List<PlayerCharacter>(6);
			for(int i=0; i<cp.ap.character.Count; ++i) {
				if(i!=leavingid)
					leaving.Add(cp.ap.character[i]);
			}
			mph.splitPartyExecute(leaving);
			setMenu();
		} else
			errorLog("splitLeaveCharacter( "+leavingid+" ) not possible, charcount is "+getPartyCount().ToString());
	}

	/// <summary>
	/// Maps the chosen character back to its index in the active part by id, and calls the callback
	/// with that index only if the character is found there.
	/// </summary>
	public virtual void chooseSingleCharacter(string message, string callbackName) {
		CharChoiceBox.showSingle(message, (choice) => {
			int id = -1;
			for(int i=0; i<cp.ap.character.Count; ++i) {
				if(cp.ap.character[i].id==choice.id) {
					id = i;
					break;
				}
			}
			if(id>-1)
				enginecall(callbackName, id);
		}, false);
	}

	/// <summary>
	/// Counts two item ids, weighted 10 for item 121 and 5 for item 32. With -1 the whole active
	/// part is counted, otherwise only the character at charid; for example 2 of item 121 and 1 of
	/// item 32 give 25.
	/// </summary>
	public virtual int findRopeLength(int charid) {
		int ropelength = 0;
		if(charid==-1) {
			var rc = cp.ap.getItemCount(121, false);
			ropelength += rc * 10;
			rc = cp.ap.getItemCount(32, false);
			ropelength += rc * 5;
		} else {
			var rc = cp.ap.character[charid].getItemCount(121, false);
			ropelength += rc * 10;
			rc = cp.ap.character[charid].getItemCount(32, false);
			ropelength += rc * 5;
		}
		return ropelength;
	}

	public virtual void autoSave() {
		MCP.mInst.SaveGame("auto");
	}

	public virtual int getPartyCount() {
		return cp.ap.character.Count;
	}

	public virtual void showItemset(string setname) {
		errorLog("showItemset: Not Implemented");
	}

	public virtual int findInventoryItem(int itemid) {
		return cp.ap.getItemCount(itemid, true);
	}

	/// <summary>
	/// The character index is taken modulo the part size, so 4 in a part of 3 reads character 1.
	/// </summary>
	public virtual int findInventoryItemAt(int charid, int itemid) {
		return cp.ap.character[charid%cp.ap.character.Count].getItemCount(itemid, true);
	}

	/// <summary>
	/// Returns the requested count on success, or 0 after showing the RPGException message.
	/// </summary>
	public virtual int removeInventoryItem(int itemid, int cnt) {
		try {
			cp.ap.removeInventoryItem(itemid, cnt, false);
			return cnt;
		} catch (RPGException ex) {
			Messagebox.show(ex.Message, false);
			return 0;
		}
	}

	/// <summary>
	/// who selects the target: -1 the active part, -2 the whole party, 0 or more a character index
	/// taken modulo the part size; other negative values change nothing but still refresh the
	/// character view.
	/// </summary>
	public virtual void addEffect(ObjectInstance param) {
		if(!param.HasProperty("which") || !param.HasProperty("who")) {
			errorLog("addEffect: 'which' and 'who' must be given");
			return;
		}
		string which = param["which"].ToString();
		int who = Convert.ToInt32(param["who"]);
		if(who==-1) {
			cp.ap.addDurableEffect(which);
		} else if(who==-2) {
			cp.addDurableEffect(which);
		} else if(who>=0) {
			// For example who = 7 in a part of 3 characters picks index 1.
			who = who % cp.ap.character.Count;
			cp.ap.character[who].addDurableEffect(which);
		}
		DDCharacters.updateCharacterView();
	}

	/// <summary>
	/// Uses the same who codes as addEffect, with the -2 and -1 checks in the other order.
	/// </summary>
	public virtual void removeEffect(ObjectInstance param) {
		if(!param.HasProperty("which") || !param.HasProperty("who")) {
			errorLog("removeEffect: 'which' and 'who' must be given");
			return;
		}
		int who = Convert.ToInt32(param["who"].ToString());
		string which = param["which"].ToString();
		if(who==-2) {
			cp.removeDurableEffect(which);
		} else if(who==-1) {
			cp.ap.removeDurableEffect(which);
		} else if(who>=0) {
			who = who % cp.ap.character.Count;
			cp.ap.character[who].removeDurableEffect(which);
		}
		DDCharacters.updateCharacterView();
	}

	/// <summary>
	/// Requires an amount dice code and a reason. The first character of the active part makes a
	/// skill check, and on success the trap is avoided with no damage; otherwise the reason is
	/// shown and the damage hits the active part.
	/// </summary>
	public virtual void releaseTrap(ObjectInstance param) {
		Dice amount = new Dice(6,0,1);
		if(!param.HasProperty("amount")) {
			errorLog("releaseTrap: Either amount Code (amount) must be given");
			return;
		}
		amount.parse(param["amount"].ToString());
		if(!param.HasProperty("reason")) {
			errorLog("releaseTrap: reason is null, but mandatory");
			return;
		}
		var reason = param["reason"].ToString();
		// The check modifier defaults to -2, and a preventmod that fails to convert keeps that
		// default silently, just as an unknown type keeps physical damage.
		int mod = -2;
		if(param.HasProperty("preventmod"))
			try {
				mod = Convert.ToInt32(param["preventmod"].ToString());
			} catch (Exception) {
			}
		Damagetype dmg = Damagetype.physical;
		if(param.HasProperty("type"))
			try {
				dmg = (Damagetype)Enum.Parse(typeof(Damagetype), param["type"].ToString());
			} catch (Exception) {
			}
		// Only character 0 of the active part rolls the check to avoid the trap.
		var checkres = cp.ap.character[0].checkSkill("sinnensch", mod);
		if(checkres.isSuccess) {
			showMessage(CraftyLocalization.Loca("text_preventtrap", cp.ap.character[0].shortname));
		} else {
			// if we have a custom caption, the msg should be in a dialog
			if(param.HasProperty("caption")) {
				var caption = param["caption"].ToString();
				Dialog.show(reason, string.Empty, caption);
			} else {
				showMessage(reason);
			}
			// The last argument is passed as true, whereas dealDamage takes it from the script and
			// defaults to false.
			cp.ap.dealDamage(reason, amount, dmg, true);
			DDCharacters.updateCharacterView();
		}
	}

	#endregion

	/// <summary>
	/// Runs once per frame while intervals exist; purging and firing share one pass, so an entry
	/// flagged during a pass is removed on a later pass.
	/// </summary>
	protected virtual IEnumerator IntervalsCaller() {
		while(intervals.Count > 0) {
			for(int i=0; i<intervals.Count;) {
				IntervalEntry ie = intervals[i];
				// Index i is not advanced after RemoveAt, so the entry that moved into slot i is
				// checked next.
				if(ie.needremoval) {
					intervals.RemoveAt(i);
					continue;
				}
				// didCall runs before the script call, so the next time is already set even if the
				// script's OnInterval fails.
				if(ie.needsCall) {
					ie.didCall();
					enginecall("OnInterval", ie.name);
				}
				++i;
			}
			// A list purged empty ends the loop now, so an interval activated meanwhile starts a
			// new one instead of running beside this one.
			if(intervals.Count == 0)
				yield break;
			yield return new WaitForEndOfFrame();
		}
	}

	/// <summary>
	/// Exactly one loop keeps running: a new coroutine starts only when the list was empty, and
	/// otherwise the running loop picks up the added entry.
	/// </summary>
	public virtual void activateInterval(string intervalname, int everyXminutes) {
		bool emptybefore = intervals.Count == 0;
		// Minutes are converted to game time units. For example, everyXminutes = 15 gives an
		// interval of 15 * PRIVIVANTime.oneMinute. Adding the same name twice makes two independent
		// entries.
		intervals.Add(new IntervalEntry(intervalname, PRIVIVANTime.oneMinute * everyXminutes));
		if(emptybefore)
			StartCoroutine(IntervalsCaller());
	}

	/// <summary>
	/// Entries are only flagged, and IntervalsCaller removes them, so a script can call this from
	/// inside OnInterval without shifting the indexes the loop is walking. Every entry with the
	/// name is flagged.
	/// </summary>
	public virtual void deactivateInterval(string intervalname) {
		for(int i = 0; i < intervals.Count; i++) {
			IntervalEntry ie = intervals[i];
			if(ie.name == intervalname)
				ie.needremoval = true;
		}
	}

	public virtual double getTime()
	{
		return MCP.currentTime;
	}

	/// <summary>
	/// Random.Range with ints excludes the upper bound, so the +1 makes the script's range
	/// inclusive: rollRandom(1, 6) returns 1 to 6.
	/// </summary>
	public virtual int rollRandom(int lower, int upper) {
		return UnityEngine.Random.Range(lower, upper+1);
	}

	/// <summary>
	/// "all" changes every god; any other value must match a GodChoice name exactly, or Enum.Parse
	/// throws.
	/// </summary>
	public virtual void modifyGodGrace(string god, int delta) {
		if(god=="all")
			cp.modifyAllGodState(delta);
		else
			cp.modifyGodState((GodChoice)Enum.Parse(typeof(GodChoice), god), delta);
	}

	public virtual string getName(int i) {
		return cp.ap.character[i].shortname;
	}

	public virtual string getGender(int i) {
		return cp.ap.character[i].geschlecht == Gender.m ? "male" : "female";
	}

	/// <summary>
	/// Collects the properties named "0", "1", ... of param until the first missing one and formats
	/// the localized text with them; for example a text "{0} and {1}" with {0:"A", 1:"B"} gives "A
	/// and B".
	/// </summary>
	public virtual string getLangString(string which, ObjectInstance param) {
		string res = CraftyLocalization.instance.Get(which);
		List<object> args = new List<object>();
		int c = 0;
		while(param.HasProperty(c.ToString())) {
			args.Add(param[c++].ToString());
		}
		res = string.Format(res, args.ToArray());
		return res;
	}

	/// <summary>
	/// The reason is prefixed with the location's intname, so "found" at a location with intname X
	/// becomes "[X] found"; who uses the same codes as addEffect.
	/// </summary>
	public virtual void awardXP(string reason, int who, int amount) {
		reason = string.Format("[{0}] {1}", intname, reason);
		if(who==-1) {
			cp.ap.awardXP(reason,amount);
		} else if(who==-2) {
			cp.awardXP(reason,amount);
		} else if(who>=0) {
			who = who % cp.ap.character.Count;
			cp.ap.character[who].awardXP(reason,amount);
		}
	}

	/// <summary>
	/// Only amount is required. reason defaults to "Trap", type to physical, who to -1 (the active
	/// part) and mandatory to false, and a value that fails to convert keeps its default.
	/// </summary>
	public virtual void dealDamage(ObjectInstance param) {
		bool trueval = true; // for unboxing at comparison "true"
		Dice amount = new Dice(6,0,1);
		if(!param.HasProperty("amount")) {
			errorLog("dealDamage: Amount-code (amount) must be given");
			return;
		}
		amount.parse(param["amount"].ToString());
		string reason = "Trap";
		if(param.HasProperty("reason"))
			reason = param["reason"].ToString();
		Damagetype dmg = Damagetype.physical;
		if(param.HasProperty("type"))
			try {
				dmg = (Damagetype)Enum.Parse(typeof(Damagetype), param["type"].ToString());
			} catch (Exception) {
			}
		int who = -1;
		if(param.HasProperty("who"))
			try {
				who = Convert.ToInt32(param["who"]);
			} catch (Exception) {
			}
		bool mandatory = false;
		// Wrapped in try because mandatory may be absent or not convertible; either case leaves it
		// false.
		try {
			mandatory = Convert.ToBoolean(param["mandatory"]) == trueval;
		} catch (Exception) {
		}
		// The who codes match addEffect: -2 the whole party, -1 the active part, 0 or more a
		// character modulo the part size.
		if(who==-2) {
			cp.dealDamage(reason, amount, dmg, mandatory);
		} else if(who==-1) {
			cp.ap.dealDamage(reason, amount, dmg, mandatory);
		} else if(who>=0) {
			who = who % cp.ap.character.Count;
			cp.ap.character[who].dealDamage(reason, amount, dmg, mandatory);
		}
		DDCharacters.updateCharacterView();
	}

	/// <summary>
	/// A name without a dot reads this location's special state. "place.key" reads from the map
	/// when place is "map", otherwise from the dungeon or town state with that name, in that order;
	/// for example "map.door" reads key "door" of the map state. Names with more than one dot or
	/// unknown places or keys give an empty string.
	/// </summary>
	public string getGlobalSpecialState(string valname) {
		if(valname.Contains(".")==false) {
			return getSpecialState(valname);
		} else {
			var parts = valname.Split(new string[] { "." }, StringSplitOptions.None);
			if(parts.Length == 2) {
				SerializableStringDictionary<string> place = null;
				if(parts[0]=="map") {
					place = cp.mapstate.specialstate;
				} else if(cp.dungeonstate.ContainsKey(parts[0])) {
					place = cp.dungeonstate[parts[0]].specialstate;
				} else if(cp.townstate.ContainsKey(parts[0])) {
					place = cp.townstate[parts[0]].specialstate;
				}
				if(place!=null && place.ContainsKey(parts[1]))
					return place[parts[1]];
			}
		}
		return string.Empty;
	}

	public virtual void debugLog(string msg) {
		MCP.Log(msg);
	}
	public virtual void errorLog(string msg) {
		MCP.LogError(msg);
	}

	public virtual void showMessage(string message) {
		Messagebox.show(message, false);
	}

	/// <summary>
	/// args[0] is the fight id and an optional args[1] the arena, which otherwise comes from the
	/// fight definition. An unknown id throws instead of failing silently.
	/// </summary>
	public virtual void startBattle(params object[] args) {
		string id = args[0].ToString();
		string arena = string.Empty;
		if(args.Length>1)
			arena = args[1].ToString();
		// Outside debug mode a battle starts only when none is running; in debug mode it is never
		// started, only announced with its arena.
		if(_inbattle==false && MCP.isDebugMode==false) {
			if(GlobalFight.repo.ContainsKey(id)) {
				var fightdef = GlobalFight.repo[id];
				if(arena==string.Empty)
					arena = fightdef.getArena();
				MCP.startBattle(arena, fightdef);
				_inbattle = true;
			} else {
				throw new RPGException("Battle with id "+id+" not found in GlobalFight.repo");
			}
		} else if(MCP.isDebugMode) {
			if(GlobalFight.repo.ContainsKey(id))
				arena = GlobalFight.repo[id].getArena();
			Messagebox.show("Debug-Mode: NOT starting battle "+id+" in arena "+arena, false);
		}
	}

	//showDialogue(onDialogResult, { text: "bla", image: "oki", caption: "Title", btcap1: "Hey", btcap2: "Ho" });
	public virtual void showDialogue(string cbname, ObjectInstance settings) {
		// Missing text, image or caption become empty strings.
		string text = settings.HasProperty("text") ? settings["text"].ToString() : string.Empty;
		string image = settings.HasProperty("image") ? settings["image"].ToString() : string.Empty;
		string caption = settings.HasProperty("caption") ? settings["caption"].ToString() : string.Empty;
		List<string> buttons = new List<string>();
		// Button captions are read from btcap1 up to btcap6 and reading stops at the first gap, so
		// btcap1 and btcap3 without btcap2 give a single button.
		for(int i=1; i<=6; ++i) {
			string ks = "btcap"+i.ToString();
			if(settings.HasProperty(ks))
				buttons.Add(settings[ks].ToString());
			else
				break;
		}
		// Without captions the dialog is shown with its default buttons; either way the pressed
		// result goes to the script's OnDialogResult with cbname.
		if(buttons.Count == 0)
			Dialog.show(text, image, caption, (resid) => {
				enginecall("OnDialogResult", cbname, resid);
			});
		else
			Dialog.show(text, image, caption, buttons.ToArray(), (resid) => {
				enginecall("OnDialogResult", cbname, resid);
			});
	}

	/// <summary>
	/// The result object returned to scripts by rollCheck, with every field preset so a script can
	/// read all of them even on early returns.
	/// </summary>
	public class Dings : ObjectInstance {
		public Dings (ScriptEngine engine) : base(engine) {
			this["result"] = "success";
			this["ok"] = true;
			this["name"] = "xy";
			this["id"] = -3;
			this["resrem"] = 0;
		}
	}

	/// <summary>
	/// Scripts get null for missing or invalid parameters and a result with ok false and name
	/// "FAILED" for an unknown skill, spell or attribute. type selects skill (the default), spell,
	/// or any other value for an attribute check.
	/// </summary>
	public virtual Dings rollCheck(ObjectInstance param) {
		if(!param.HasProperty("which")) {
			errorLog("rollCheck: Missing Parameter which");
			return null;
		}
		string which = param["which"].ToString();
		string who = param.HasProperty("who") ? param["who"].ToString() : "0";
		string type = "skill";
		int mod = 0;
		if(param.HasProperty("type"))
			type = param["type"].ToString();
		if(param.HasProperty("mod"))
			mod = Convert.ToInt32(param["mod"]);

		//"result", "ok", "name", "id", "resrem"

		Dings d = new Dings(this.engine);
		Dice.RollResult rr;
		int chosenval, i;
		if(type=="skill") {
			if(SkillDefinition.skills.ContainsKey(which) == false) {
				debugLog("rollCheck failed, unknown skill "+which);
				d["name"] = "FAILED";
				d["ok"] = false;
				return d;
			}
			// best or worst starts from character 0 and keeps the highest or lowest value among
			// the others that can act; for example values 5, 8, 3 give index 1 for best and 2 for
			// worst. Any other who is parsed as an index, with 0 when that fails.
			if(who=="best" || who=="worst") {
				bool doworst = who=="worst";
				chosenval = cp.ap.character[0].skillval(which);
				i = 0;
				for(int c=1; c<cp.ap.character.Count; ++c) {
					if(cp.ap.character[c].canAct==false)
						continue;
					int otherval = cp.ap.character[c].skillval(which);
					if(((doworst==false) && chosenval<otherval) || (doworst && chosenval>otherval)) {
						chosenval = otherval;
						i = c;
					}
				}
			} else if(int.TryParse(who, out i)==false)
				i = 0;
			// resrem carries the remaining skill points from the roll, which only skill and spell
			// checks report.
			Dice.SkillRoll sr = cp.ap.character[i].checkSkill (which, mod);
			rr = sr.res;
			d["ok"] = sr.isSuccess;
			d["resrem"] = sr.restskill;
		} else if(type == "spell") {
			if(SkillDefinition.magicskills.ContainsKey(which) == false) {
				debugLog("rollCheck failed, unknown spell "+which);
				d["name"] = "FAILED";
				d["ok"] = false;
				return d;
			}
			if(who == "best" || who == "worst") {
				errorLog("rollCheck: type spell doesn't work with best or worst");
				return null;
			}
			// Spells need one named caster, so best, worst and unparseable who values are rejected
			// with null.
			if(int.TryParse(who, out i) == false) {
				errorLog("rollCheck: type spell needs a character, failed to parse '"+who+"'");
				return null;
			} else {
				// The caster index is taken modulo the part size.
				PlayerCharacter c = cp.ap.character[i % cp.ap.character.Count];
				if(c.canDoMagic==false) {
					errorLog("rollCheck: type spell needs character with magic, char '"+ c.shortname + "' can't");
					return null;
				} else if(c.magicskills.ContainsKey(which) == false) {
					errorLog("rollCheck: spell "+which+" not known (to caster?)");
					return null;
				}
				// A missing or unparseable cost returns null before any points are checked or
				// spent.
				int aecost = -1;
				if(!param.HasProperty("cost") || int.TryParse(param["cost"].ToString(), out aecost)==false) {
					if(param.HasProperty("cost"))
						errorLog("rollCheck: type spell needs parameter cost, failed to parse '"+ param["cost"].ToString() + "' can't");
					else errorLog("rollCheck: type spell needs parameter 'cost'");
					return null;
				}

				// The caster must hold at least the cost in cAE before the spell is rolled.
				if(c.attr("cAE") < aecost) {
					errorLog("rollCheck: type spell cost "+aecost.ToString()+" > cAE "+c.attr("cAE").ToString());
					if(aecost!=-1)
						Messagebox.showWarn(CraftyLocalization.Loca("text_notenoughae", c.shortname, c.attr("cAE"), aecost));
					return null;
				}

				if(c.spellval(which) < -5) {
					errorLog("rollCheck: caster cannot speak spell,");
					Messagebox.showWarn(CraftyLocalization.Loca("text_notenoughae", c.shortname, c.attr("cAE"), aecost));
					return null;
				}

				// After the roll the full cost is taken on success and half on failure, by integer
				// division, so a cost of 7 takes 7 or 3.
				Dice.SkillRoll sr = c.checkSpell(which, mod);
				rr = sr.res;
				d["ok"] = sr.isSuccess;
				d["resrem"] = sr.restskill;
				// spells cost ae, half if failed
				if(sr.isSuccess)
					c.attribs["cAE"].val -= aecost;
				else
					c.attribs["cAE"].val -= aecost / 2;
				DDCharacters.updateCharacterView();
			}
		} else {
			// The attribute name is checked only against character 0's attributes.
			if(cp.ap.character[0].attribs.ContainsKey(which) == false) {
				debugLog("rollCheck failed, unknown attribute "+which);
				d["name"] = "FAILED";
				d["ok"] = false;
				return d;
			}
			if(who=="best" || who=="worst") {
				bool doworst = who=="worst";
				chosenval = cp.ap.character[0].attr(which);
				i = 0;
				for(int c=1; c<cp.ap.character.Count; ++c) {
					if(cp.ap.character[c].canAct==false)
						continue;
					int otherval = cp.ap.character[c].attr(which);
					if(((doworst==false) && chosenval<otherval) || (doworst && chosenval>otherval)) {
						chosenval = otherval;
						i = c;
					}
				}
			} else if(int.TryParse(who, out i)==false)
				i = 0;
			Dice.SingleRoll sr = cp.ap.character[i].checkAttribute (which, mod);
			rr = sr.res;
			d["ok"] = sr.isSuccess;
		}

		// Fills in the rolled result and the name and index of the character used, overwriting the
		// preset defaults.
		d["result"] = rr.ToString();
		d["name"] = cp.ap.character[i].shortname;
		d["id"] = i;
		return d;
	}

	public virtual void reevaluateScript()
	{
		throw new System.NotImplementedException("reevaluateScript() Needs implementation");
	}

	/// <summary>
	/// Each character is changed by the difference between the target and its current hunger, so a
	/// target of 3 with a current 5 passes -2; setPartyThirst works the same way.
	/// </summary>
	public virtual void setPartyHunger(int val)
	{
		foreach (PlayerCharacter pc in cp.ap.character)
			pc.modifyHunger(val-pc.attribs["hunger"].val);
	}

	public virtual void setPartyThirst(int val)
	{
		foreach (PlayerCharacter pc in cp.ap.character)
			pc.modifyThirst(val-pc.attribs["thirst"].val);
	}

	/// <summary>
	/// val is divided by 24 before advancing, so 12 passes half of one time unit.
	/// </summary>
	public virtual void passTime(string passName, double val)
	{
		// On completion the script's OnTimePassed is called with passName, and only then is
		// TimeController.holdQueue cleared.
		TimeController.advanceTime((float)val/24, delegate(){
				enginecall("OnTimePassed", passName);
				TimeController.holdQueue = false;
		});
	}

	/// <summary>
	/// action and callback are required. The action caption is the first button, optional desc1 and
	/// desc2 follow, and needchar and showequipped are read as booleans.
	/// </summary>
	public virtual void chooseItemDlg(ObjectInstance param)
	{
		chosenItem = null;
		if(!param.HasProperty("action")) {
			errorLog("chooseItem: Missing Parameter action");
			return;
		}
		if(!param.HasProperty("callback")) {
			errorLog("chooseItem: Missing Parameter callback");
			return;
		}
		// Stored in a field so the selection callback can find it later.
		callbackname = param["callback"].ToString();
		List<string> buttons = new List<string>(3);
		bool needchar = false;
		bool showEquipped = false;
		buttons.Add(param["action"].ToString());
		if(param.HasProperty("desc1"))
			buttons.Add(param["desc1"].ToString());
		if(param.HasProperty("desc2"))
			buttons.Add(param["desc2"].ToString());
		if(param.HasProperty("needchar") && ((bool)param["needchar"]))
			needchar = true;
		if(param.HasProperty("showequipped") && ((bool)param["showequipped"]))
			showEquipped = true;
		// The third argument is the inverse of showEquipped. On confirm the choice is stored for
		// removeChosenItem and the script callback gets item id, item name and the chosen
		// character.
		ChooseItem.Show(buttons.ToArray(), (ok, which, who) => {
			if(ok) {
				chosenItem = which;
				enginecall(callbackname, which.item.itemid, which.item.name, who);
			}
		}, showEquipped==false, needchar);
	}

	/// <summary>
	/// Needs a previous chooseItem selection; the item's count is set to amount before removal from
	/// the character at originpc in MCP.cp.
	/// </summary>
	public virtual void removeChosenItem(int amount)
	{
		chosenItem.item.count = amount;
		MCP.cp.ap.character[chosenItem.originpc].removeItemFromInventory(chosenItem);
	}

	/// <summary>
	/// Runs a global script function and logs the call with its arguments. Script errors and
	/// InvalidOperationException are logged rather than rethrown, so a failing callback does not
	/// break the C# caller; other exceptions still propagate.
	/// </summary>
	public virtual void enginecall(string funcname, params object[] param)
	{
		string parstr = string.Empty;
		foreach (object p in param)
			parstr += ", "+p.ToString();
		// Substring(2) drops the leading ", " that the loop puts before the first argument; with
		// no arguments there is nothing to drop.
		if(param.Length>0)
			parstr = parstr.Substring(2);
		try {
			Debug.Log("Calling "+funcname+"( "+parstr+" )");
			engine.CallGlobalFunction(funcname, param);
		} catch (Jurassic.JavaScriptException ex) {
			errorLog("Call to "+funcname+"( "+parstr+" ) execution error: "+ex);
		} catch (System.InvalidOperationException ex) {
			errorLog("Call to "+funcname+"( "+parstr+" ) Invalid Operation: "+ex);
		}
	}


	/// <summary>
	/// Same call and logging as enginecall but returns the script's value, or default(T) when a
	/// caught error occurs.
	/// </summary>
	public virtual T enginereturn<T>(string funcname, params object[] param)
	{
		T result = default(T);
		string parstr = string.Empty;
		foreach (object p in param)
			parstr += ", "+p.ToString();
		if(param.Length>0)
			parstr = parstr.Substring(2);
		try {
			Debug.Log("Calling "+funcname+"( "+parstr+" )");
			result = engine.CallGlobalFunction<T>(funcname, param);
		} catch (Jurassic.JavaScriptException ex) {
			errorLog("Call to "+funcname+"( "+parstr+" ) execution error: "+ex);
		} catch (System.InvalidOperationException ex) {
			errorLog("Call to "+funcname+"( "+parstr+" ) Invalid Operation: "+ex);
		}
		return result;
	}

	public virtual void printSpecialStates()
	{
		errorLog("printSpecialStates: not Implemented");
	}

	/// <summary>
	/// Uses OnDialogResult as the script callback.
	/// </summary>
	public virtual void startDialogue(string name) {
		startDialogueCallback(name, "OnDialogResult");
	}

	/// <summary>
	/// Every dialog started here opens at entry "1". An empty cbname starts the dialog without
	/// reporting its result to the script.
	/// </summary>
	public virtual void startDialogueCallback(string name, string cbname)
	{
		// The callback gets the dialog name and the action the dialog reports.
		GeneralDialog newdlg = new GeneralDialog(name, MCP.cp.ap, (act) => {
			if(cbname!=string.Empty)
				this.enginecall(cbname, name, act);
		}, MCP.mInst.currentLocation);
		newdlg.start("1");
	}

	// dialog must come from startdlg before!
	public virtual void startDialogueAt(string name, string entry) {
		// Starts at the given entry with an empty callback, so results are not reported to the
		// script.
		GeneralDialog newdlg = new GeneralDialog(name, MCP.cp.ap, (act) => {
		}, MCP.mInst.currentLocation);
		newdlg.start(entry);
	}

	/// <summary>
	/// route is required and must exist in TravelRoute.repo. dir defaults to true, pos to the start
	/// of the travel direction, and pause to false; the journey starts from the town the direction
	/// begins at.
	/// </summary>
	public virtual void setJourneyState(ObjectInstance param) {
		chosenItem = null;
		if(!param.HasProperty("route")) {
			errorLog("setJourneyState: Missing Parameter route");
			return;
		}
		if(TravelRoute.repo.ContainsKey(param["route"].ToString())==false) {
			errorLog("setJourneyState: Unknown route "+param["route"].ToString());
			return;
		}
		var route = TravelRoute.repo[param["route"].ToString()];
		bool dir = true;
		if(param.HasProperty("dir"))
			dir = (bool)param["dir"];
		// float pos[0..1] (0=fromTown, 1=toTown), fromBeginning on reversed dir
		float pos = dir ? 0 : 1;
		// A valid pos replaces that default, so dir false with pos 0.3 starts at 0.3.
		float parsedpos;
		if(param.HasProperty("pos") && float.TryParse(param["pos"].ToString(), out parsedpos))
			pos = parsedpos;

		// bool pause, true means start paused
		bool pause = false;
		if(param.HasProperty("pause"))
			pause = (bool)param["pause"];

		// dir true starts from the route's fromTown, false from its toTown.
		var startTown = dir ? route.fromTown : route.toTown;

		Journey j = new Journey(dir, route, startTown, pos);
		// If a map view is already loaded the journey is forced there at once; otherwise the map
		// is loaded with the journey.
		if(MCP.mInst.currentLocation is MapView) {
			(this as MapView).mc.forceJourney(j, pause);
		} else {
			// load location to travel first
			MCP.mInst.LoadMapJourney(j, pause);
		}
	}

	public virtual void addMappiece(int i) {
		// 0 adds a random piece, 1 to 9 set hasMappart at i - 1 (3 sets index 2), 10 sets a false
		// piece, and higher values change nothing; the map display is shown in every case.
		if(i == 0)
			MCP.cp.schickmap.addRandomPiece();
		else if(i < 10)
			MCP.cp.schickmap.hasMappart[i - 1] = true;
		else if(i==10)
			MCP.cp.schickmap.setFalsePiece();
		MainquestMapDisplay.show();
	}

	/// <summary>
	/// Needs an open currentDlg; otherwise the scene name is only logged and dropped.
	/// </summary>
	public virtual void setInsideScene(string which) {
		if(currentDlg!=null)
			currentDlg.insideScene = which;
		else
			debugLog("No currentdlg defined!");
	}

	/// <summary>
	/// The base location has no NPCs and always answers 0.
	/// </summary>
	public virtual int hasNPC(string which) {
		return 0;
	}

	public virtual int getMappieceCount() {
		return MCP.cp.schickmap.gotPieces;
	}
	public virtual void updateQuality()
	{

	}
}
