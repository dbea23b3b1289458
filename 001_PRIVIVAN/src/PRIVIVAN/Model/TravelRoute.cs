using System.Collections.Generic;
using System.IO;
using System.Xml;
using UnityEngine;

namespace PRIVIVAN.Model {
	/// <summary>
	/// The kind of road on one stretch of a land route: speedtype and quality pick the travel
	/// speed, type the terrain.
	/// </summary>
	public class RoadQuality {
		public float from;
		public string speedtype;
		public int quality;
		public LandRouteType type;

		public RoadQuality(float from, string speedtype, int quality, LandRouteType type) {
			this.from = from;
			this.speedtype = speedtype;
			this.quality = quality;
			this.type = type;
		}
	}

	/// <summary>
	/// A route between two towns, read from the data file: route elements with @name (the map
	/// path's name, "town-..."), @from, @to, @type (land, sea, highsea), @distance (miles) and
	/// @langtext; children road (@from percent, @speed, @q, @terrain), event (placed) and random
	/// (may happen anywhere on it).
	/// </summary>
	public class TravelRoute {
		public static string filename = "routes.xml";
		public static Dictionary<string, TravelRoute> repo;

		public string name;
		public string fromTown;
		public string toTown;
		public RouteType type;
		public float distance;
		public string langtext;
		private List<RoadQuality> road = new List<RoadQuality>();
		private List<RouteEvent> events = new List<RouteEvent>();
		private List<RouteEvent> randoms = new List<RouteEvent>();

		public static void load(string fn = "") {
			repo = new Dictionary<string, TravelRoute>();
			if (fn == "")
				fn = filename;
			XmlDocument doc = new XmlDocument();
			using (var stream = new FileStream(GlobalSettings.DataFilePath(fn), FileMode.Open, FileAccess.Read, FileShare.Read)) {
				doc.Load(stream);
			}
			foreach (XmlNode n in doc.DocumentElement.SelectNodes("route")) {
				var r = new TravelRoute(n);
				repo[r.name] = r;
			}
			Debug.Log("Read " + repo.Count + " TravelRoutes");
		}

		public TravelRoute(XmlNode x) {
			name = XmlTools.tryGetAttribute(x.Attributes["name"], "");
			fromTown = XmlTools.tryGetAttribute(x.Attributes["from"], "");
			toTown = XmlTools.tryGetAttribute(x.Attributes["to"], "");
			type = (RouteType)System.Enum.Parse(typeof(RouteType), XmlTools.tryGetAttribute(x.Attributes["type"], "land"));
			distance = XmlTools.tryGetAttributeFloat(x.Attributes["distance"], 1f);
			langtext = XmlTools.tryGetAttribute(x.Attributes["langtext"], name);
			foreach (XmlNode r in x.SelectNodes("road")) {
				road.Add(new RoadQuality(XmlTools.tryGetAttributeFloat(r.Attributes["from"], 0f),
					XmlTools.tryGetAttribute(r.Attributes["speed"], "road"),
					XmlTools.tryGetAttributeInt(r.Attributes["q"], 1),
					(LandRouteType)System.Enum.Parse(typeof(LandRouteType), XmlTools.tryGetAttribute(r.Attributes["terrain"], "road"))));
			}
			road.Sort((a, b) => a.from.CompareTo(b.from));
			foreach (XmlNode e in x.SelectNodes("event"))
				events.Add(new RouteEvent(e, name));
			events.Sort((a, b) => a.posperc.CompareTo(b.posperc));
			foreach (XmlNode e in x.SelectNodes("random"))
				randoms.Add(new RouteEvent(e, "random"));
		}

		/// <summary>
		/// The stretch at perc01 (0 start, 1 end): the last one starting at or before it. A route
		/// without stretches is a road of quality 1.
		/// </summary>
		public RoadQuality getRoadQ(float perc01) {
			RoadQuality res = road.Count > 0 ? road[0] : new RoadQuality(0f, "road", 1, LandRouteType.road);
			foreach (RoadQuality q in road) {
				if (q.from <= perc01 * 100f)
					res = q;
			}
			return res;
		}

		/// <summary>
		/// The placed events passed when moving from fromPct to toPct (percent, either direction):
		/// the end is included, the start is not, so an event is not met again when travel goes on.
		/// They come in the order they are met.
		/// </summary>
		public List<RouteEvent> getEventsByPos(float fromPct, float toPct) {
			var res = new List<RouteEvent>();
			foreach (RouteEvent ev in events) {
				float p = ev.posperc * 100f;
				if ((fromPct <= toPct && p > fromPct && p <= toPct) || (fromPct > toPct && p < fromPct && p >= toPct))
					res.Add(ev);
			}
			if (fromPct > toPct)
				res.Reverse();
			return res;
		}

		public List<RouteEvent> getRandomEvents() {
			return new List<RouteEvent>(randoms);
		}
	}
}
