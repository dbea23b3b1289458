/*
 * Runs an in-game command console: a panel with an input field and a scrolling output label that
 * the ToggleConsole button shows or hides. Submitted text is split at its first space into a
 * command name and a parameter string. The name is looked up by reflection among this class's
 * public methods and invoked with the parameter. If that throws for any reason, the whole line
 * goes to the current location's Jurassic script engine instead. Up and Down arrows browse earlier
 * input, and logConsole appends output and sets needscroll, which LateUpdate counts down while
 * scrolling to the bottom.
 */
using System;
using System.Reflection;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using Jurassic;
using PRIVIVAN.Model;

public class CraftyConsole : MonoBehaviour {

	public GameObject igconsole;
	/// <summary>
	/// Number of LateUpdate frames that still call ScrollToBottom; opening the console or adding
	/// output sets it to 3.
	/// </summary>
	int needscroll;

	public UILabel consoleout;
	public CraftyScroll consolescroll;
	public UIInput consolein;
	public static CraftyConsole inst;

	private List<string> history;
	/// <summary>
	/// -1 means not browsing. Otherwise it is an index into history, or history.Count after Down
	/// was pressed past the newest entry.
	/// </summary>
	private int historypos;

	private void toggle() {
		NGUITools.SetActive(igconsole,!(igconsole.activeSelf));
		if (igconsole.activeSelf) {
			// Opening requests three frames of scrolling and focuses the input field; closing
			// drops focus.
			needscroll = 3;
			consolein.selected = true;
		} else {
			consolein.selected = false;
		}
	}

	public void Awake() {
		needscroll = 0;
		history = new List<string>();
		historypos=-1;
		inst=this;
		// If the scene starts with the panel active, it is toggled off here, so the console always
		// begins hidden.
		if (igconsole.activeSelf) {
			toggle();
		}
	}

	private void OnConsoleSubmit(string inputstr) {
		// Every submission is recorded, including ones that fail, and any history browsing
		// restarts.
		history.Add(inputstr);
		historypos = -1;

		string cmd;
		string par = string.Empty;
		// For example, "spawnItem 12" gives cmd "spawnItem" and par "12", while "reloadXML" alone
		// leaves par empty.
		if (inputstr.IndexOf(" ")!=-1) {
			cmd = inputstr.Substring(0,inputstr.IndexOf(" "));
			par = inputstr.Substring(cmd.Length+1);
		} else {
			cmd = inputstr;
		}

		// GetMethod matches the exact, case-sensitive public name and gives null for an unknown
		// one. Invoke on null throws, and so does a command that throws inside, so both fall to
		// the script engine below.
		MethodInfo command = this.GetType().GetMethod(cmd);
		try {
			command.Invoke(this, new object[]{par});
		} catch (Exception e) {
			try {
				ScriptEngine engine = MCP.mInst.currentLocation.engine;
				if (engine != null) {
					// Input without a semicolon is treated as an expression, so "1+2" runs as
					// "debugLog(1+2)".
					if (!inputstr.Contains(";")) {
						inputstr = "debugLog("+inputstr+")";
					}
					engine.Execute(inputstr);
				} else {
					MCP.LogError("Unknown Command *"+cmd+"*: " + e.Message);
				}
			} catch (Exception e2) {
				MCP.LogError("Unknown Command *"+cmd+"*: " + e.Message + " / " + e2.Message);
			}
		}

		consolein.text = string.Empty; // default.
		// Submitting loses focus, so the field is reselected two frames later by selectConsolein.
		StartCoroutine(selectConsolein());
	}

	private IEnumerator selectConsolein() {
		yield return 0; yield return 0;
		if (!consolein.selected) {
				consolein.selected=true;
		}
	}

