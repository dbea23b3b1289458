/*
 * Holds one dialog partner read from XML, with fallback values for missing children, and an entry
 * table keyed by entry id that starts empty and is filled by GeneralDialog.load.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;

public class DialogPartner
{
	public Dictionary<string, DialogEntry> data;

	public DialogPartner(XmlNode e)
	{
		id = XmlTools.tryGetChild(e, "id", "-1");
		name = XmlTools.tryGetChild(e, "name", "-none-");
		oldimgid = XmlTools.tryGetChild(e, "bildid", "-none-");
		data = new Dictionary<string, DialogEntry>();
	}

	public string id { get; private set; }
	public string name { get; private set; }
	public string oldimgid { get; private set; }
}
