/*
 * Loads wonder definitions from an XML data file into a static table keyed by the god attribute,
 * with entries that lack one filed under "all". byGodAndState merges the "all" list with one god's
 * list and filters it by threshold, by dead characters and by what the party part can use right
 * now. execute then applies the chosen definition to the party's active part and charges its cost
 * to the god state. load must run first, because byGodAndState reads repo directly. Each private
 * effect method returns the plain loctext key, a localized string built from loctext with names or
 * numbers, or a "failed_" key.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

namespace PRIVIVAN.Model {
	public class WonderDefinition{
		public static string datafile = "wonder.xml";
		public static Dictionary<string, List<WonderDefinition>> repo;
		/// <summary>
		/// Replaces any earlier table, so a second call reloads everything from scratch. Each
		/// wonder node goes into the list for its god, and effects collects each distinct type
		/// once, only for the log line.
		/// </summary>
		public static void load(){
			repo = new Dictionary<string, List<WonderDefinition>>();
			var doc = new XmlDocument();
			doc.Load ( GlobalSettings.DataFilePath (datafile) );
			var node = doc.DocumentElement;
			
			var blessings = node.SelectNodes("wonder");
			
			var totalCount = 0;
			var effects = new List<string>();
			foreach ( XmlNode d in blessings ){
				string godname = XmlTools.tryGetAttribute(d.Attributes["god"], "all");
				if ( !repo.ContainsKey(godname) ){
					repo.Add(godname, new List<WonderDefinition>());
				}
				totalCount ++;
				var bd = new WonderDefinition(d);
				
				repo[godname].Add(bd);
				if ( !effects.ContainsItem(bd.type) ){
					effects.Add(bd.type);
				}
			}
			Debug.Log("Read " + totalCount.ToString() + " Wonders with the following effects:\n" + effects.JoinToString("\n"));
		}

		/// <summary>
		/// In the first pass, candidates with threshold 0 are always kept and counted; the others
		/// stay only when their threshold is at most state. With state 30, thresholds 20 and 0 stay
		/// and 50 is dropped. The loops advance index only when nothing was removed, because
		/// RemoveAt shifts the next entry into the current slot. The result is a new list, so
		/// removing from it leaves repo unchanged.
		/// </summary>
		public static List<WonderDefinition> byGodAndState(string god, int state, PartyPart pp){
			var candidates = new List<WonderDefinition>();
			if ( repo.ContainsKey("all") ){
				candidates.AddRange(repo["all"]);
			}
			if ( repo.ContainsKey(god) ){
				candidates.AddRange( repo[god]);
			}
			int index = 0;
			int zerothresholds = 0;
			while ( index < candidates.Count ){
				if ( candidates[index].threshold == 0 ){
					zerothresholds++;
					index ++;
					continue;
				}
				if ( candidates[index].threshold > state){
					candidates.RemoveAt(index);
					continue;
				}
				index ++;
			}

			// if there's a dead player, only return resurrect blessings
			bool foundDeadPlayer = false;
			foreach ( var pc in pp.character ){
				if ( pc.isDead ){
					foundDeadPlayer = true;
					break;
				}
			}
			// If a character is dead and at least one resurrect candidate exists, only those
			// candidates are returned and the later filters are skipped. If there is no resurrect
			// candidate, the normal filters still apply.
			if ( foundDeadPlayer ){
				var deadOnly = new List<WonderDefinition>();
				foreach( var x in candidates ){
					if ( x.type == "resurrect" ){
						deadOnly.Add(x);
					}
				}
				if ( deadOnly.Count > 0 ){
					return deadOnly;
				}
			}

			// This runs only when two or more candidates had threshold 0. A zero-threshold "none"
			// together with a zero-threshold "feed" leaves only "feed", while a lone
			// zero-threshold "none" stays.
			if ( zerothresholds > 1 ){
				// remove all "none" if there are other blessings
				index = 0;
				while ( index < candidates.Count ){
					var bv = candidates[index];
					if ( bv.threshold == 0 && bv.type == "none" ){
						candidates.RemoveAt(index);
						continue;
					}
					index ++;
				}
			}

			// remove inappropriate blessings
			index = 0;
			while ( index < candidates.Count ){
				var bv = candidates[index];
				if ( !bv.checkPossible(pp) ){
					candidates.RemoveAt(index);
					continue;
				}
				index ++;
			}
			return candidates;
		}

		public string god { get; private set; }
		public string type { get; private set; } // none, heal... let's see
		public string detail { get; private set; } 
		public float duration { get; private set; } // possibilities: -1, time, weather
		public int modifier { get; private set; } //100, +20, +5, ...
		public string loctext { get; private set; }
		public int threshold { get; private set; }
		public int cost { get; private set; }
		public bool affectall { get; private set; }
		
		/// <summary>
		/// Reads each field from an attribute or child of the wonder node and falls back to a
		/// default when it is missing: type "none", duration -1, threshold 0 and cost -1. affectall
		/// is true only for the literal text "true"; any other value makes the wonder affect a
		/// single character.
		/// </summary>
		public WonderDefinition(System.Xml.XmlNode x){
			this.god = XmlTools.tryGetAttribute(x.Attributes["god"], "all" );
			this.type = XmlTools.tryGetChild (x, "type", "none", true);
			this.detail = XmlTools.tryGetChild (x, "detail", "", true);
			this.duration = XmlTools.tryGetChildFloat( x, "duration", -1, true);
			this.modifier = XmlTools.tryGetChildInt( x, "modifier", 0, true);
			this.loctext = XmlTools.tryGetAttribute(x.Attributes["langid"], "wonder_0");
			this.threshold = XmlTools.tryGetChildInt(x, "threshold", 0, true);
			this.cost = XmlTools.tryGetChildInt(x, "cost", -1, true);
			this.affectall = XmlTools.tryGetAttribute(x.Attributes["affectall"], "true") == "true";
		}

		/// <summary>
		/// Types not tested here, such as feed or modifyle, are always possible. Each tested type
		/// needs at least one character in the state it changes, so with no characters every tested
		/// type fails.
		/// </summary>
		public bool checkPossible(PartyPart pp){
			if ( type == "none" ) return true;
			if ( type == "resurrect" ){
				foreach ( var pc in pp.character ){
					if ( pc.isDead ) return true;
				}
				return false;
			}else if ( type == "magicweapon" ){
				foreach ( var pc in pp.character ){
					foreach ( var it in pc.inventory.Values ){
						if ( it != null && it.slot == Item.EquipType.weapon && !it.isMagical && !it.isBroken ){
							return true;
						}
					}
				}
				return false;
			}else if ( type == "addanalys" ){
				foreach ( var pc in pp.character ){
					if ( pc.canDoMagic ){
						return true;
					}
				}
				return false;
			}else if ( type == "heal" ){
				foreach ( var pc in pp.character ){
					if ( pc.attr("cLE") < pc.attr("LE") ){
						return true;
					}
				}
				return false;
			}else if ( type == "healsickness" ){
				foreach ( var pc in pp.character ){
					foreach ( var dur in pc.durableEffect ){
						if ( dur.type == DurableEffectBase.Type.sickness ){
							return true;
						}
					}
				}
				return false;
			}else if ( type == "repairweapon" ){
				foreach ( var pc in pp.character ){
					foreach ( var it in pc.inventory.Values ){
						if ( it != null && it.slot == Item.EquipType.weapon && it.isBroken ){
							return true;
						}
					}
				}
				return false;
			}else if ( type == "addeffect" ){
				foreach ( var pc in pp.character ){
					bool allowed = true;
					foreach ( var dur in pc.durableEffect ){
						if ( dur.intname == detail ){
							allowed = false;
							break;
						}
					}
					if ( allowed ){
						return true;
					}
				}
				return false;
			}else if ( type == "removecurse" ){
				foreach ( var pc in pp.character ){
					foreach ( var dur in pc.durableEffect ){
						if ( dur.type == DurableEffectBase.Type.curse ){
							return true;
						}
					}
				}
				return false;
			}
			// this includes anything cost related
			return true;
		}

		/// <summary>
		/// A "none" wonder returns loctext and charges nothing. Every other type, including one
		/// with no matching case (which yields an empty string), has cost subtracted from
		/// godstate.val, floored at 0, so val 10 and cost 15 give 0. All effects apply only to
		/// theparty.ap.
		/// </summary>
		public string execute(Party theparty, GeneralState godstate){
			if ( type == "none" ){
				return loctext;
			}
			string result = "";
			
			PartyPart p = theparty.ap;
			switch ( type ){
			case "feed":
				result = Feed(p); break;
			case "resurrect":
				result = Resurrect(p, godstate); break;
			case "modifyattribute":
				result = modifyAttribute(p); break;
			case "removecurse":
				result = removeCurse(p); break;
			case "modifyskill":
				result = modifySkill(p); break;
			case "addeffect":
				result = addEffect(p, theparty.currentTime); break;
			case "magicweapon":
				result = createMagicWeapon(p); break;
			case "modifyle":
				result = modifyLE(p); break;
			case "addanalys":
				result = addAnalys(p); break;
			case "heal":
				result = Heal(p); break;
			case "healsickness":
				result = healSickness(p); break;
			case "repairweapon":
				result = repairWeapon(p); break;
			case "modifyskillrahja":
				result = modifySkillRahja(p); break;
			}
			godstate.val = Mathf.Max(0, godstate.val - cost);
			return result;
		}

		private string Feed(PartyPart p){
			foreach ( var c in p.character ){
				c.attribs[ "hunger" ].val = 0;
				c.attribs[ "thirst" ].val = 0;
			}
			return loctext;
		}
		/// <summary>
		/// Revives only the first dead character, setting cLE to 1. A key made of "text_" and
		/// godstate.sval is localized and passed as the argument of loctext.
		/// </summary>
		private string Resurrect(PartyPart p, GeneralState godstate){
			foreach ( var c in p.character ){
				if ( c.isDead ){
					c.attribs["cLE"].val = 1;
					return CraftyLocalization.Loca(loctext, CraftyLocalization.Loca("text_" + godstate.sval));
				}
			}
			return "failed_resurrect_nobody_dead";
		}
		/// <summary>
		/// Single-target mode picks the character with the lowest value of the detail attribute and
		/// takes the first one on ties, so values 12, 10, 10 select the second character. A value
		/// of 99 or more is never chosen.
		/// </summary>
		private string modifyAttribute(PartyPart p){
			if ( !affectall ){
				int min = 99;
				PlayerCharacter which = null;
				foreach ( var c in p.character ){
					if ( c.attr(detail) < min ){
						which = c;
						min = c.attr(detail);
					}
				}
				which.attribs[detail].val += modifier;
				return CraftyLocalization.Loca(loctext, which.shortname);
			}
			foreach ( var c in p.character ){
				c.attribs[detail].val += modifier;
			}

			return loctext;
		}
		/// <summary>
		/// Single-target mode removes the first curse of the first cursed character. All mode
		/// advances idx only when no curse was removed, so adjacent curses are both caught.
		/// </summary>
		private string removeCurse(PartyPart p){
			if (! affectall ){
				PlayerCharacter which = null;
				DurableEffect what = null;
				foreach ( var c in p.character ){
					foreach ( var d in c.durableEffect ){
						if ( d.type == DurableEffectBase.Type.curse ){
							which = c;
							what = d;
							break;
						}
					}
					if ( which != null ){
						break;
					}
				}
				which.effect.Remove(what);
				return CraftyLocalization.Loca(loctext, which.shortname);
			}

			foreach ( var c in p.character ){
				for ( int idx = 0; idx < c.effect.Count; ){
					if ( !(c.effect[idx] is DurableEffect) ){
						idx++;
						continue;
					}
					DurableEffect de = c.effect[idx] as DurableEffect;
					if ( de.type == DurableEffectBase.Type.curse ){
						c.effect.RemoveAt(idx);
					}else{
						idx++;
					}
				}
			}

			return loctext;
		}
		/// <summary>
		/// A single DurableEffect object is built, and in all mode that same object is added to
		/// every character's effect list. Timing is set only when duration is not -1.
		/// </summary>
		private string addEffect(PartyPart p, float currenttime){
			var de = new DurableEffect( detail );
			if ( duration != -1 ){
				de.effectStart = currenttime;
				de.effectDuration = duration;
			}
			if ( !affectall ){
				// assume everybody has the effect, try until you find 
				// somebody who hasn't, bot be stupid about it
				PlayerCharacter which;
				bool found = false;
				// Makes at most 50 random picks, which may repeat a character. If every pick
				// already has the effect, the failure key is returned and nothing is added.
				int count = 50;
				do{
					count--;
					which = p.character[ UnityEngine.Random.Range(0, p.character.Count)];
					if ( !which.hasDurableEffect(detail) ){
						found = true;
					}
				}while ( !found  && count > 0 );

				if ( !found ){
					return "failed_effect_everybody_has_" + detail;
				}
				which.effect.Add(de);
				return CraftyLocalization.Loca(loctext, which.shortname);
			}

			foreach ( var c in p.character ){
				c.effect.Add( de );
			}
			return loctext;
		}

		/// <summary>
		/// Always targets one weapon, whatever affectall says: a random unbroken, non-magical
		/// WeaponDefinition item from anyone in the part. The owner's index is kept for the
		/// message.
		/// </summary>
		private string createMagicWeapon(PartyPart p){
			var havethese = new List<ItemSet.ItemEntry>();
			for ( int i = 0; i < p.character.Count; i++ ){
				var pc = p.character[i];
				foreach ( var it in pc.inventory.Values ){
					if ( it != null && it.baseitem is WeaponDefinition && 
					    !it.isBroken && !it.isMagical ){
						var ie = new ItemSet.ItemEntry();
						ie.originpc = i;
						ie.item = it;
						havethese.Add(ie);
					}
				}
			}
			
			var picked = havethese[UnityEngine.Random.Range(0, havethese.Count)];
			picked.item.isMagical = true;
			return CraftyLocalization.Loca(loctext, picked.item.name, p.character[picked.originpc].shortname);
		}

		private string modifyLE(PartyPart p){
			if ( !affectall ){
				var pc = p.character[UnityEngine.Random.Range(0, p.character.Count)];
				// Every affected character gets a separate Dice.roll, and in single mode the
				// rolled amount is passed into the text.
				int amount = Dice.roll(6, 0, modifier);
				pc.attribs["LE"].val += amount;
				return CraftyLocalization.Loca(loctext, pc.shortname, amount);
			}

			foreach ( var pc in p.character ){
				pc.attribs["LE"].val += Dice.roll(6, 0, modifier);
			}
			return loctext;
		}

		/// <summary>
		/// Magicians gain modifier in "analues" and every other caster in "odemarcanum". Single
		/// mode draws the caster at random from the characters with canDoMagic.
		/// </summary>
		private string addAnalys(PartyPart p){
			if ( !affectall ){
				List<PlayerCharacter> havethese = new List<PlayerCharacter>();
				foreach ( var pc in p.character ){
					if ( pc.canDoMagic ){
						havethese.Add(pc);
					}
				}
				var caster = havethese[UnityEngine.Random.Range(0, havethese.Count)];
				if ( caster.klasse.cclass == "magician" ){
					caster.magicskills["analues"].val += modifier;
				}else{
					caster.magicskills["odemarcanum"].val += modifier;
				}
				return CraftyLocalization.Loca(loctext, caster.shortname);
			}

			foreach ( var pc in p.character ){
				if ( pc.canDoMagic ){
					if ( pc.klasse.cclass == "magician" ){
						pc.magicskills["analues"].val += modifier;
					}else{
						pc.magicskills["odemarcanum"].val += modifier;
					}
				}
			}
			return loctext;
		}

		/// <summary>
		/// Ignores affectall: every character is restored to full LE and loses all sickness and
		/// poison effects. idx steps back after RemoveAt so the entry moved into that slot is still
		/// checked.
		/// </summary>
		private string Heal(PartyPart p){
			foreach ( var pc in p.character){
				pc.attribs["cLE"].val = pc.attribs["LE"].val;
				
				for ( int idx = 0; idx < pc.effect.Count; idx++ ){
					Effect e = pc.effect[idx];
					if ( !(e is DurableEffect) ) continue;
					DurableEffect dur = e as DurableEffect;
					if ( dur.type == DurableEffectBase.Type.sickness || dur.type == DurableEffectBase.Type.poison ){
						pc.effect.RemoveAt(idx);
						idx --;
					}
				}
			}
			return loctext;
		}

		/// <summary>
		/// Single mode treats the first character found with a sickness and then strips both
		/// sickness and poison from that character.
		/// </summary>
		private string healSickness(PartyPart p){
			if ( !affectall ){
				PlayerCharacter has = null;
				foreach ( var pc in p.character ){
					foreach ( var dur in pc.durableEffect ){
						if ( dur.type == DurableEffectBase.Type.sickness ){
							has = pc;
							break;
						}
					}
					if ( has != null ) break;
				}

				for ( int idx = 0; idx < has.effect.Count; idx++ ){
					Effect e = has.effect[idx];
					if ( !(e is DurableEffect) ) continue;
					DurableEffect dur = e as DurableEffect;
					if ( dur.type == DurableEffectBase.Type.sickness || dur.type == DurableEffectBase.Type.poison ){
						has.effect.RemoveAt(idx);
						idx --;
					}
				}
				return CraftyLocalization.Loca(loctext, has.shortname);
			}

			foreach ( var pc in p.character){			
				for ( int idx = 0; idx < pc.effect.Count; idx++ ){
					Effect e = pc.effect[idx];
					if ( !(e is DurableEffect) ) continue;
					DurableEffect dur = e as DurableEffect;
					if ( dur.type == DurableEffectBase.Type.sickness || dur.type == DurableEffectBase.Type.poison ){
						pc.effect.RemoveAt(idx);
						idx --;
					}
				}
			}
			return loctext;
		}

		/// <summary>
		/// Single mode repairs one random broken WeaponDefinition item, and all mode repairs every
		/// broken one.
		/// </summary>
		private string repairWeapon(PartyPart p){
			if ( !affectall ){
				var havethese = new List<ItemSet.ItemEntry>();
				for ( int i = 0; i < p.character.Count; i++ ){
					var pc = p.character[i];
					foreach ( var it in pc.inventory.Values ){
						if ( it != null && it.baseitem is WeaponDefinition && 
						    it.isBroken ){
							var ie = new ItemSet.ItemEntry();
							ie.originpc = i;
							ie.item = it;
							havethese.Add(ie);
						}
					}
				}
				
				var picked = havethese[UnityEngine.Random.Range(0, havethese.Count)];
				picked.item.isBroken = false;
				return CraftyLocalization.Loca(loctext, picked.item.name, p.character[picked.originpc].shortname);
			}

			foreach ( var pc in p.character ){
				foreach ( var it in pc.inventory.Values ){
					if ( it != null && it.baseitem is WeaponDefinition && 
					    it.isBroken ){
						it.isBroken = false;
					}
				}
			}
			return loctext;
		}

		/// <summary>
		/// A random character, or every character in all mode, gains modifier in the skill named by
		/// detail.
		/// </summary>
		private string modifySkill(PartyPart p){
			if ( !affectall ){
				var pc = p.character[UnityEngine.Random.Range(0, p.character.Count)];
				pc.skills[detail].val += modifier;
				return CraftyLocalization.Loca(loctext, pc.shortname);
			}
			foreach ( var pc in p.character ){
				pc.skills[detail].val += modifier;
			}
			return loctext;
		}

		/// <summary>
		/// Works like modifySkill but always raises the two fixed skills "tanzen" and "betoeren".
		/// </summary>
		private string modifySkillRahja(PartyPart p){
			if ( !affectall ){
				var pc = p.character[UnityEngine.Random.Range(0, p.character.Count)];
				pc.skills["tanzen"].val += modifier;
				pc.skills["betoeren"].val += modifier;
				return CraftyLocalization.Loca(loctext, pc.shortname);
			}
			foreach ( var pc in p.character ){
				pc.skills["tanzen"].val += modifier;
				pc.skills["betoeren"].val += modifier;
			}
			return loctext;
		}
	}
}
