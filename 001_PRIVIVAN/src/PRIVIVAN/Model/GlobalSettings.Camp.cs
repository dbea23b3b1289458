/*
 * Reads camp settings: a weighted list of findable herb item ids for each land route type, plus a
 * ration item id, a hunt modifier and an attack chance. CampSettings builds one HerbList per
 * herbsearch/find node and keys it by the list's type. getWeightedItemid then draws an item id
 * with probability proportional to each entry's weight. testrun samples that draw for one type and
 * logs the counts.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using UnityEngine;

namespace PRIVIVAN.Model
{
	public partial class GlobalSettings {
		public class CampSettings {
			public class HerbList {
				public class HerbEntry {
					public int weight { get; private set; }
					public int itemid { get; private set; }

					public HerbEntry(XmlNode x) {
						// A missing weight counts as 1 and a missing id as item 60, so even a bare
						// herb element adds a usable entry.
						weight = XmlTools.tryGetAttributeInt (x.Attributes ["weight"], 1);
						itemid = XmlTools.tryGetAttributeInt (x.Attributes ["id"], 60);
					}

					public HerbEntry(int w, int i){
						weight = w;
						itemid = i;
					}
				}

				public LandRouteType type { get; private set; }
				public List<HerbEntry> weightlist;
				public int weightsum { get; set; }

				public HerbList(XmlNode x) {
					weightlist = new List<HerbEntry> ();
					XmlNodeList xnl = x.SelectNodes ("herb");
					weightsum = 0;
					HerbEntry next;
					foreach (XmlNode xn in xnl) {
						next = new HerbEntry (xn);
						weightsum += next.weight;
						weightlist.Add (next);
					}
					// With no herb entries the sum stays 0, which would leave the draw range
					// empty; adding one entry for item 60 with weight 1 keeps getWeightedItemid
					// usable.
					if (weightsum == 0) { // failsafe
						HerbEntry next2 = new HerbEntry (1, 60);
						weightsum = 1;
						weightlist.Add (next2);
					}
					// The type attribute defaults to road and must name a LandRouteType member,
					// because Enum.Parse throws otherwise.
					type = (LandRouteType)Enum.Parse (typeof(LandRouteType), XmlTools.tryGetAttribute (x.Attributes ["type"], "road"));
				}

				public int getWeightedItemid() {
					// Integer Random.Range excludes its upper bound, so rollint lies in
					// 1..weightsum. The loop adds up weights until the running total reaches the
					// roll: with weights 3 and 1, rolls 1-3 return the first id and roll 4 returns
					// the second.
					int rollint = UnityEngine.Random.Range(0, weightsum) + 1;
					HerbEntry he = weightlist[0];
					int weight = he.weight;
					int index = 1;
					while (index < weightlist.Count && weight < rollint) {
						he = weightlist[index++];
						weight += he.weight;
					}
					return he.itemid;
				}
			}


			public Dictionary<LandRouteType,HerbList> findableHerbs;
			public int rationItemid { get; private set; }
			public int huntNorangedModifier { get; private set; }
			public int attackProb { get; private set; }

			public CampSettings(XmlNode x) {
				XmlNodeList xnl = x.SelectNodes ("herbsearch/find");
				findableHerbs = new Dictionary<LandRouteType, HerbList> (6);
				// SelectNodes returns an empty list rather than null; without entries the failsafe
				// list below is used.
				if (xnl.Count > 0) {
					HerbList hl;
					foreach (XmlNode xn in xnl) {
						hl = new HerbList (xn);
						if (! findableHerbs.ContainsKey (hl.type)) {
							findableHerbs.Add (hl.type, hl);
						} else {
							Debug.LogWarning ("CampSettings herbsearch/find: Duplicate find type " + hl.type + ", first takes precedence");
						}
					}
				} else {
					Debug.LogWarning ("CampSettings herbsearch/find: NO Entries found, camp FindHerbs won't work properly!");
					// Reads herb children and the type attribute straight from the camp node
					// itself, so unless those are present the list holds only item 60 under road.
					HerbList hlf = new HerbList (x); // failsafe
					findableHerbs.Add (hlf.type, hlf);
				}
				rationItemid = XmlTools.tryGetChildInt (x, "rationitemid", 45);
				huntNorangedModifier = XmlTools.tryGetChildInt (x, "huntnorangedmodifier", -4);
				attackProb = XmlTools.tryGetChildInt (x, "attackprob", 33);
			}
			/// <summary>
			/// Draws ten items from the list for lrt and logs how often each id came up; the
			/// dictionary indexer throws KeyNotFoundException if lrt has no list.
			/// </summary>
			public void testrun(LandRouteType lrt) {
				Dictionary<int,int> rr = new Dictionary<int, int>();
				HerbList hl = findableHerbs[lrt];
				int i;
				int hid;
				for (i = 0; i < 10; i++) {
					hid = hl.getWeightedItemid ();
					if (! rr.ContainsKey (hid)) {
						rr.Add (hid, 1);
					} else {
						rr[hid]++;
					}
		    	}
				string outp = "Stats: " + string.Format("{0} items, {1} weightsum", hl.weightlist.Count, hl.weightsum) + "\n";
				foreach (var pair in rr) {
					outp += string.Format ("{0}x {1}\n", pair.Value, pair.Key);
				}
				Debug.Log ("Result for " + lrt + ":\n" + outp);
			}

		}
	}
}
