using System.Collections.Generic;
using System.IO;
using System.Xml;
using UnityEngine;

namespace PRIVIVAN.Model {
	/// <summary>
	/// A quest read from the data file: its steps (where each step leads) and the triggers that
	/// move it on. A house trigger fires on entering a building of a type in a town while the quest
	/// stands at its step; a tip trigger gives a town tip and starts the quest.
	/// </summary>
	public class QuestDefinition {
		public static string filename = "quests.xml";
		public static Dictionary<string, QuestDefinition> quest = new Dictionary<string, QuestDefinition>();

		private static List<HouseTrigger> housetriggers = new List<HouseTrigger>();
		private static List<TipTrigger> tiptriggers = new List<TipTrigger>();
		private static SerializableStringDictionary<QuestState> states;

		public class QuestStep {
			public string town;
			public string bld;

			public QuestStep(string town, string bld) {
				this.town = town;
				this.bld = bld;
			}
		}

		public class HouseTrigger {
			public string triggers;
			public int atstep;
			public string script;
			public string buildingtype;
			public string town;
		}

		public class TipTrigger {
			public string triggers;
			public int id;
			public int atstep;
			public string town;
		}

		public string id;
		public string caption;
		public string category;
		public int cstep { get; set; }
		private Dictionary<int, QuestStep> steps = new Dictionary<int, QuestStep>();
		private List<HouseTrigger> myhousetriggers = new List<HouseTrigger>();
		private List<TipTrigger> mytiptriggers = new List<TipTrigger>();

		/// <summary>
		/// The step the quest stands at, or the last one defined before it; an empty step (no town,
		/// no building) before the first.
		/// </summary>
		public QuestStep currentstep {
			get {
				QuestStep res = new QuestStep("", "");
				int found = int.MinValue;
				foreach (KeyValuePair<int, QuestStep> kv in steps) {
					if (kv.Key <= cstep && kv.Key > found) {
						found = kv.Key;
						res = kv.Value;
					}
				}
				return res;
			}
		}

		/// <summary>
		/// quest elements: @id, @caption (loca base, step texts are caption_n), @category; children
		/// step (@id, @town, @bld), housetrigger (@type, @town, @atstep, script as text) and
		/// tiptrigger (@town, @id, @atstep).
		/// </summary>
		public QuestDefinition(XmlNode x) {
			id = XmlTools.tryGetAttribute(x.Attributes["id"], "");
			caption = XmlTools.tryGetAttribute(x.Attributes["caption"], id);
			category = XmlTools.tryGetAttribute(x.Attributes["category"], "");
			foreach (XmlNode s in x.SelectNodes("step")) {
				steps[XmlTools.tryGetAttributeInt(s.Attributes["id"], 0)] = new QuestStep(
					XmlTools.tryGetAttribute(s.Attributes["town"], ""),
					XmlTools.tryGetAttribute(s.Attributes["bld"], ""));
			}
			foreach (XmlNode h in x.SelectNodes("housetrigger")) {
				var ht = new HouseTrigger();
				ht.triggers = id;
				ht.buildingtype = XmlTools.tryGetAttribute(h.Attributes["type"], "house");
				ht.town = XmlTools.tryGetAttribute(h.Attributes["town"], "");
				ht.atstep = XmlTools.tryGetAttributeInt(h.Attributes["atstep"], 0);
				ht.script = h.InnerText;
				myhousetriggers.Add(ht);
			}
			foreach (XmlNode t in x.SelectNodes("tiptrigger")) {
				var tt = new TipTrigger();
				tt.triggers = id;
				tt.town = XmlTools.tryGetAttribute(t.Attributes["town"], "");
				tt.id = XmlTools.tryGetAttributeInt(t.Attributes["id"], 0);
				tt.atstep = XmlTools.tryGetAttributeInt(t.Attributes["atstep"], 0);
				mytiptriggers.Add(tt);
			}
		}

		public static void load(string fn = "") {
			quest = new Dictionary<string, QuestDefinition>();
			if (fn == "")
				fn = filename;
			XmlDocument doc = new XmlDocument();
			using (var stream = new FileStream(GlobalSettings.DataFilePath(fn), FileMode.Open, FileAccess.Read, FileShare.Read)) {
				doc.Load(stream);
			}
			foreach (XmlNode n in doc.DocumentElement.SelectNodes("quest")) {
				var qd = new QuestDefinition(n);
				quest[qd.id] = qd;
			}
			initGlobalTriggers();
			Debug.Log("Read " + quest.Count + " Quests");
		}

		/// <summary>
		/// Arms every trigger of every quest again; cleanupTriggers then drops the spent ones.
		/// </summary>
		public static void initGlobalTriggers() {
			housetriggers = new List<HouseTrigger>();
			tiptriggers = new List<TipTrigger>();
			states = null;
			foreach (QuestDefinition qd in quest.Values) {
				housetriggers.AddRange(qd.myhousetriggers);
				tiptriggers.AddRange(qd.mytiptriggers);
			}
		}

		private static int stepOf(string qid) {
			QuestState qs;
			if (states != null && states.TryGetValue(qid, out qs))
				return qs.step;
			return 0;
		}

		/// <summary>
		/// Drops the triggers whose quest has moved past their step and keeps the quest states, so
		/// that the getters offer only triggers at their quest's current step.
		/// </summary>
		public static void cleanupTriggers(SerializableStringDictionary<QuestState> queststate) {
			states = queststate;
			housetriggers.RemoveAll(ht => stepOf(ht.triggers) > ht.atstep);
			tiptriggers.RemoveAll(tt => stepOf(tt.triggers) > tt.atstep);
		}

		/// <summary>
		/// buildingType is "house", "tavern" or the building's trigger type name.
		/// </summary>
		public static HouseTrigger[] getHouseTriggers(string buildingType, string town) {
			return housetriggers.FindAll(ht => ht.buildingtype == buildingType && ht.town == town && stepOf(ht.triggers) == ht.atstep).ToArray();
		}

		public static TipTrigger[] getTipTriggers(string town) {
			return tiptriggers.FindAll(tt => tt.town == town && stepOf(tt.triggers) == tt.atstep).ToArray();
		}
	}
}
