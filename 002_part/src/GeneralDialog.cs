 /*
  * Runs a scripted conversation with one partner after a static load has read the partners and
  * then their entries. An instance starts at an entry, and execute walks through random-pick and
  * script-only entries until one shows text or the dialog ends. The player's button comes back
  * through dlgResponse, which maps it to a response, runs the after hook and moves on. doReaction
  * alone decides the next entry or the end, can switch partner, and reports the end through the
  * result callback.
  */
 using System;
using System.Collections.Generic;
using UnityEngine;
using System.Xml;
using Jurassic;
using PRIVIVAN.Model;

public class GeneralDialog
{
	public static Dictionary<string, DialogPartner> partners;

	//instance
	public DialogPartner dlg; // the partner related to this dialog
	public PartyPart ap; // the active character, about whom the dialog is
	public DialogEntry current; // the start Dialog entry
	public string currentid;
	public ResultCallback cb; // the callbacks target after the dialog has finished
	private LocationView location;
	/// <summary>
	/// Counts execute calls since start or since the last shown entry; with maxexec 20, calls at
	/// counts 0 to 20 run and the next one is refused.
	/// </summary>
	private int executionloop;
	private int maxexec = 20;
	/// <summary>
	/// Script text put in front of the next executed action and cleared after a successful run;
	/// callback uses it to hand over success and val.
	/// </summary>
	private string preaction = string.Empty;
	protected string loadedINS = string.Empty;

	public GeneralDialog(string partner, PartyPart activeParty, ResultCallback callback, LocationView loc)
	{
		if(partners.ContainsKey(partner)) {
			dlg = partners[partner];
			ap = activeParty;
			cb = callback;
			location = loc;
			preaction = string.Empty;
		}

	}
	private static string partnerfile = "{0}/Data/de_dlgpartner.xml";
	private static string datafile = "{0}/Data/de_dlgtext.xml";
	public static void load()
	{
		partners = new Dictionary<string, DialogPartner>();
		XmlDocument xmlDoc = new XmlDocument(); // Create an XML document object

		// Partners are read before texts because each text is attached to an already known
		// partner; a repeated partner id makes Add throw and stops the load.
		xmlDoc.Load(string.Format(partnerfile, Application.dataPath));
		XmlNode doc = xmlDoc.DocumentElement;
		XmlNodeList partnerNodes = doc.SelectNodes("partner");
		foreach(XmlNode el in partnerNodes) {
			DialogPartner newEntry = new DialogPartner(el);
			partners.Add(newEntry.id, newEntry);
		}

		xmlDoc.Load(string.Format(datafile, Application.dataPath));
		doc = xmlDoc.DocumentElement;
		XmlNodeList textNodes = doc.SelectNodes("text");
		int textCount = 0;
		foreach(XmlNode el in textNodes) {
			DialogEntry newEntry = new DialogEntry(el);
			if(partners.ContainsKey(newEntry.partner)) {
				if(!partners[newEntry.partner].data.ContainsKey(newEntry.id)) {
					partners[newEntry.partner].data.Add(newEntry.id, newEntry);
					textCount++;
				} else MCP.LogError("Error loading " + newEntry.partner + ":" + newEntry.id + ", duplicate ID: " + el.OuterXml);
			} else MCP.LogError("Error assigning " + newEntry.partner + ", it is unknown: " + el.OuterXml);
		}
		Debug.Log("Read " + partnerNodes.Count + " Dialog Partners and " + textCount + " Dialog Texts");
	}

	public static bool hasPartner(string p)
	{
		return partners.ContainsKey(p);
	}

	public static string getName(string p)
	{
		if(hasPartner(p)) return partners[p].name; else return "?";
	}

	public string insideScene {
		set { loadInsideScene(value); }
	}

	protected virtual void loadInsideScene(string name)
	{
		// loadedINS is set only when a scene control exists after activation, and closeDialog
		// leaves the scene only in that case.
		MCP.ActivateInsideSceneNoco(name, null, delegate() {
			if(MCP.mInst.currentControl!=null) {
				Debug.Log("Successfully set inside scene " + name);
				loadedINS = name;
			} else {
				Debug.LogWarning("Failed loading Inside Scene "+name+" from dialog "+dlg.id);
				loadedINS = string.Empty;
			}
		});
	}

	public virtual void start(string entry = "1")
	{
		current = dlg.data[entry]; // 1st entry is always standard
		currentid = entry;
		location.currentDlg = this;
		executionloop = 0;
		execute();
	}

	public virtual void callback(string func, string cb, params object[] p)
	{
		if(func == "getNumberDlg") {
			current = dlg.data[cb];
			currentid = cb;
			// p[0] is lowercased so a boolean True becomes the script literal true; with p =
			// {true, 5} the prefix reads "var success = true; var val = 5;".
			preaction = "var success = " + p[0].ToString().ToLower() + "; var val = " + p[1].ToString() + ";" + current.action;
			execute();
		}
	}