	private void Update() {
		if (Input.GetButtonDown("ToggleConsole")) {
			toggle();
		}
		// From -1, Up jumps to the newest entry; after that it steps back and stops at index 0.
		// From history.Count it also returns to the newest entry.
		if (consolein.selected && history.Count>0 && Input.GetKeyDown(KeyCode.UpArrow)) {
			if (historypos==-1) { historypos=history.Count-1; } else
			if (historypos>0) { historypos--; }
			consolein.text = history[historypos];
		}
		if (consolein.selected && history.Count>0 && Input.GetKeyDown(KeyCode.DownArrow)) {
			bool pastNewest=false;
			// Down past the newest entry clears the input and sets historypos one past the last
			// index, so Up shows the newest entry again.
			if (historypos==-1) { historypos=history.Count-1; } else
			if (historypos<history.Count-1) { historypos++; } else
			{ pastNewest=true; historypos=history.Count; }
			if (pastNewest) {
				consolein.text = string.Empty;
			} else {
				consolein.text = history[historypos];
			}
		}
	}

	// only writes attribute if debug mode active!
	// saves savegame-affecting trafic.
	private void setAttrib(XmlDocument doc,XmlNode node,string name,string val) {
		// Creates the attribute when the node lacks it and overwrites it otherwise.
		if (!MCP.isDebugMode) { return; }
		if (node.Attributes[name]==null) {
			XmlAttribute at = doc.CreateAttribute(name);
			at.Value = val;
			node.Attributes.Append(at);
		} else {
			node.Attributes[name].Value = val;
		}
	}

	// GENERAL COMMANDS
	public void reloadXML(string inputdata) {
		// Errors are caught and logged here, so a failed reload never falls through to the script
		// engine.
		try {
		MCP.mInst.loadstuff();

		CraftyLocalization loca = CraftyLocalization.instance;
		loca.Load(loca.currentLanguage);
		} catch (Exception e) {
			MCP.LogError("Error in reloadXML: " + e.Message);
		}
	}

	public void spawnItem(string inputdata) {
		if (!MCP.isDebugMode) { return; }
		// A non-numeric parameter makes ToInt32 throw outside any try, so the line goes on to the
		// script engine.
		int itemid = System.Convert.ToInt32(inputdata);

		MCP.cp.active().character[0].addToInventory(new Item(itemid));
		if (CharacterScreen.mInst.visible) {
			CharacterScreen.mInst.syncInventory();
		}
	}

	public void skillCheck(string inputdata) {
		char[] delimiterChars = { ' ' };
		// Splitting on single spaces means "0 skill -2" gives player 0, skill "skill" and modifier
		// -2. Doubled spaces yield empty tokens that shift these positions.
		string[] s = inputdata.Split(delimiterChars);

		int mod=0;
		int pnum=0;
		string skill = string.Empty;

		if (s.Length<2) {
			MCP.LogError("skillCheck <playerid> <skillname> [<modifier>]"); return;
		}
		skill = s[1];
		// Parse errors here are not caught by the try below, so they reach the script fallback.
		pnum = System.Convert.ToInt32(s[0]);
		if (s.Length>2) {
			mod = System.Convert.ToInt32(s[2]);
		}

		try {
		MCP.cp.active().character[pnum].checkSkill(skill,mod);
		} catch (Exception e) {
			MCP.LogError("Error on skillCheck: " + e.Message);
		}
	}

	public void weaponCheck(string inputdata) {
		char[] delimiterChars = { ' ' };
		string[] s = inputdata.Split(delimiterChars);

		int mod=0;
		int pnum=0;
		string skill = string.Empty;

		if (s.Length<2) {
			MCP.LogError("weaponCheck <playerid> <AT/PA> [<modifier>]"); return;
		}
		skill = s[1];
		// Uses the same parsing as skillCheck: player index, then the name passed to checkWeapon,
		// then an optional modifier.
		pnum = System.Convert.ToInt32(s[0]);
		if (s.Length>2) {
			mod = System.Convert.ToInt32(s[2]);
		}

		try {
		MCP.cp.active().character[pnum].checkWeapon(skill,mod);
		} catch (Exception e) {
			MCP.LogError("Error on weaponCheck: " + e.Message);
		}
	}

