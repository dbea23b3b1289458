using System.Collections.Generic;
using System.Xml;

namespace PRIVIVAN.Model {
	/// <summary>
	/// Something that can happen on a route: a place to find herbs (herb), to hunt (hunt) or to
	/// rest (rest), a hostel (hostel, script holds the hostel's key) or a scripted event (event,
	/// script is JavaScript). Placed events sit at posperc (0..1) of their route; random ones
	/// (route "random") may happen anywhere.
	/// </summary>
	public class RouteEvent {
		public int id;
		public string type;
		public string rName;
		public string route;
		public float posperc;
		public string hint;
		public string script;
		public string forcecampfight;
		public Dictionary<string, int> modifiers;

		/// <summary>
		/// An event made up on the spot (e.g. a random camp place), not bound to a route.
		/// </summary>
		public RouteEvent(string name) {
			id = -1;
			type = "";
			rName = name;
			route = "random";
			posperc = 0f;
			hint = "";
			script = "";
			forcecampfight = "";
			modifiers = new Dictionary<string, int>();
		}

		/// <summary>
		/// event or random elements: @id, @type, @name, @pos (percent of the route), @hint (a tip
		/// code area_n), @forcecampfight (a global fight), script child, mod children (@key, int text).
		/// </summary>
		public RouteEvent(XmlNode x, string routename) : this(XmlTools.tryGetAttribute(x.Attributes["name"], "")) {
			id = XmlTools.tryGetAttributeInt(x.Attributes["id"], 0);
			type = XmlTools.tryGetAttribute(x.Attributes["type"], "event");
			route = routename;
			posperc = XmlTools.tryGetAttributeFloat(x.Attributes["pos"], 0f) / 100f;
			hint = XmlTools.tryGetAttribute(x.Attributes["hint"], "");
			forcecampfight = XmlTools.tryGetAttribute(x.Attributes["forcecampfight"], "");
			script = XmlTools.tryGetChild(x, "script", "");
			foreach (XmlNode m in x.SelectNodes("mod")) {
				addMod(XmlTools.tryGetAttribute(m.Attributes["key"], ""), XmlTools.tryGetInnertextInt(m, 0));
			}
		}

		/// <summary>
		/// Adds to the modifier (rest, hunt, water or herb) of this place.
		/// </summary>
		public void addMod(string key, int val) {
			if (modifiers.ContainsKey(key))
				modifiers[key] += val;
			else
				modifiers.Add(key, val);
		}
	}
}
