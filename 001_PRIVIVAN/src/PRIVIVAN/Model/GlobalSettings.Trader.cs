/*
 * Holds the trader's bartering modifiers, retry limits and market price range, each read from a
 * lowercase child element with an inline default, e.g. maxbarterretry 3 and a market price range
 * of 0.75 to 3. The constructor assigns the values in a different order from their declarations,
 * but each value is read on its own.
 */
using UnityEngine;
using System.Xml;

namespace PRIVIVAN.Model
{
	public partial class GlobalSettings {
		public class TraderSettings {
			public int noBarterMin { get; private set; }
			public int noBarterMod { get; private set; }
			public int riseBarterMod { get; private set; }
			public int critfailBarterMod { get; private set; }
			public int maxBarterRetry { get; private set; }
			public int maxBarterRetryMod { get; private set; }
			public int maxBarterMod { get; private set; }
			public int succBarterMod { get; private set; }
			public int bonusBuyMod { get; private set; }
			public float marketPriceMin { get; private set; }
			public float marketPriceMax { get; private set; }

			public TraderSettings(XmlNode x) {
				noBarterMin = XmlTools.tryGetChildInt (x, "nobartermin", 500);
				noBarterMod = XmlTools.tryGetChildInt (x, "nobartermod", -1);
				riseBarterMod = XmlTools.tryGetChildInt (x, "risebartermod", 1);
				critfailBarterMod = XmlTools.tryGetChildInt (x, "critfailbartermod", 2);
				maxBarterMod = XmlTools.tryGetChildInt (x, "maxbartermod", 1);
				maxBarterRetry = XmlTools.tryGetChildInt (x, "maxbarterretry", 3);
				maxBarterRetryMod = XmlTools.tryGetChildInt (x, "maxbarterretrymod", 1);
				succBarterMod = XmlTools.tryGetChildInt (x, "succbartermod", 1);
				bonusBuyMod = XmlTools.tryGetChildInt (x, "bonusbuymod", -1);
				marketPriceMin = XmlTools.tryGetChildFloat (x, "marketpricemin", 0.75f);
				marketPriceMax = XmlTools.tryGetChildFloat (x, "marketpricemax", 3f);
			}
		}
	}
}
