/*
 * Runs a two-step spell picker through MultiChoiceBox, holding all state in static fields that
 * each call to choose rebuilds. choose rejects characters without magic, groups the usable spells
 * by category and shows the categories. Picking one leads to chooseSpell, which lists that
 * category's spells, and picking a spell hands its internal name to the stored callback. The back
 * button returns from the spell list to the categories.
 */
using System.Collections.Generic;
using PRIVIVAN.Model;
using PRIVIVAN;

public class SpellSelection {
		private struct SpellEntry {
			public string name;
			public string elid;
			public int count;
			
			public SpellEntry(string n, string id, int cnt) {
				this.name = n;
				this.elid = id;
				this.count = cnt;
			}
		}
	
		public delegate void spellChoice(string spellid);
		
		/// <summary>
		/// Fixed set of spell group ids; spellsAvail gets exactly these keys, and each id also
		/// forms the localization key "text_"+id for its category name.
		/// </summary>
		private static int[] categoryList = { 192, 193,194,195,196,197,198,199,200,201,202,203 };
	
		private static spellChoice cb;
		private static PlayerCharacter pc;
		private static bool battle;
		private static int category;
		private static Dictionary<int, List<string>> spellsAvail;
		private static List<SpellEntry> catChoice;
		private static List<SpellEntry> spChoice;
		
		public static void choose(PlayerCharacter pl, spellChoice callback, bool isBattle = false) {
			pc = pl;
			if (!pc.canDoMagic) throw new RPGException("text_nomagic");
			cb = callback;
			battle = isBattle;
			fillSpellsAvail();
			chooseCategory();
		}
		
		private static void fillSpellsAvail() {
			spellsAvail = new Dictionary<int, List<string>>(categoryList.Length);
			for (int i=0; i < categoryList.Length; ++i) {
				spellsAvail.Add( categoryList[i], new List<string>());
			}
			foreach(MagicSkill ms in pc.magicskills.Values) {
				MagicSkillType t = ms.type as MagicSkillType;
				if (t.isbattle == battle && ms.val >= -5) {
					try {
						// Trial call with 0: a spell whose executor throws RPGException is left
						// out of the list rather than aborting the selection.
						t.executor(0,pc);
					} catch (RPGException) {
						continue;
					}
					spellsAvail[t.groupid].Add(t.getLoca()+" ("+ms.val+")");
				}
			}
		}
				
		private static void chooseCategory() {
			CraftyLocalization l = CraftyLocalization.instance;
			catChoice = new List<SpellEntry>(spellsAvail.Count);
			foreach(int i in spellsAvail.Keys) {
				// Empty categories are skipped, so catChoice positions match the shown choice
				// indices, not categoryList positions; elid holds the group id as text.
				if (spellsAvail[i].Count>0) catChoice.Add(new SpellEntry(l.Get("text_"+i), i.ToString(), spellsAvail[i].Count ));
			}
			string[] names = new string[catChoice.Count];
			string[] comments = new string[catChoice.Count];
			for (int i=0; i< names.Length; ++i) {
				names[i]=catChoice[i].name;
				comments[i]=catChoice[i].count.ToString();
			}
			MultiChoiceBox.show(pc.longname, "text_whichspellgroup", names, comments, chooseSpell);
			MultiChoiceBox.setTooltipCallback( onCatTooltip );
		}
		
		private static string onCatTooltip(int selid) {
			return spellsAvail[System.Convert.ToInt32(catChoice[selid].elid)].JoinToString("\n");
		}
		
		private static void chooseSpell(int groupid) {
			// Applies the same battle, value and executor filters as fillSpellsAvail, so this list
			// matches the count shown for the category.
			category = System.Convert.ToInt32(catChoice[groupid].elid);
			spChoice = new List<SpellEntry>();
			foreach(MagicSkill ms in pc.magicskills.Values) {
				MagicSkillType t = ms.type as MagicSkillType;
				if (t.groupid != category) continue;
				if (t.isbattle == battle && ms.val >= -5) {
					try {
						t.executor(0,pc);
					} catch (RPGException) {
						continue;
					}
					spChoice.Add(new SpellEntry(t.getLoca(), t.intname, ms.val));
				}
			}
			string[] names = new string[spChoice.Count];
			string[] comments = new string[spChoice.Count];
			for (int i=0; i< names.Length; ++i) {
				names[i]=spChoice[i].name;
				comments[i]=spChoice[i].count.ToString();
			}
			MultiChoiceBox.show(pc.longname, "text_whichspell", names, comments, selectSpell);
			MultiChoiceBox.displayBackButton(cancelSpell);
			MultiChoiceBox.setTooltipCallback( onSpellTooltip );
		}
		
		private static string onSpellTooltip(int selid) {
			string result;
			MagicSkill ms = pc.magicskills[ spChoice[selid].elid ];
			result = ms.type.getCheck() +
				string.Format("\n{0}: {1}\n",  CraftyLocalization.LocaAttrib(ms.type.attrib1), pc.attr(ms.type.attrib1) );
			// Each distinct attribute is printed once: with attributes A, A, B the tooltip shows A
			// and then B.
			if (ms.type.attrib2 != ms.type.attrib1) {
				result += string.Format("{0}: {1}\n",  CraftyLocalization.LocaAttrib(ms.type.attrib2), pc.attr(ms.type.attrib2) );
			}
			if (ms.type.attrib3 != ms.type.attrib1 && ms.type.attrib3 != ms.type.attrib2) {
				result += string.Format("{0}: {1}\n",  CraftyLocalization.LocaAttrib(ms.type.attrib3), pc.attr(ms.type.attrib3) );
			}
			return result;
		}
		
		private static void cancelSpell(bool isBack) {
			if (isBack) chooseCategory();
		}
		
		private static void selectSpell(int which) {
			// elid is the spell's intname, the same key onSpellTooltip uses for pc.magicskills.
			cb(spChoice[which].elid);
		}
		
	}
