/*
 * Reads inn settings from an XML node into meal costs per quality, room price multipliers per
 * quality and a list of room kinds in file order. roomChoices and roomCosts build arrays over the
 * same rooms list, so an index picked from one menu selects the same room in the other and in
 * getRoomCost. A room's price is its base price times the quality multiplier and an optional extra
 * factor, rounded to an int.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

namespace PRIVIVAN.Model
{
	public partial class GlobalSettings {
		/// <summary>
		/// Meal costs and room multipliers are keyed by quality; the lookups throw for a quality
		/// absent from the file.
		/// </summary>
		public class HostelSettings {
			public class Room {
				public string cap { get; private set; }
				public int price { get; private set; }
				public int regen { get; private set; }
				public int talent { get; private set; }
				public int magic { get; private set; }
				public string campscene { get; private set; }
				public Room(XmlNode x) {
					cap = XmlTools.tryGetChild (x, "cap", "room");
					price = XmlTools.tryGetChildInt (x, "pricepp", 3);
					regen = XmlTools.tryGetChildInt (x, "regenmod", 0);
					talent = XmlTools.tryGetChildInt (x, "talentmod", 0);
					magic = XmlTools.tryGetChildInt (x, "magicmod", 0);
					// Any scene outside 1..3 falls back to rest_room1.
					int camptier = XmlTools.tryGetChildInt (x, "scene", 1);
					if (camptier >= 1 && camptier <= 3) {
						// Example: scene 2 gives rest_room2.
						campscene = "rest_room" + camptier.ToString ();
					} else {
						campscene = "rest_room1";
					}
				}
			}

			public List<Room> rooms;
			public int qualityCount { get; private set; }
			public float moodmult { get; private set; }
			public Dictionary<int,int> mealCost { get; private set; }
			public Dictionary<int,float> roomQualityMult { get; private set; }

			public HostelSettings(XmlNode x) {
				qualityCount = XmlTools.tryGetChildInt (x, "qualitycount", 0);
				moodmult = XmlTools.tryGetChildFloat (x, "moodmult", 0f);

				// qualityCount only sets starting capacities; it does not limit how many qualities
				// or rooms are read.
				mealCost = new Dictionary<int, int> (qualityCount);
				roomQualityMult = new Dictionary<int, float> (qualityCount);
				rooms = new List<Room> (qualityCount);

				XmlNodeList xnl = x.SelectNodes ("mealcost/cost");
				int qual;
				int val;
				foreach (XmlNode xn in xnl) {
					qual = XmlTools.tryGetAttributeInt (xn.Attributes ["quality"], 0);
					val = XmlTools.tryGetInnertextInt (xn, 0);
					// Quality 0 marks a missing or invalid attribute and is skipped; on a
					// duplicate quality the first entry wins.
					if (qual != 0 && ! mealCost.ContainsKey (qual)) {
						mealCost.Add (qual, val);
					}
				}
				xnl = x.SelectNodes ("roomqualitymult/cost");
				float valf;
				foreach (XmlNode xn in xnl) {
					qual = XmlTools.tryGetAttributeInt (xn.Attributes ["quality"], 0);
					// A cost with no readable number gets multiplier 0, which makes every room
					// free at that quality.
					valf = XmlTools.tryGetInnertextFloat (xn, 0f);
					if (qual != 0 && ! roomQualityMult.ContainsKey (qual)) {
						roomQualityMult.Add (qual, valf);
					}
				}

				xnl = x.SelectNodes ("rooms/room");
				foreach (XmlNode xn in xnl) {
					rooms.Add (new Room (xn));
				}
			}

			public int getMealCost(int quality) {
				return mealCost [quality];
			}
			public string[] roomChoices() {
				List<string> choices = new List<string> (qualityCount);
				foreach (Room rm in rooms) {
					// Each caption, "room" by default, goes through CraftyLocalization.Loca before
					// display.
					choices.Add (CraftyLocalization.Loca(rm.cap));
				}
				return choices.ToArray ();
			}
			/// <summary>
			/// Example: price 3, quality multiplier 1.5, addmultiplier 2 gives RoundToInt(9) = 9.
			/// </summary>
			public string[] roomCosts(int quality, float addmultiplier = 1.0f) {
				float multip = roomQualityMult[quality] * addmultiplier;
				List<string> choices = new List<string> (qualityCount);
				var loc = CraftyLocalization.instance;
				foreach (Room rm in rooms) {
					// The rounded price goes through GetPrice and is passed as the argument of the
					// text_roomcost entry.
					choices.Add (loc.Get("text_roomcost", loc.GetPrice(Mathf.RoundToInt (rm.price * multip))));
				}
				return choices.ToArray ();
			}
			/// <summary>
			/// id indexes rooms in file order, the same order roomChoices lists them.
			/// </summary>
			public int getRoomCost (int id, int quality, float addmultiplier = 1.0f) {
				float multip = roomQualityMult [quality] * addmultiplier;
				// Mathf.RoundToInt rounds halves to the even integer, so price 3 with multiplier
				// 1.5 gives 4.5, which becomes 4; an id outside rooms throws.
				return Mathf.RoundToInt (rooms [id].price * multip);
			}
		}

	}
}
