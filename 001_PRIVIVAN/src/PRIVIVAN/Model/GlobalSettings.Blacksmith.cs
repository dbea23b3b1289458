/*
 * Holds the blacksmith's tuning values, each read once from a child element of the given node,
 * with the literal in each call used as the fallback (e.g. openfromhour 8, opentohour 20). The two
 * Frac properties convert the stored opening hours into day fractions on every read, so they
 * always follow the current hours.
 */
using UnityEngine;
using System.Xml;

namespace PRIVIVAN.Model
{
	public partial class GlobalSettings {
		public class BlacksmithSettings {
			public float moodmult { get; private set; }
			public int baseprice { get; private set; }
			public float pricemod { get; private set; }
			public int standardtime { get; private set; }
			public int maxBarterRetry { get; private set; }
			public int openFromHour { get; private set; }
			public int openToHour { get; private set; }

			/// <summary>
			/// Converts the hour to a fraction of a day via PRIVIVANTime.oneHour, e.g. 8 becomes 8
			/// * oneHour.
			/// </summary>
			public float openFromFrac {
				get {
					return openFromHour * PRIVIVANTime.oneHour;
				}
			}
			/// <summary>
			/// Same conversion as openFromFrac, applied to the closing hour; with the default 20 it
			/// returns 20 * oneHour.
			/// </summary>
			public float openToFrac {
				get {
					return openToHour * PRIVIVANTime.oneHour;
				}
			}




			public BlacksmithSettings(XmlNode x) {
				moodmult = XmlTools.tryGetChildFloat (x, "moodmult", 0.75f);
				pricemod = XmlTools.tryGetChildFloat (x, "pricemod", 0.1f);
				baseprice = XmlTools.tryGetChildInt (x, "baseprice", 50);
				standardtime = XmlTools.tryGetChildInt (x, "standardtime", 6);
				maxBarterRetry = XmlTools.tryGetChildInt (x, "maxbarterretry", 3);
				openFromHour = XmlTools.tryGetChildInt (x, "openfromhour", 8);
				openToHour = XmlTools.tryGetChildInt (x, "opentohour", 20);
			}
		}
	}
}
