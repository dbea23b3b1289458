/*
 * Reads skills and spells from the data file into two static dictionaries, then fills characters'
 * skill tables with one fresh entry per definition. load must run before getSkillLoca or any init
 * method, since they read the dictionaries it builds.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml;
using UnityEngine;

namespace PRIVIVAN.Model {
	/// <summary>
	/// Every skill, weapon skill (skills, keyed by id) and spell (magicskills) the game knows, read
	/// from the data file: skill elements (type standard, waffe or fernwaffe) and spell elements.
	/// </summary>
	public static class SkillDefinition {
		public static string filename = "skills.xml";
		public static Dictionary<string, SkillType> skills;
		public static Dictionary<string, MagicSkillType> magicskills;

		public static void load(string fn = "") {
			skills = new Dictionary<string, SkillType>();
			magicskills = new Dictionary<string, MagicSkillType>();
			if (fn == "")
				fn = filename;
			XmlDocument doc = new XmlDocument();
			using (var stream = new FileStream(GlobalSettings.DataFilePath(fn), FileMode.Open, FileAccess.Read, FileShare.Read)) {
				doc.Load(stream);
			}
			// Skill elements become SkillType with standard as the default type; a later duplicate
			// id replaces the earlier one.
			foreach (XmlNode n in doc.DocumentElement.SelectNodes("skill")) {
				var st = new SkillType(n, BaseType.standard);
				skills[st.intname] = st;
			}
			// Spell elements go only to magicskills; MagicSkillType throws RPGException for an
			// unknown executor, which ends the load with magicskills partly filled.
			foreach (XmlNode n in doc.DocumentElement.SelectNodes("spell")) {
				var mt = new MagicSkillType(n);
				magicskills[mt.intname] = mt;
			}
			Debug.Log("Read " + skills.Count + " Skills and " + magicskills.Count + " Spells");
		}

		public static string getSkillLoca(string id) {
			// An unknown id throws KeyNotFoundException.
			return skills[id].getLoca();
		}

		public static void initStandardSkills(SerializableStringDictionary<StandardSkill> dict) {
			foreach (SkillType st in skills.Values)
				if (st.sktype == BaseType.standard)
					dict[st.intname] = new StandardSkill { skillname = st.intname };
		}

		/// <summary>
		/// Both waffe and fernwaffe types get a WeaponSkill; an existing entry of the same name is
		/// replaced by a fresh one.
		/// </summary>
		public static void initWeaponSkills(SerializableStringDictionary<WeaponSkill> dict) {
			foreach (SkillType st in skills.Values)
				if (st.sktype == BaseType.waffe || st.sktype == BaseType.fernwaffe)
					dict[st.intname] = new WeaponSkill { skillname = st.intname };
		}

		public static void initSpells(SerializableStringDictionary<MagicSkill> dict) {
			foreach (MagicSkillType mt in magicskills.Values)
				dict[mt.intname] = new MagicSkill { skillname = mt.intname };
		}
	}
}
