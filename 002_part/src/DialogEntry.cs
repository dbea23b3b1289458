/*
 * Builds one dialog node from an XML element: its id, owning partner, request text, script source
 * and the numbered response children, each with a goto target. The script text is checked once for
 * four named functions, and the resulting flags tell GeneralDialog whether to run the script and
 * which hooks to call. The three caption builders turn the responses into localized button labels,
 * substituting a count or a string into each.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Xml;
using PRIVIVAN.Model;

public class DialogEntry
{
	// multiple R I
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

	public List<Response> response;

	public DialogEntry(XmlNode e)
	{
		id = XmlTools.tryGetChild(e, "id", string.Empty);
		action = XmlTools.tryGetChild(e, "adddata", string.Empty);
		isEmpty = XmlTools.tryGetChild(e, "empty", "false") == "true";
		partner = XmlTools.tryGetChild(e, "partner", "general");
		text = XmlTools.tryGetChild(e, "request", string.Empty);
		response = new List<Response>();
		int responsenum = 1;
		XmlNode responsenode = null;
		// Reads response1, response2 and so on, stopping at the first missing number, so with
		// response1 and response3 only response1 is kept.
		do {
			responsenode = e.SelectSingleNode("response" + responsenum);
			if(responsenode != null) response.Add (new Response(responsenode.InnerText, XmlTools.tryGetAttribute(responsenode.Attributes["goto"])));
			responsenum++;
		} while(responsenode != null);
		// special actions
		if(action.Length > 3) {
			// Reached only for action texts longer than three characters; shorter ones, such as
			// the random-pick code "255", leave every flag false.
			hasbefore = action.Contains("function before");
			hasafter = action.Contains("function after");
			hasresponse = action.Contains("function hasresponse");
			hasprocess = action.Contains("function processtext");
		} else {
			hasbefore = hasafter = hasresponse = hasprocess = false;
		}
	}

	public bool isEmpty { get; private set; }
	public string id { get; private set; }
	public string text { get; private set; }
	public string action { get; private set; }
	public string partner { get; private set; }
	public bool hasbefore { get; private set; }
	public bool hasafter { get; private set; }
	public bool hasresponse { get; private set; }
	public bool hasprocess { get; private set; }

	public string[] getBtCap(PartyPart p)
	{
		string[] result = new string[response.Count];
		int conts = 0;
		for(int i = 0; i < response.Count; i++) {
			result[i] = CraftyLocalization.Loca(response[i].text);
			// {0} in a caption becomes the number of characters in p, so with three characters
			// "Take all {0}" reads "Take all 3".
			result[i] = string.Format(result[i], p.character.Count);
			if(result[i] == string.Empty) {
				result[i] = CraftyLocalization.Loca("text_continue");
				conts++;
			}
		}
		// Two or more blank captions collapse the whole set into one continue button, while a
		// single blank keeps every button and labels that one continue.
		if(conts > 1) return new string[]{CraftyLocalization.Loca("text_continue")};
		return result;
	}

	public string[] getBtCap(string repwith)
	{
		string[] result = new string[response.Count];
		int conts = 0;
		for(int i = 0; i < response.Count; i++) {
			result[i] = CraftyLocalization.Loca(response[i].text);
			result[i] = string.Format(result[i], repwith);
			if(result[i] == string.Empty) {
				result[i] = CraftyLocalization.Loca("text_continue");
				conts++;
			}
		}
		if(conts > 1) return new string[]{CraftyLocalization.Loca("text_continue")};
		return result;
	}

	/// <summary>
	/// The captions of the answers that the script's hasresponse lets through.
	/// </summary>
	public string[] getBtCap(PartyPart p, LocationView lv)
	{
		List<string> result = new List<string>();
		int conts = 0;
		for(int i = 0; i < response.Count; i++) {
			// Answers the script rejects are left out, so button positions no longer match
			// response indices; GeneralDialog.dlgResponse maps them back.
			if(!hasresponse || lv.enginereturn<bool>("hasresponse", i+1)) {
				string text = string.Format(CraftyLocalization.Loca(response[i].text), p.character.Count);
				if(hasprocess) text = lv.enginereturn<string>("processtext", i+1, text);
				if(text == string.Empty) {
					text = CraftyLocalization.Loca("text_continue");
					conts++;
				}
				result.Add(text);
			}
		}
		// A lone continue button is also returned when every answer is filtered out, so the dialog
		// always offers one button.
		if(conts > 1 || result.Count == 0) return new string[]{CraftyLocalization.Loca("text_continue")};
		return result.ToArray();
	}
}
