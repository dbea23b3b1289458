 using System;
using System.Collections.Generic;
using UnityEngine;
using System.Xml;
using Jurassic;
using PRIVIVAN.Model;

/// <summary>
/// Randomized encounter dialog: entries per area with random texts and one random answer per
/// selector group.
/// </summary>
public class RandomDialog
{
	public static Dictionary<string ,Dictionary<string, RandomEntry>> data;

	public Dictionary<string, RandomEntry> dlg; // the partner related to this dialog
	public Party ap; // the active character, about whom the dialog is
	public RandomEntry current; // the start Dialog entry
	public RandomEntry.Response[] respset; // the picked random response
	public ResultCallback cb; // the callbacks target after the dialog has finished
	private TownView tv;
	private string dlgname;
	private string tipsprefix;
	private string currentid;
	private int mintid;
	private int maxtid;

	public RandomDialog(string area, Party cp, ResultCallback callback)
	{
		dlg = data[area];
		ap = cp;
		cb = callback;
	}

	private static string datafile = "{0}/Data/de_dlgrandom.xml";
	public static void load()
	{
		data = new Dictionary<string, Dictionary<string, RandomEntry>>();
		int requestCount = 0, responseCount = 0;
		List<XmlNode> waitingForRequest = new List<XmlNode>();

		try {
			XmlDocument xmlDoc = new XmlDocument(); // Create an XML document object
			xmlDoc.Load(string.Format(datafile, Application.dataPath));
			XmlNode doc = xmlDoc.DocumentElement;
			XmlNodeList textNodes = doc.SelectNodes("randomtext");

			// Handle the directly passable parts
			foreach(XmlNode el in textNodes)
			{
				string areaname = XmlTools.tryGetChild(el, "area", string.Empty);
				if(!data.ContainsKey(areaname)) data.Add(areaname, new Dictionary<string, RandomEntry>());
				Dictionary<string, RandomEntry> areaEntries = data[areaname];
				RandomEntry newEntry;
				//If the type is a "request"
				string id = XmlTools.tryGetChild(el, "id", string.Empty);
				string type = XmlTools.tryGetChild(el, "type", string.Empty);
				// Requests are stored at once; responses whose request appears later in the file
				// are queued and attached in a second pass.
				if(type == "request") { // new DB entry: create object
					// Therefore: Create an object of class RandomEntry, and add it to the dictionary of the proper area
					newEntry = new RandomEntry(el);
					// A duplicate request id within an area throws here and ends the whole load
					// through the outer catch.
					areaEntries.Add(newEntry.id, newEntry);
					requestCount++;
					continue;
				}
				// If the type is a "response"
				if(areaEntries.ContainsKey(id)) { // update DB entry: find object and add RandomReaction
					// Therefore: Get the RandomEntry object for the specified ID and add the response data
					areaEntries[id].addResponse(el);
					responseCount++;
					continue;
				} else { // Error since the ID has not been defined
					// Therefore: Queue it for later parsing
					waitingForRequest.Add(el);
				}
			}

			// Handle the queued parts
			foreach(XmlNode el in waitingForRequest) {
				// Get every area associated with a list of related requests
				string areaname = XmlTools.tryGetChild(el, "area", string.Empty);
				if(!data.ContainsKey(areaname)) {
					// If there are no valid areas, abort this entry
					Debug.LogWarning(string.Format("RandomDialog: Orphan Response Entry for area \"{0}\", skipping: {1}", areaname, el.OuterXml));
					continue;
				}
				Dictionary<string, RandomEntry> areaEntries = data[areaname];
				// Then get the id of the request (in most cases this is something like "01", "13", etc.) to finally access the object for that request
				// Last but not least, add the response data to the object
				string id = XmlTools.tryGetChild(el, "id", string.Empty);
				if(areaEntries.ContainsKey(id)) {
					// If the id was valid, add the response
					areaEntries[id].addResponse(el);
					responseCount++;
				} else {
					// Else, it's an error: No such ID has ever been parsed, so abort with an error
					Debug.LogWarning(string.Format("RandomDialog: Request id \"{0}\" not defined, skipping entry: {1}", id, el.OuterXml));
				}
			}

		}		catch(Exception ex) {
			Debug.LogError("Failed reading " + datafile + ": " + ex.ToString());
		}
		Debug.Log(string.Format("Read {0} random requests and {1} random responses", requestCount, responseCount));
	}

	public void start(string dname, string tipsarea = "")
	{
		current = dlg["1"]; // 1st entry is always standard
		currentid = "1";
		dlgname = dname;
		tipsprefix = tipsarea;
		execute();
	}

	public void start(string dname, TownView clocation)
	{
		current = dlg["1"]; // 1st entry is always standard
		currentid = "1";
		dlgname = dname;
		tipsprefix = "town";
		tv = clocation;
		execute();
	}

