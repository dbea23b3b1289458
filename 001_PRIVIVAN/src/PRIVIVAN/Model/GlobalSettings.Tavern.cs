/*
 * Holds tavern tuning values read from child elements with inline defaults: a price class count,
 * three round fill amounts, base values and difficulty modifiers for dancing, cheating, music and
 * stealing, and the start and end of a random thought range.
 */
using UnityEngine;
using System.Xml;

namespace PRIVIVAN.Model
{
	public partial class GlobalSettings {
		public class TavernSettings {
			public int priceclasscount { get; private set; }
			public int roundfill1 { get; private set; }
			public int roundfill2 { get; private set; }
			public int roundfill3 { get; private set; }
			public int basedance { get; private set; }
			public int basecheat { get; private set; }
			public int basemusic { get; private set; }
			public int basesteal { get; private set; }
			public int dancediffmod { get; private set; }
			public int cheatdiffmod { get; private set; }
			public int musicdiffmod { get; private set; }
			public int stealdiffmod { get; private set; }
			/// <summary>
			/// With the defaults the bounds are 148 and 166. The constructor reads the end before
			/// the start, which has no effect because the two reads are independent.
			/// </summary>
			public int randomThoughtStart { get; private set; }
			public int randomThoughtEnd { get; private set; }

			public TavernSettings(XmlNode x) {
				priceclasscount = XmlTools.tryGetChildInt (x, "priceclasscount", 1);
				roundfill1 = XmlTools.tryGetChildInt (x, "roundfill1", 1);
				roundfill2 = XmlTools.tryGetChildInt (x, "roundfill2", 1);
				roundfill3 = XmlTools.tryGetChildInt (x, "roundfill3", 1);
				// Each activity has a base value here and a matching difficulty modifier below;
				// music's modifier defaults to 0, while the others default to 1 or 3.
				basedance = XmlTools.tryGetChildInt (x, "basedance", 2);
				basecheat = XmlTools.tryGetChildInt (x, "basecheat", 4);
				basemusic = XmlTools.tryGetChildInt (x, "basemusic", 2);
				basesteal = XmlTools.tryGetChildInt (x, "basesteal", 4);
				dancediffmod = XmlTools.tryGetChildInt (x, "dancediffmod", 1);
				cheatdiffmod = XmlTools.tryGetChildInt (x, "cheatdiffmod", 3);
				musicdiffmod = XmlTools.tryGetChildInt (x, "musicdiffmod", 0);
				stealdiffmod = XmlTools.tryGetChildInt (x, "stealdiffmod", 3);
				randomThoughtEnd = XmlTools.tryGetChildInt (x, "randomthoughtend", 166);
				randomThoughtStart = XmlTools.tryGetChildInt (x, "randomthoughtstart", 148);
			}

		}
	}
}