	public void attribCheck(string inputdata) {
		char[] delimiterChars = { ' ' };
		string[] s = inputdata.Split(delimiterChars);

		int mod=0;
		int pnum=0;
		string skill = string.Empty;

		if (s.Length<2) {
			MCP.LogError("attribCheck <playerid> <attribute> [<modifier>]"); return;
		}
		skill = s[1];
		// Uses the same parsing as skillCheck, with the second token passed to checkAttribute.
		pnum = System.Convert.ToInt32(s[0]);
		if (s.Length>2) {
			mod = System.Convert.ToInt32(s[2]);
		}

		try {
		MCP.cp.active().character[pnum].checkAttribute(skill,mod);
		} catch (Exception e) {
			MCP.LogError("Error on attribCheck: " + e.Message);
		}
	}

	public void jump(string inputdata) {
		if (!MCP.isDebugMode) { return; }
		// Any running battle is closed, and the object tagged TownDungeon is destroyed, before the
		// named location loads.
		if (MCP.cp.bs!=null) {
			MCP.mInst.battle.debugCloseBattle();
		}
		GameObject spawned = GameObject.FindGameObjectWithTag("TownDungeon");
		DestroyImmediate(spawned);
		MCP.mInst.LoadLocation(inputdata);
	}

	public void translate(string inputdata) {
		MCP.Log(CraftyLocalization.Loca(inputdata));
	}

	public void advanceTime(string inputdata) {
		if (!MCP.isDebugMode) { return; }
		float amount = PRIVIVANTime.oneHour*4.0f;
		try {
		// The parameter is a count of hours, so "advanceTime 2" advances two hours. An empty or
		// non-numeric parameter makes ToInt32 throw, which keeps the default of four hours.
		amount = System.Convert.ToInt32(inputdata)*PRIVIVANTime.oneHour;
		} catch (Exception) {
		}
		TimeController.advanceTime(amount);
	}

	public void reloadJS(string inputdata) {
		MCP.mInst.currentLocation.reevaluateScript();
	}

	public void startdlg(string which) {
		if (!MCP.isDebugMode) { return; }
		GeneralDialog gd = new GeneralDialog(which,MCP.cp.ap,delegate(string act)
			{
				MCP.Log("Dialog Result: " + act);
				return;
			},MCP.mInst.currentLocation);
		// The dialog starts at node "1", and its result is only logged.
		gd.start("1");
	}

	public void playvo(string which) {
		if (!MCP.isDebugMode) { return; }
		VoiceoverSoundControl.i.HandleVoiceover(which,true);
	}

	public void specialStates(string inputdata) {
		if (!MCP.isDebugMode) { return; }
		MCP.mInst.currentLocation.printSpecialStates();
	}

	public void wmstack(string inputdata) {
		if (!MCP.isDebugMode) { return; }
		WindowManager.wm.dumpFocusStack();
	}

	public void routestate(string inputdata) {
		if (!MCP.isDebugMode) { return; }
		if (MCP.mInst.map.currentJourney!=null) {
			MCP.Log(MCP.mInst.map.currentJourney.ToString());
		}
	}

	public void revealMap(string inputdata) {
		if (!MCP.isDebugMode) { return; }
		try {
			MCP.mInst.mapsys.RevealFogOfWar();
		} catch (Exception e) {
			MCP.Log("Problem revealing map: " + e.ToString());
		}
	}

	// misuse
	public void logConsole(string txt) {
		string buf = consoleout.text;
		buf = buf + txt + "\n";
		// Keeps only the last 2000 characters: a 2050-character buffer drops its first 50, which
		// may cut a line in half.
		if (buf.Length>2000) {
			buf = buf.Substring(buf.Length-2000,2000);
		}
		consoleout.text = buf;
		needscroll = 3;
	}

	private void LateUpdate() {
		if (needscroll>0) {
			try {
				// Scroll errors are ignored, and the counter still drops by one each frame.
				consolescroll.ScrollToBottom();
			} catch (Exception) {
			}
		}
		if (needscroll>0) { needscroll--; }
	}

}