	public virtual void execute()
	{
		if(executionloop > maxexec) {
			MCP.LogError("Maximum execution Depth of " + maxexec + " reached, cancelling");
			return;
		}
		executionloop++;

		// Random-pick and script-only entries move current on and loop again; only a shown entry
		// breaks, and an ended dialog returns.
		while(true) {

			// special action: random reaction
			Debug.Log("Executing " + dlg.name + " [" + currentid + "]");
			if(current.action == "255") { // random reaction!
				// Range excludes its upper bound, so pick runs from 0 to Count - 1 and the entry
				// needs at least one response.
				int pick = UnityEngine.Random.Range(0, current.response.Count);
				string re = current.response[pick].reaction;
				if(doReaction(re) ) {
					// dialog done!
					closeDialog();
					return;
				}
			}

			else if(current.isEmpty) { // pure action dialog, just execute the action and go to reaction
				try {
					// The script of a script-only entry must define forward, whose returned id
					// names the next entry.
					location.engine.Execute(preaction + current.action);
				}
				catch(JavaScriptException jse) {
					MCP.LogError("Failed executing javascript (" + jse.Message + "):\n"+ preaction + current.action + " of "+ dlg.name + " [" + currentid +"]");
					closeDialog();
					cb("ERR: JSemptycompile");
					break;
				}
				if(doReaction(location.enginereturn<string>("forward").ToString())) {
					// dialog done!
					closeDialog();
					return;
				}
				preaction = string.Empty;
			}

			else { // normal Dialog with optional actions
				// compile all the javascript "callback" actions
				if(current.hasbefore || current.hasafter || current.hasresponse || current.hasprocess) {
					// Runs only when the action defines at least one of the four functions, so
					// their definitions exist before before, processtext or hasresponse is called.
					try {
						location.engine.Execute(preaction + current.action);
					}
					catch(JavaScriptException jse) {
						MCP.LogError("Failed executing javascript (" + jse.Message + "):\n"+ preaction + current.action + " of "+ dlg.name + " [" + currentid +"]");
						closeDialog();
						cb("ERR: JScompile");
						break;
					}
					preaction = string.Empty; // after execution of preaction, clear it
					if(current.hasbefore)
						location.enginecall("before");
				}

				executionloop = 0; // no loop yet!
				string text = CraftyLocalization.Loca(current.text);
				if(text==current.text) // the text is a key!
					MCP.HandleVoiceover(dlg.id+"_"+currentid, true);
				if(current.hasprocess) text = location.enginereturn<string>("processtext", 0, text);
				if(current.action == "hint" && location is TownView) text = addTip(text, location as TownView);
				executionloop = 0; // cancel the no loop

				Dialog.show(text, string.Empty, dlg.name,
							current.getBtCap(ap, location),
							new Dialog.dlgResult(dlgResponse));
				break;
			}
		}

	}

	protected virtual void closeDialog()
	{
		if(loadedINS != string.Empty) {
			MCP.mInst.currentControl.LeaveNow();
			loadedINS = string.Empty;
		}
	}

	protected virtual string addTip(string text, TownView tv)
	{
		return string.Format(text, tv.getTownTip());
	}

	protected virtual bool doReaction(string reaction)
	{
		VoiceoverSoundControl.Stop();
		bool abort = false;
		// These reactions and any lh_ prefix end the dialog and are handed to cb as its result.
		if(reaction == "buy" || reaction == "leave" || reaction == "255" || reaction == "stopjourney" || reaction.StartsWith("lh_")) abort = true;

		// switch dialog if ':'
		if(reaction.Contains(":")) {
			// A reaction like partner:entry switches partner and then looks up the entry there;
			// with a:b:c only a and b are used.
			string[] rs = reaction.Split(new string[]{":"}, StringSplitOptions.None);
			if(!partners.ContainsKey(rs[0])) {
				MCP.LogError("Trying to switch to Dialogpartner " + rs[0] + ", but it is unknown");
				abort = true;
			} else {
				dlg = partners[rs[0]];
				reaction = rs[1];
			}
		}

		// An id unknown to the current partner also ends the dialog, handing that id to cb after
		// logging it.
		if(!abort && (!dlg.data.ContainsKey(reaction))) { // if not finish and not internal switch go on
			MCP.LogError("unknown reaction " + reaction +" for partner "+ dlg.name);
			abort = true;
		}
		if(abort) {
			cb(reaction); // cancel because  this Character doesn't want to talk
		} else {
			current = dlg.data[reaction]; // load next talking
			currentid = reaction;
		}

		return abort;
	}

	/// <summary>
	/// Maps a button index back to a response index, skipping responses that hasresponse rejects:
	/// if response 2 is hidden, button 1 gives which 1, i = 1 is rejected so which becomes 2, and
	/// the third response is chosen; after gets this zero-based index.
	/// </summary>
	protected virtual void dlgResponse(int which)
	{
		// the buttons are the answers that hasresponse lets through
		for(int i = 0; current.hasresponse && i <= which && i < current.response.Count; i++)
			if(!location.enginereturn<bool>("hasresponse", i+1)) which++;
		// if entry had a after callback, do it
		if(current.hasafter)
			location.enginecall("after", which);

		// get according response
		if(current.response.Count > which) {
			DialogEntry.Response chosen = current.response[which]; // user selected R
			// A response with blank text stands for a random pick among all responses of the
			// entry, itself included.
			if(chosen.text == string.Empty) { // random reaction!
				int pick = UnityEngine.Random.Range(0, current.response.Count);
				chosen = current.response[pick];
			}
			// next Dialog or close dlg?
			if(!doReaction(chosen.reaction)) execute(); else closeDialog();
		} else {
			// Reached, for example, when an entry without responses showed its lone continue
			// button: which 0 against a count of 0.
			closeDialog(); // cancel because something went wrong!
			cb("ERR: count " + current.response.Count + " < which " + which);
		}
	}

	public delegate void ResultCallback(string act);
}