	public void execute()
	{
		string text = current.randomtext();
		respset = current.randomResponses();
		string[] bt = current.makeButtons(respset);
		// Only a "bonusbuy" entry gets a yellow tip in its {0} placeholder, from the town or the
		// given tips area.
		if(current.selector == "bonusbuy") { // random reaction!
			string tip = string.Empty;
			if(tipsprefix == "town") {
				tip = "[FFFF00]" + tv.getTownTip() + "[-]";
			} else if(tipsprefix != string.Empty) {
				tip = "[FFFF00]" + ap.getGeneralTip(tipsprefix) + "[-]";
			}
			text = string.Format(text, tip);
		}

		// The voiceover key combines dialog name, entry id and index of the chosen text variant.
		MCP.HandleVoiceover(string.Format("{0}_{1}_{2}",dlgname,currentid,current.randomtextid), false);
		Dialog.show(text, string.Empty, dlgname,
			bt,
			new Dialog.dlgResult(dlgResponse));
	}

	protected virtual void dlgResponse(int which)
	{
		VoiceoverSoundControl.Stop();
		string re = string.Empty;
		if(respset.Length > 0) {
			re = respset[which].reaction; // user selected R
		} else {
			// Without answers the entry's selector names the next entry or the result.
			re = current.selector; // static following
		}
		// A reaction that is no entry id in this area ends the dialog and goes to the callback.
		if(dlg.ContainsKey(re)) {
			current = dlg[re]; // load next talking
			currentid = re;
			execute();
		} else cb(re);
	}

	public delegate void ResultCallback(string act);

	public class RandomEntry
	{
		public Dictionary<int, List<Response>> response;
		public List<string> text;
		public int randomtextid;

		public RandomEntry(XmlNode e)
		{
			id = XmlTools.tryGetChild(e, "id", string.Empty);
			area = XmlTools.tryGetChild(e, "area", string.Empty);
			string type = XmlTools.tryGetChild(e, "type", string.Empty);
			if(type != "request") throw new FormatException(string.Format("RandomEntry: type of Randomentry should be \"request\", but is \"{0}\"", type));
			selector = XmlTools.tryGetChild(e, "selector", string.Empty);
			text = new List<string>();
			response = new Dictionary<int, List<Response>>();

			// process text variations
			int texts = 1;
			while(true) {
				string newtext = XmlTools.tryGetChild(e, "text" + texts, string.Empty);
				if(newtext == string.Empty) break;
				text.Add(newtext);
				texts++;
			}
		}

		public string id { get; private set; }
		public string area { get; private set; }
		public string selector { get; private set; }
		public string partner { get; private set; }

		public void addResponse(XmlNode e)
		{
			string type = XmlTools.tryGetChild(e, "type", string.Empty);
			if(type != "response") throw new FormatException(string.Format("RandomEntry: type of Randomentry should be \"response\", but is \"{0}\" in: {1}", type, e.OuterXml));
			string id = XmlTools.tryGetChild(e, "id", string.Empty);
			// The first id in the message is the node's, the second this entry's.
			if(id != this.id) throw new FormatException(string.Format("RandomEntry: id should be \"{0}\", but is \"{1}\" in: {2}", id, this.id, e.OuterXml));
			// Responses are grouped by selector number; each group later yields one random button.
			int selectorid = XmlTools.tryGetChildInt(e, "selector", 0);
			if(!response.ContainsKey(selectorid)) response.Add(selectorid, new List<Response>());
			int texts = 1;
			while(true) {
				string newtext = XmlTools.tryGetChild(e, "text" + texts, string.Empty);
				if(newtext == string.Empty) break;
				string newgoto = XmlTools.tryGetChild(e, "goto" + texts, string.Empty);
				response[selectorid].Add(new Response(newtext, newgoto));
				texts++;
			}
		}

		public struct Response
		{
			public Response(string t, string g)
			{
				text = t;
				reaction = g;
			}

			public string text { get; private set; }
			public string reaction { get; private set; }
		}

		public string randomtext()
		{
			// An entry without texts makes this indexing throw.
			randomtextid = UnityEngine.Random.Range(0,text.Count);
			return text[randomtextid];
		}

		public Response[] randomResponses()
		{
			List<Response> result = new List<Response>();
			// Groups are taken from 1 until the first missing number; group 0, the default for a
			// missing selector, is never used.
			for(int i = 1; response.ContainsKey(i); i++) {
				result.Add(response[i][UnityEngine.Random.Range(0, response[i].Count)]);
			}
			return result.ToArray();
		}

		public string[] makeButtons(Response[] list)
		{
			// Starts at 1 so no answers give one continue button; any empty caption also collapses
			// all buttons to one continue button.
			int conts = 1;
			string[] result = null;
			if(list.Length > 0) {
				result = new string[list.Length];
				conts = 0;
				for(int i = 0; i < list.Length; i++) {
					result[i] = list[i].text;
					if(result[i] == string.Empty) conts++;
				}
			}
			if(conts >= 1) return new string[]{CraftyLocalization.Loca("text_continue")};
			return result;
		}
	}
}
