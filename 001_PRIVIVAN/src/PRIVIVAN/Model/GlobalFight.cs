/*
 * Reads fight definitions from a data XML file into the static repo, keyed by fight name, and
 * hands out a random definition among those whose name starts with a given prefix. load must run
 * before getRandomFight, which otherwise meets a null repo. Duplicate names keep the first
 * definition, and any read or parse error is logged rather than thrown.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections.Generic;
using UnityEngine;

namespace PRIVIVAN.Model {
	public class GlobalFight {
		static string filename = "globalfights.xml";
		public static Dictionary<string,FightDefinition> repo;
		/// <summary>
		/// Loads the xml
		/// </summary>
		/// <param name="fn">optionally Name of the file, default is "globalfights.xml".</param>
		public static void load(string fn = "") {
			// Reset before opening the file, so a failed load leaves an empty repo instead of old
			// entries.
			repo = new Dictionary<string, FightDefinition>();
			if (fn == "")
				fn = filename;
			string fname = GlobalSettings.DataFilePath(fn);
			try {
				using(var stream = new FileStream(fname,FileMode.Open,FileAccess.Read,FileShare.Read)){
					var doc = new XmlDocument();
					doc.Load(stream);
					XmlNode node = doc.DocumentElement;
					repo = new Dictionary<string, FightDefinition>();
					XmlNodeList fights = node.SelectNodes("fight");
					foreach (XmlNode fnode in fights) {
						var f = new FightDefinition(fnode);
						if (!repo.ContainsKey(f.name)) {
							repo.Add(f.name,f);
						} else {
							Debug.LogWarning("GlobalFights Fightname "+f.name+" is duplicate, former takes precedence");
						}
					}
					Debug.Log("Read "+repo.Count+" GlobalFights");
				}
			} catch (Exception ex) {
				Debug.LogError("Problem loading Global Fights: "+ex.Message+" for File "+fn);
			}
		}

		public static FightDefinition getRandomFight(string prefix) {
			var fights = new List<FightDefinition>();
			foreach (var k in repo.Keys) {
				if (k.StartsWith(prefix)) {
					fights.Add(repo[k]);
				}
			}
			if (fights.Count == 0) {
				throw new RPGException("No fights found with prefix "+prefix);
			}
			// Integer Range excludes its upper bound, so with three matches the index is 0, 1 or
			// 2.
			return fights[UnityEngine.Random.Range(0,fights.Count)];
		}
	}
}
