using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine;

namespace PRIVIVAN.Model {
	/// <summary>
	/// A condition on a character (dead, dying, a sickness, a spell's effect). The template comes
	/// from repo by intname; only the name, timing and the live modifiers are saved.
	/// </summary>
	public class DurableEffect : Effect {
		public static string filename = "effects.xml";
		public static Dictionary<string, DurableEffectBase> repo;

		/// <summary>
		/// Replaces repo with the effect templates of the data file (effect elements in the form
		/// DurableEffectBase reads).
		/// </summary>
		public static void load(string fn = "") {
			repo = new Dictionary<string, DurableEffectBase>();
			if (fn == "")
				fn = filename;
			XmlDocument doc = new XmlDocument();
			using (var stream = new FileStream(GlobalSettings.DataFilePath(fn), FileMode.Open, FileAccess.Read, FileShare.Read)) {
				doc.Load(stream);
			}
			foreach (XmlNode n in doc.DocumentElement.SelectNodes("effect")) {
				var deb = new DurableEffectBase(n);
				repo[deb.intname] = deb;
			}
			Debug.Log("Read " + repo.Count + " DurableEffects");
		}

		private string _intname;
		private DurableEffectBase template;

		/// <summary>
		/// Time (in days) or battle round when the effect began.
		/// </summary>
		public float effectStart;
		/// <summary>
		/// In days, or in rounds for battle effects; -1 never expires.
		/// </summary>
		public float effectDuration;
		public bool isBattleEffect;
		public SerializableStringDictionary<int> mods;

		public DurableEffect() {
			mods = new SerializableStringDictionary<int>();
		}

		/// <summary>
		/// Starts the named effect now, with the template's duration and modifiers. An unknown name
		/// throws RPGException.
		/// </summary>
		public DurableEffect(string name) {
			intname = name;
			mods = new SerializableStringDictionary<int>(template.mods);
			isBattleEffect = template.isBattleEffect;
			effectDuration = template.duration > 0 ? template.duration : -1f;
			effectStart = now(isBattleEffect);
		}

		/// <summary>
		/// The current battle round for battle effects, otherwise the current time; 0 while the
		/// host has not set up the clock or the party.
		/// </summary>
		private static float now(bool inrounds) {
			if (inrounds)
				return MCPIF.getCurrentParty != null && MCPIF.cp != null && MCPIF.cp.bs != null ? MCPIF.cp.bs.round : 0f;
			return MCPIF.getCurrentTime != null ? MCPIF.currentTime : 0f;
		}

		/// <summary>
		/// Setting the name looks up the template, also when a save is read.
		/// </summary>
		public override string intname {
			get { return _intname; }
			set {
				if (repo == null || !repo.TryGetValue(value, out template))
					throw new RPGException("DurableEffect " + value + " unknown");
				_intname = value;
			}
		}

		[XmlIgnore]
		public override SerializableStringDictionary<int> effects { get { return mods; } }

		public DurableEffectBase.Type type { get { return template.type; } }
		public DurableEffectBase.DisplayType disptype { get { return template.disptype; } }
		public string langid { get { return template.langid != "" ? template.langid : template.intname; } }
		public bool hidden { get { return template.hidden; } }
		public bool known { get { return !template.hidden; } }
		public bool cantact { get { return template.cantact; } }
		public bool cantmove { get { return template.cantmove; } }
		public bool cantregen { get { return template.cantregen; } }
		public bool needcarry { get { return template.needcarry; } }
		public int healdiff { get { return template.healdiff; } }

		/// <summary>
		/// Called when the effect has run out. An effect with a follow-up turns into it, starting
		/// when this one ended, and stays; otherwise it may be removed.
		/// </summary>
		public bool dontRemove() {
			if (template.followup == "" || !repo.ContainsKey(template.followup))
				return false;
			float ended = effectStart + effectDuration;
			intname = template.followup;
			mods = new SerializableStringDictionary<int>(template.mods);
			isBattleEffect = template.isBattleEffect;
			effectDuration = template.duration > 0 ? template.duration : -1f;
			effectStart = ended;
			return true;
		}
	}
}
