/*
 * Holds every settings group in a static field filled by load, which parses globalsettings.xml in
 * the data folder and hands each top-level section to the matching constructor; the fields stay
 * null until load has run. The class also builds the data path and the per-user save, character
 * and screenshot paths. It counts localized tip keys lazily, caching each count in a static field
 * where -1 means not yet computed.
 */
using UnityEngine;
using System.Xml;
using System;

namespace PRIVIVAN.Model
{
	public partial class GlobalSettings {
		private static int twaffmax = -1;
		private static int tkraeutermax = -1;
		private static int tgemischtmax = -1;
		private static string datafile = "globalsettings.xml";

		public static HostelSettings hostel;
		public static TraderSettings trader;
		public static BlacksmithSettings blacksmith;
		public static HealerSettings healer;
		public static TavernSettings tavern;
		public static HarborSettings harbor;
		public static TravelSettings travel;
		public static GodGift godgift;
		public static CharacterSettings charset;
		public static CampSettings camp;
		public static HelpSettings help;
		public static TimeSettings time;

		/// <summary>
		/// Probes prefix0, prefix1 and so on until a key is missing, then returns the last index
		/// found: with keys _0 to _4 it stops at 5 and returns 4. With no keys it returns -1, the
		/// same as the cache's unset marker, so the getters below probe again on every call.
		/// </summary>
		private static int findLastKeyId(string prefix) {
			int result = 0;
			var loc = CraftyLocalization.instance;
			while (loc.KeyExists (prefix + result)) {
				result++;
			}
			return result - 1;
		}
		public static int tipsWaffenMax {
			get {
				if (GlobalSettings.twaffmax == -1) {
					GlobalSettings.twaffmax = GlobalSettings.findLastKeyId ("tipswaffen_");
				}
				return GlobalSettings.twaffmax;
			}
		}
		public static int tipsKraeuterMax {
			get {
				if (GlobalSettings.tkraeutermax == -1) {
					GlobalSettings.tkraeutermax = GlobalSettings.findLastKeyId ("tipskraeuter_");
				}
				return GlobalSettings.tkraeutermax;
			}
		}
		public static int tipsGemischtMax {
			get {
				if (GlobalSettings.tgemischtmax == -1) {
					GlobalSettings.tgemischtmax = GlobalSettings.findLastKeyId ("tipsgemischt_");
				}
				return GlobalSettings.tgemischtmax;
			}
		}


		public static string DataPath {
			get {
				return Application.dataPath + "/Data/";
			}
		}
		public static string SavegamePath {
			get {
				// CreateDirectory does nothing when the folder already exists, so every read makes
				// sure the folder is there before returning the path.
				var path = System.Environment.GetFolderPath (System.Environment.SpecialFolder.Personal) + "/BladeofDestiny/save/";
				System.IO.Directory.CreateDirectory(path);
				return path;
			}
		}
		public static string CharacterPath {
			get {
				var path = System.Environment.GetFolderPath (System.Environment.SpecialFolder.Personal) + "/BladeofDestiny/character/";
				System.IO.Directory.CreateDirectory(path);
				return path;
			}
		}
		public static string ScreenshotPath {
			get {
				var path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) + "/BladeofDestiny/screenshot/";
				System.IO.Directory.CreateDirectory(path);
				return path;
			}
		}
		public static string DataFilePath(string fn) {
			return GlobalSettings.DataPath + fn;
		}

		public static void load() {
			XmlDocument xd = new XmlDocument ();
			// XmlDocument.Load throws when the file is missing or not well-formed, which leaves
			// the static fields unchanged.
			xd.Load (DataFilePath(datafile));

			XmlNode xnroot = xd.DocumentElement;
			// A missing section makes SelectSingleNode return null, and that null is passed on to
			// the constructor.
			hostel = new HostelSettings (xnroot.SelectSingleNode ("hostel"));
			trader = new TraderSettings (xnroot.SelectSingleNode ("trader"));
			blacksmith = new BlacksmithSettings (xnroot.SelectSingleNode ("blacksmith"));
			healer = new HealerSettings (xnroot.SelectSingleNode ("healer"));
			tavern = new TavernSettings (xnroot.SelectSingleNode ("tavern"));
			time = new TimeSettings (xnroot.SelectSingleNode ("time"));
			harbor = new HarborSettings (xnroot.SelectSingleNode ("harbor"));
			travel = new TravelSettings (xnroot.SelectSingleNode ("travel"));
			godgift = new GodGift (xnroot.SelectSingleNode ("godgift"));
			charset = new CharacterSettings (xnroot.SelectSingleNode ("character"));
			camp = new CampSettings (xnroot.SelectSingleNode ("camp"));
			help = new HelpSettings (xnroot.SelectSingleNode ("help"));

			Debug.Log ("Global Settings loaded");

		}

	}
}
