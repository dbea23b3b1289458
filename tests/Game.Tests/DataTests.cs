/*
 * Checks the game data: that each data file loads, that dot decimals read the same under a comma
 * culture, how an effect reads its mods from an XmlReader, and how DebugDumper walks objects. The
 * constructor loads the world, and xUnit builds a new instance for each test, so every test starts
 * from freshly loaded data.
 */
using System.Collections;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using DebugTools;
using PRIVIVAN;
using PRIVIVAN.Model;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class DataTests
	{
		public DataTests() { World.Load(); }

		[Fact]
		public void EveryDataFileLoadsTheMinimalWorld()
		{
			Assert.True(ItemDefinition.repo.ContainsKey(254));
			Assert.True(ItemDefinition.repo.ContainsKey(GlobalSettings.camp.rationItemid));
			Assert.True(CharacterClass.repo.ContainsKey("viking"));
			Assert.True(CharacterClass.repo["magician"].candomagic);
			Assert.Equal(2, NPCDefinition.repo.Count);
			Assert.StartsWith("camp", GlobalFight.getRandomFight("camp").name);
			Assert.True(GlobalFight.repo.ContainsKey("route_ambush"));
			Assert.Equal(3, TraderData.market.Count);
			Assert.NotEmpty(WonderDefinition.repo);
			Assert.NotEmpty(BuildingEvent.repo["thorwal"]);
			Assert.Equal(33, SkillDefinition.skills.Count);
			Assert.True(SkillDefinition.magicskills.ContainsKey("foramen"));
			Assert.Equal(DurableEffectBase.Type.poison, DurableEffect.repo["spinnengift"].type);
			Assert.NotEmpty(QuestDefinition.quest);
			Assert.Equal(RouteType.land, TravelRoute.repo["thorwal-prem"].type);
			Assert.Equal(RouteType.sea, TravelRoute.repo["thorwal-prem-sea"].type);
			// An unknown key comes back unchanged.
			Assert.Equal("unbekannter_text", CraftyLocalization.Loca("unbekannter_text"));
		}

		[Fact]
		public void DotDecimalsOfTheDataReadAlikeUnderACommaCulture()
		{
			string town = Path.GetTempFileName();
			// A copy of thorwal.xml with one building's coordinates turned into decimals, so the
			// town loader has to parse them too.
			File.WriteAllText(town, File.ReadAllText(GlobalSettings.DataFilePath("thorwal.xml")).Replace("x=\"-3\" y=\"32\"", "x=\"-3.5\" y=\"32.25\""));
			XmlDocument route = new XmlDocument();
			route.LoadXml("<route name=\"thorwal-prem\" distance=\"40.5\"/>");
			// de-DE writes 0.5 as 0,5; the asserts check that the data's dot decimals still read
			// right.
			CultureInfo.CurrentCulture = new CultureInfo("de-DE");
			try {
				GlobalSettings.load();
				Assert.Equal(103.375f, GlobalSettings.time.starttime);
				Assert.Equal(0.5f, GlobalSettings.harbor.ships[0].costpermile);
				Assert.Equal(40.5f, new TravelRoute(route.DocumentElement).distance);
				Towndefinition td = new Towndefinition();
				td.load(town);
				Assert.Equal("hafen", td.bld[new Vector2(-3.5f, 32.25f)].type);
			} finally {
				// Restoring the culture and reloading the settings keeps later tests from seeing
				// values parsed under de-DE; the temp file is then removed.
				CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
				GlobalSettings.load();
				File.Delete(town);
			}
		}

		[Fact]
		public void AnEffectReadsEachModInARow()
		{
			XmlReaderSettings settings = new XmlReaderSettings { IgnoreWhitespace = true };
			using (XmlReader rd = XmlReader.Create(GlobalSettings.DataFilePath("effects.xml"), settings)) {
				// Skips effects until the one named betrunken; the loop body is empty, so the
				// reader is left on that element.
				while (rd.ReadToFollowing("effect") && rd.GetAttribute("intname") != "betrunken") { }
				GenericEffect drunk = new GenericEffect(rd);
				// The keys are sorted so the comparison does not hang on the dictionary's order.
				Assert.Equal(new[] { "GE", "IN", "KL" }, drunk.mods.Keys.OrderBy(k => k));
				Assert.Equal(-1, drunk.mods["IN"]);
				// the reader stands on the next effect
				Assert.Equal("healattempt", rd.GetAttribute("intname"));
			}
		}

		/// <summary>
		/// The child points back to root, so the dumper has to stop at parent links instead of
		/// going round the cycle.
		/// </summary>
		class Node
		{
			public string name;
			public Node parent;
			public Node[] children;
		}

		/// <summary>
		/// The indexer is marked enumerable, so the dumper lists the cells 4 and 7 under the
		/// indexer's default name, Item.
		/// </summary>
		class Row : IEnumerable
		{
			int[] cells = { 4, 7 };
			[DumpMember(IsEnumerable = true)]
			public int this[int i] { get { return cells[i]; } }
			public IEnumerator GetEnumerator() { return cells.GetEnumerator(); }
		}

		[Fact]
		public void TheDebugDumperEndsAtParentLinksAndEnumeratesAMarkedIndexer()
		{
			Node root = new Node { name = "root" };
			root.children = new[] { new Node { name = "child", parent = root } };
			string dump = DebugDumper.Dump(root, "root");
			Assert.Contains("root : children : [0] : name", dump);
			Assert.Contains("root : children : [0] : parent : name", dump);

			Assert.Equal(new[] { "row : Item : [0]  = 4", "row : Item : [1]  = 7" }, DebugDumper.DumpList(new Row(), "row"));
		}
	}
}
