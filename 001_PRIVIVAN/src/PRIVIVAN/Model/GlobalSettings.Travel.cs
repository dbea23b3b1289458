/*
 * Reads land travel settings: a table of speeds by quality for each route type, travel and night
 * hours, a break interval, speed modifiers, auusage values for day and night, and weather speed
 * multipliers. Hour values are stored as day fractions by dividing by 24, and XML speeds are
 * divided by 12, which turns per-12-hour distances into hourly ones. getLandSpeed looks up a speed
 * with fallbacks on both type and quality, and getWeatherSpeed returns 1 for any value without an
 * entry.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using UnityEngine;

namespace PRIVIVAN.Model
{
	public partial class GlobalSettings {
		public class TravelSettings {
			public class LandSpeed {
				public Dictionary<int,float> speed { get; private set; }
				public float factor { get; private set; }
				public string type { get; private set; }
				public LandSpeed(XmlNode x) {
					speed = new Dictionary<int, float>();
					// A null node leaves the speed table empty, factor at 0 and type null.
					if (x == null) {
						return; // group not found, defaults to empty
					}
					XmlNodeList xnl = x.SelectNodes ("qual");
					// A speed element without qual children gives one speed under quality 1, taken
					// from its own text; e.g. text 60 becomes 5 per hour.
					if (xnl.Count == 0) {
						speed.Add(1, (XmlTools.tryGetInnertextFloat (x, 5f) / 12f));
					} else {
						int key;
						foreach (XmlNode xn in xnl) {
							key = XmlTools.tryGetAttributeInt (xn.Attributes ["q"], 1);
							// A missing q attribute counts as quality 1, and a repeated quality
							// keeps its first value.
							if (! speed.ContainsKey (key)) {
								speed.Add(key, (XmlTools.tryGetInnertextFloat(xn, 5f) / 12f)); // km/h
							}
						}
					}
					factor = XmlTools.tryGetAttributeFloat (x.Attributes ["speedfactor"]);
					type = XmlTools.tryGetAttribute (x.Attributes ["type"], "");
				}
				public LandSpeed(string tp) {
					speed = new Dictionary<int, float>();
					type = tp;
					factor = 1f;
				}

				public override string ToString()
				{
					string outp = "LandSpeed(" + type + "):";
					foreach (int key in speed.Keys) {
						outp += string.Format (" {0}: {1}", key, speed [key]);
					}
					return outp;
				}
			}

			public Dictionary<string,LandSpeed> landspeed;
			public float travelFrom { get; private set; }
			public float travelTo { get; private set; }
			public float nightFrom { get; private set; }
			public float nightTo { get; private set; }
			public float breakInterval { get; private set; }
			public float nightSpeed { get; private set; }
			public int auday { get; private set; }
			public int aunight { get; private set; }
			public float forcedmarchmod { get; private set; }
			public float forcedSpeed { get; private set; }


			public TravelSettings(XmlNode x) {
				XmlNodeList xnl = x.SelectNodes ("landspeedper12hour/speed");
				landspeed = new Dictionary<string, LandSpeed> (xnl.Count);
				LandSpeed ls;
				foreach (XmlNode xn in xnl) {
					ls = new LandSpeed (xn);
					// Dictionary.Add throws on a type seen twice, so speed elements need distinct
					// type attributes.
					landspeed.Add (ls.type, ls);
				}
				if (landspeed.Count == 0) {// safety code
					LandSpeed nls = new LandSpeed ("road");
					// This value is stored as given, not divided by 12 as XML speeds are.
					nls.speed.Add (1, 5f);
					Debug.LogWarning ("Failed reeding landspeeds, added default");
					landspeed.Add(nls.type, nls);
				}
				string dbg = "";
				foreach (LandSpeed lsr in landspeed.Values) {
					dbg += lsr.ToString() + "\n";
				}
				Debug.Log ("Read Landspeeds: \n" + dbg);
				// Hours become day fractions: 21 gives 0.875, 5 gives about 0.208 and 4 gives
				// about 0.167.
				travelFrom = XmlTools.tryGetChildInt (x, "travelfrom") / 24f;
				travelTo = XmlTools.tryGetChildInt (x, "travelto") / 24f;
				nightFrom = XmlTools.tryGetChildInt (x, "nightfrom", 21) / 24f;
				nightTo = XmlTools.tryGetChildInt (x, "nightto", 5) / 24f;
				breakInterval = XmlTools.tryGetChildInt (x, "breakinterval", 4) / 24f;
				nightSpeed = XmlTools.tryGetChildFloat (x, "nightspeedmodifier", 0.5f);
				forcedSpeed = XmlTools.tryGetChildFloat (x, "forcedspeedmodifier", 2f);
				XmlNode auu = x.SelectSingleNode ("auusage");
				// Without an auusage element the night value is 2, while an auusage element that
				// lacks a night child gives 4.
				if (auu == null) {
					auday = 1;
					aunight = 2;
					forcedmarchmod = 3f;
				} else {
					auday = XmlTools.tryGetChildInt (auu, "day", 1);
					aunight = XmlTools.tryGetChildInt (auu, "night", 4);
					forcedmarchmod = XmlTools.tryGetChildFloat (auu, "forcedmarchmod", 3f);
				}
				weatherMult = new Dictionary<int, float> ();
				XmlNodeList xnlw = x.SelectNodes ("weathermult/uws");
				int uwsval;
				float speedval;
				foreach (XmlNode xn in xnlw) {
					uwsval = XmlTools.tryGetAttributeInt (xn.Attributes ["val"], 3);
					// Only values 1 to 13 are kept. A missing val counts as 3, and a repeated val
					// keeps its first multiplier.
					if (1 <= uwsval && uwsval <= 13) {
						speedval = XmlTools.tryGetInnertextFloat (xn, 0.9f, false);
						if (! weatherMult.ContainsKey (uwsval)) {
							weatherMult.Add (uwsval, speedval);
						}
					}
				}
			}

			private Dictionary<int,float> weatherMult;

			public float getWeatherSpeed(int uwsVal) {
				if (weatherMult.ContainsKey (uwsVal)) {
					return weatherMult [uwsVal];
				} else {
					return 1f; // notfound
				}
			}

			/// <summary>
			/// An unknown type falls back to road, then to the first key as enumerated; an unknown
			/// quality falls back to 1, then to the first quality. For example, a type with no
			/// entry and quality 3 missing from road returns road's quality-1 speed.
			/// </summary>
			internal float getLandSpeed (string speedtype, int quality)
			{
				if (!landspeed.ContainsKey (speedtype)) {
					speedtype = "road"; // default speed
					if (!landspeed.ContainsKey (speedtype)) {
						var keyl2 = new List<string> ();
						keyl2.AddRange (landspeed.Keys);
						speedtype = keyl2 [0]; // not found, failsafe first entry
					}
				}
				var lsetting = landspeed [speedtype];
				if (!lsetting.speed.ContainsKey (quality)) {
					quality = 1; // default speed
					if (!lsetting.speed.ContainsKey (quality)) {
						var keyl2 = new List<int> ();
						keyl2.AddRange (lsetting.speed.Keys);
						quality = keyl2 [0]; // not found, failsafe first entry
					}
				}
				return lsetting.speed [quality];
			}
		}


	}
}
