/*
 * Tests for the temple's character generator and for the party list of saved heroes, driven by
 * scripted clicks, typing, drags and waits passed to Run. Each test starts from World.NewGame or
 * World.Load and then reads the results from game singletons such as MCP.cp.ap, from the generator
 * component, or from the XML files written to GlobalSettings.CharacterPath. Generator opens the
 * generator and Roll fills its cells. Row and Portrait turn a hero's name into the object name
 * that Run can click or drag. File counts on disk are compared before and after, so the tests rely
 * on saves landing in that folder.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using PRIVIVAN.Model;
using UnityEngine;
using Xunit;
using static Game.Tests.World;

namespace Game.Tests
{
	/// <summary>
	/// Heroes at the temple: the character generator, and the party gathered from saved heroes.
	/// </summary>
	public class HeroesTests
	{
		/// <summary>
		/// Each generator test starts here: a new game, then the temple and its menu entry that
		/// opens the generator, so no rolled values carry over from an earlier test.
		/// </summary>
		static CharacterGenerator Generator()
		{
			World.NewGame();
			Run("click tempel_9");
			Run("click menu_41");
			return GameObject.Find("CharacterGenerator").GetComponent<CharacterGenerator>();
		}

		/// <summary>
		/// The text of the current message box, which tests compare with game texts or with text
		/// keys.
		/// </summary>
		static string Message() { return GameObject.Find("Messagebox").GetComponent<Messagebox>().text.text; }

		/// <summary>
		/// One roll of all fourteen cells: each roll goes to the cell whose class need it meets, else
		/// to the first free cell without a need.
		/// </summary>
		static void Roll(CharacterGenerator cg)
		{
			Run("click btRoll");
			// Positive cells are filled before negative ones. Within a group, each click on a cell
			// gives it the value that rollResult shows at that moment.
			foreach (oneEntry[] cells in new[] { cg.positiveVals, cg.negativeVals }) {
				List<oneEntry> left = cells.ToList();
				while (left.Count > 0) {
					// The roll is read again on each pass, from the part of the label after the
					// colon, so every cell gets the value shown just before it is clicked.
					int roll = int.Parse(cg.rollResult.text.Split(':')[1]);
					// The order of preference is a cell whose prereq the roll meets, then any cell
					// with no prereq, then the first cell left. When ismin is true the roll must
					// be at least val, otherwise at most val. For example, a roll of 13 goes to a
					// cell needing at least 12 before it goes to a free cell.
					oneEntry cell = left.FirstOrDefault(e => e.prereq != null && (e.prereq.ismin ? roll >= e.prereq.val : roll <= e.prereq.val))
						?? left.FirstOrDefault(e => e.prereq == null) ?? left[0];
					// Removing the chosen cell shrinks the list, so the loop ends after every cell
					// has been clicked exactly once.
					left.Remove(cell);
					Run("click " + cell.name);
				}
			}
		}

		[Fact]
		public void AMagicianIsRolledNamedGivenASchoolAndSaved()
		{
			CharacterGenerator cg = Generator();
			Run("click classDD");
			// The second class entry, which the assertions below expect to be the magician.
			Run("click classDD_1");
			Run("type shortName Alrik");
			Run("type longName Alrik vom Berg");
			Run("click BtNext");
			Roll(cg);
			// a reroll makes a new hero, who keeps the portrait shown
			for (int i = 0; i < 50 && (i == 0 || !cg.btSave.isEnabled); i++)
				Roll(cg);
			// The file list is taken before saving so the new file can be found by difference;
			// Single fails if the save wrote no file or more than one.
			string[] before = Directory.GetFiles(GlobalSettings.CharacterPath);
			// The portrait is read before saving, to check that the saved hero keeps the one that
			// was shown.
			string portrait = cg.charImage.mainTexture.name + ".png";
			Run("click btSave");
			Run("click choice2");

			string file = Directory.GetFiles(GlobalSettings.CharacterPath).Except(before).Single();
			PlayerCharacter pc;
			using (FileStream fs = File.OpenRead(file))
				pc = (PlayerCharacter)new XmlSerializer(typeof(PlayerCharacter)).Deserialize(fs);
			Assert.Equal("Alrik vom Berg", pc.longname);
			Assert.Equal("magician", pc.klasse.id);
			Assert.Equal(195, pc.klasse.school);
			Assert.True(pc.attr("KL") >= 12 && pc.attr("AG") <= 5);
			// A freshly created hero starts with current LE equal to its maximum LE.
			Assert.Equal(pc.attr("LE"), pc.attr("cLE"));
			Assert.Equal(portrait, pc.charpic);
			Assert.Equal("Alrik ist gespeichert.", Message());
			// After saving, the generator's first positive label is empty again.
			Assert.Equal(string.Empty, cg.positiveVals[0].lblValue.text);
		}

		[Fact]
		public void AGenderToggleRenamesTheClassesButKeepsATypedName()
		{
			CharacterGenerator cg = Generator();
			Run("type shortName Zordan");
			Run("click btGender");

			// The gender suffix is taken from the toggle's label key, so the test holds whichever
			// gender the toggle lands on.
			string g = cg.btGender.targetLabel.text == "chartext_female" ? "f" : "m";
			// The class dropdown entries are text keys built from the class id and that gender
			// suffix.
			Assert.Equal(new[] { "class_viking_" + g, "class_magician_" + g }, cg.classDD.items);
			Assert.Equal("Zordan", cg.shortName.text);
		}

		/// <summary>
		/// Raising: one positive and two negatives by one, a positive past 13 or a negative past 7
		/// refused. Lowering: two negatives and one positive by one, a negative under 2 or a
		/// positive under 8 refused. A refusal leaves the value and waits for another cell. One
		/// exchange a roll.
		/// </summary>
		[Fact]
		public void AnExchangeMovesThreeValuesAndRefusesOnesPastTheLimits()
		{
			CharacterGenerator cg = Generator();
			oneEntry[] pos = cg.positiveVals, neg = cg.negativeVals;
			oneEntry top = null, low = null, mid = null, worst = null, best = null;
			oneEntry[] others = null;
			// Rerolls up to 100 times until positives hold a 13, an 8 and a value between them,
			// and negatives hold a 7, a 2 and at least two values between them. It then stores
			// those cells in the captured locals. If no roll matches, the First calls throw and
			// the test fails.
			void RollForTheLimits()
			{
				for (int i = 0; i < 100; i++) {
					Roll(cg);
					if (pos.Any(e => e.cVal == 13) && pos.Any(e => e.cVal == 8) && pos.Any(e => e.cVal > 8 && e.cVal < 13)
						&& neg.Any(e => e.cVal == 7) && neg.Any(e => e.cVal == 2) && neg.Count(e => e.cVal > 2 && e.cVal < 7) >= 2)
						break;
				}
				top = pos.First(e => e.cVal == 13); low = pos.First(e => e.cVal == 8); mid = pos.First(e => e.cVal > 8 && e.cVal < 13);
				worst = neg.First(e => e.cVal == 7); best = neg.First(e => e.cVal == 2);
				others = neg.Where(e => e.cVal > 2 && e.cVal < 7).Take(2).ToArray();
			}
			RollForTheLimits();
			// Values taken before the exchange, for the expected results. For example mid 10 and
			// others 4 and 5 should become 11, 5 and 6.
			int m = mid.cVal, o0 = others[0].cVal, o1 = others[1].cVal;

			// Raising order: top at 13 is refused, mid is raised, worst at 7 is refused, then two
			// other negatives are raised.
			Run("click btExchange");
			Run("click " + top.name);
			Assert.Equal("chartext_posmax", Message());
			Run("click " + mid.name);
			Run("click " + worst.name);
			Assert.Equal("chartext_negmax", Message());
			Run("click " + others[0].name);
			// The button is already disabled while the exchange is still in progress.
			Assert.False(cg.btExchange.isEnabled);
			Run("click " + others[1].name);
			Assert.Equal(new[] { 13, 7, m + 1, o0 + 1, o1 + 1 }, new[] { top.cVal, worst.cVal, mid.cVal, others[0].cVal, others[1].cVal });
			Assert.False(cg.btExchange.isEnabled);

			// Rerolling picks new cells, because the old ones may no longer hold the limit values.
			RollForTheLimits();
			o0 = others[0].cVal;
			o1 = others[1].cVal;
			Run("click btExchange");
			Run("click " + best.name);
			Assert.Equal("chartext_negmin", Message());
			Run("click " + others[0].name);
			Run("click " + others[1].name);
			Run("click " + low.name);
			Assert.Equal("chartext_posmin", Message());
			Run("click " + top.name);
			// Lowering leaves best at 2 and low at 8, and takes top from 13 to 12.
			Assert.Equal(new[] { 2, 8, 12, o0 - 1, o1 - 1 }, new[] { best.cVal, low.cVal, top.cVal, others[0].cVal, others[1].cVal });
			Assert.False(cg.btExchange.isEnabled);
		}

		/// <summary>
		/// The shortnames of the active party, in party order.
		/// </summary>
		static string[] Party() { return MCP.cp.ap.character.Select(pc => pc.shortname).ToArray(); }

		/// <summary>
		/// The list row of a saved hero by the name the screen gives it, or null when not listed.
		/// </summary>
		static string Row(string longname)
		{
			// The row is found among the list table's children by the hero's longname, and
			// Start.Screen.Name gives the object name that a click command can use.
			oneLoadableChar row = CharLoadScreen.mInst.tbl.GetComponentsInChildren<oneLoadableChar>().FirstOrDefault(r => r.pchar.longname == longname);
			return row == null ? null : Start.Screen.Name(row.gameObject);
		}

		static CharacterView Portrait(string shortname)
		{
			// Single fails unless exactly one view shows the hero; views without a basechar are
			// skipped.
			return DDCharacters.charViewList.Single(cv => cv.basechar != null && cv.basechar.shortname == shortname);
		}

		[Fact]
		public void AClassWithAMinimumAndAMaximumForOneAttributeStillLoads()
		{
			World.Load();
			System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
			doc.Load(GlobalSettings.DataFilePath("classdefinition.xml"));
			System.Xml.XmlNode prereq = doc.SelectSingleNode("//class[id='viking']/prereq");
			// Appends a max of 18 for KK to the viking's prereq node. The assertions show that KK
			// stays a single key and that its value stays 12, not 18.
			prereq.InnerXml += "<max attrib=\"KK\">18</max>";
			CharacterClass viking = new CharacterClass(prereq.ParentNode);
			Assert.Equal(new[] { "AG", "KK" }, viking.prerequisites.Keys.OrderBy(k => k));
			Assert.Equal(12, viking.prerequisites["KK"].val);
		}

		[Fact]
		public void SavedHeroesJoinThePartyAtTheTempleMoveAndLeaveIt()
		{
			World.NewGame();
			// World.Hero gives each hero a longname ending in "the Bold", which Row looks up
			// below.
			World.Hero("viking", "Sven").saveCharacter();
			World.Hero("magician", "Yrsa").saveCharacter();
			Run("click tempel_9");
			Run("click menu_19");
			Run("click " + Row("Sven the Bold"));
			Run("click " + Row("Yrsa the Bold"));
			Assert.Equal(new[] { "Sven", "Yrsa" }, Party());
			// A hero who has joined is no longer listed.
			Assert.Null(Row("Sven the Bold"));
			Assert.Equal("YRSA", Portrait("Yrsa").cname.text);

			// Dragging Yrsa's portrait onto Sven's swaps their places in the party; the wait lets
			// the portraits move before their x positions are compared.
			Run("drag " + Portrait("Yrsa").name + " " + Portrait("Sven").name);
			Run("wait 1");
			Assert.Equal(new[] { "Yrsa", "Sven" }, Party());
			Assert.True(Portrait("Yrsa").transform.localPosition.x < Portrait("Sven").transform.localPosition.x);

			// The file count is taken before removal: removing with cancel must leave it
			// unchanged, while removing with OK adds one file.
			int files = Directory.GetFiles(GlobalSettings.CharacterPath).Length;
			CharacterView slot = Portrait("Yrsa");
			slot.basechar.awardXP("test", 100);
			slot.updateView();
			// The remove button's name ends with the suffix that follows the first four characters
			// of the slot's name.
			Run("click remove" + slot.name.Substring(4));
			Run("click confirmCancel");
			Assert.Equal(new[] { "Sven" }, Party());
			Assert.False(slot.statDisplay[0].gameObject.activeInHierarchy);
			// Yrsa is listed again after removal, and on rejoining she goes to the end of the
			// party.
			Run("click " + Row("Yrsa the Bold"));
			Run("wait 1");
			Assert.Equal(new[] { "Sven", "Yrsa" }, Party());
			Assert.True(Portrait("Sven").transform.localPosition.x < Portrait("Yrsa").transform.localPosition.x);
			Assert.Equal(files, Directory.GetFiles(GlobalSettings.CharacterPath).Length);
			Run("click remove" + Portrait("Sven").name.Substring(4));
			Run("click confirmOk");
			Assert.Equal(new[] { "Yrsa" }, Party());
			Assert.Equal(files + 1, Directory.GetFiles(GlobalSettings.CharacterPath).Length);

			Run("click btCloseList");
			Assert.False(CharLoadScreen.mInst.visible);
			Assert.False(Portrait("Yrsa").peMode.activeSelf);
		}

		[Fact]
		public void APartyOfSixTakesNoSeventhHero()
		{
			World.NewGame();
			for (int i = 0; i < 6; i++)
				DDCharacters.AddCharacter(World.Hero("viking", "Six" + i));
			World.Hero("viking", "Seventh").saveCharacter();
			Run("click tempel_9");
			Run("click menu_19");
			Run("click " + Row("Seventh the Bold"));

			Assert.Equal(6, MCP.cp.ap.character.Count);
			Assert.Equal("Maximale Partygröße", Message());
			// The refused hero stays listed, so it can still join later.
			Assert.NotNull(Row("Seventh the Bold"));
		}
	}
}
