/*
 * Reads character rules: hunger and thirst per hour with their caps, attribute, skill and spell
 * limits, an action-point multiplier table keyed by opponent level difference, and six level-up
 * rulesets. apmult is sorted by diff in descending order right after loading, and getAPMultiplier
 * relies on that order. Each LevelupRuleset maps roll thresholds to Dice and falls back to fixed
 * dice when none are configured.
 */
using System;
using System.Xml;
using System.Collections.Generic;

namespace PRIVIVAN.Model
{
	public partial class GlobalSettings {
		public class CharacterSettings {
			public class APMultiplier {
				public int diff;
				public float mult;

				public APMultiplier(XmlNode x) {
					// diff takes the helper's default when the attribute is absent; mult comes
					// from the element text and defaults to 1.
					diff = XmlTools.tryGetAttributeInt (x.Attributes ["diff"]);
					mult = XmlTools.tryGetInnertextFloat (x, 1f);
				}
			}
			public class LevelupRuleset {
				public int tries { get; private set; }
				public int incs { get; private set; }
				public Dictionary<int,Dice> roll;
				public List<int> group;
				public LevelupRuleset(XmlNode i) {
					tries = XmlTools.tryGetChildInt (i, "tries", 3);
					incs = XmlTools.tryGetChildInt (i, "incs", 2);
					roll = new Dictionary<int, Dice> (2);
					group = new List<int> ();
					if (i != null) {
						XmlNodeList rolls = i.SelectNodes ("roll");
						int th;
						foreach (XmlNode roll in rolls) {
							try {
								// A missing threshold becomes -19, and a repeated threshold keeps
								// its first dice. A node whose Dice construction throws is skipped
								// by the empty catch.
								th = XmlTools.tryGetAttributeInt (roll.Attributes ["threshold"], -19);
								if (! this.roll.ContainsKey (th)) {
									this.roll.Add (th, new Dice (roll.InnerText));
								}
							} catch (Exception) {
							}
						}
						rolls = i.SelectNodes ("group");
						int val;
						foreach (XmlNode r in rolls) {
							// Entries whose value comes out as 0 (the fallback passed here) are
							// left out of group.
							val = XmlTools.tryGetInnertextInt (r, 0);
							if (val != 0) {
								group.Add (val);
							}
						}
					}
					// Also reached when the rule node is absent, because a null i skips both
					// loops.
					if (roll.Count == 0) {
						roll.Add (-19, new Dice ("2W6+1"));
						roll.Add (10, new Dice ("3W6+1"));
					}
				}
				/// <summary>
				/// Returns the dice of the last key, in dictionary enumeration order, that is at or
				/// below val. With keys -19 and 10 added in that order, val 12 gives the 10 dice,
				/// val 3 the -19 dice and val -20 the failsafe.
				/// </summary>
				public Dice getRoll(int val) {
					Dice result = new Dice("2W6+1"); // failsafe
					foreach (int key in roll.Keys) {
						if (key <= val) {
							result = roll [key];
						}
					}
					return result;
				}
			}
			public class Levelup {
				public LevelupRuleset negattrib;
				public LevelupRuleset posattrib;
				public LevelupRuleset skillharder;
				public LevelupRuleset skill;
				public LevelupRuleset spell;
				public LevelupRuleset spellschool;
				public Levelup(XmlNode x) {
					negattrib = new LevelupRuleset (x.SelectSingleNode ("negattrib"));
					posattrib = new LevelupRuleset (x.SelectSingleNode ("posattrib"));
					skillharder = new LevelupRuleset (x.SelectSingleNode ("skillharder"));
					skill = new LevelupRuleset (x.SelectSingleNode ("skill"));
					spell = new LevelupRuleset (x.SelectSingleNode ("spell"));
					spellschool = new LevelupRuleset (x.SelectSingleNode ("spellschool"));
				}

			}

			public float hunger {
				get;
				private set;
			}
			public float thirst {
				get;
				private set;
			}
			public int maxHunger {
				get;
				private set;
			}
			public int maxThirst {
				get;
				private set;
			}
			public List<APMultiplier> apmult;
			public Levelup levelup;
			public int maxAttr{ get; private set;}
			public int minAttr { get; private set;}
			public int maxSkill { get; private set;}
			public int maxSpell { get; private set;}  // includes spellschool

			public CharacterSettings (XmlNode x)
			{
				hunger = XmlTools.tryGetChildFloat (x, "hungerperhour");
				thirst = XmlTools.tryGetChildFloat (x, "thirstperhour");
				maxHunger = XmlTools.tryGetChildInt (x, "maxhunger", 100);
				maxThirst = XmlTools.tryGetChildInt (x, "maxthirst", 100);
				apmult = new List<APMultiplier> (5);
				XmlNodeList xnl = x.SelectNodes ("apmult/opplevel");
				foreach (XmlNode xn in xnl) {
					apmult.Add (new APMultiplier (xn));
				}
				// Descending by diff, so apmult[0] holds the largest difference.
				apmult.Sort (delegate(APMultiplier a, APMultiplier b) {
					return b.diff.CompareTo (a.diff);
				});
				levelup = new Levelup (x.SelectSingleNode("levelup"));
				maxAttr = XmlTools.tryGetChildInt (x, "maxposattr", 18);
				minAttr = XmlTools.tryGetChildInt (x, "minnegattr", 2);
				maxSkill = XmlTools.tryGetChildInt (x, "maxSkill", 18);
				maxSpell = XmlTools.tryGetChildInt (x, "maxSpell", 18);
			}
			/// <summary>
			/// With diffs 5, 0 and -5, difference 7 returns the mult for 5. Difference 2 walks past
			/// 5 and stops at 0. Difference -9 runs to the last entry, -5. An empty table yields 1.
			/// </summary>
			public float getAPMultiplier(int difference) {
				if (apmult.Count == 0) {
					return 1f;
				} else {
					if (difference > apmult[0].diff) {
						return apmult[0].mult;
					}
					var entry = apmult[0];
					int index = 0;
					while (entry.diff > difference && index + 1 < apmult.Count) {
						entry = apmult [++index];
					}
					return entry.mult;
				}
			}
		}
	}
}
