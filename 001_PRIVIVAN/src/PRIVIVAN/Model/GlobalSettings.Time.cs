/*
 * Holds the game clock's start value and the time factors for normal play, passing time, land
 * travel and sea travel, each read from a child element with a default: 103.33 for starttime, 60
 * for the normal factor and 600 for the others.
 */
using System.Xml;

namespace PRIVIVAN.Model
{
	public partial class GlobalSettings {
		public class TimeSettings {

			public float starttime { get; private set; }
			public float normalTimeFactor { get; private set; }
			public float passTimeFactor { get; private set; }
			public float landTravelTimeFactor { get; private set; }
			public float seaTravelTimeFactor { get; private set; }

			public TimeSettings(XmlNode x) {
				starttime = XmlTools.tryGetChildFloat (x, "starttime", 103.33f);
				normalTimeFactor = XmlTools.tryGetChildFloat (x, "normaltimefactor", 60f);
				passTimeFactor = XmlTools.tryGetChildFloat (x, "passtimefactor", 600f);
				landTravelTimeFactor = XmlTools.tryGetChildFloat (x, "landtraveltimefactor", 600f);
				seaTravelTimeFactor = XmlTools.tryGetChildFloat (x, "seatraveltimefactor", 600f);
			}
		}
	}
}
