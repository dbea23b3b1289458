using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Serialization;
using PRIVIVAN.Model;
using Xunit;

namespace Game.Tests
{
	public class SaveTests
	{
		/// <summary>
		/// xUnit builds a new instance for each test, so the world is loaded before every one.
		/// </summary>
		public SaveTests() { World.Load(); }

		/// <summary>
		/// Empty slots hold null, so only filled slots are counted.
		/// </summary>
		static int ItemCount(PlayerCharacter pc)
		{
			int n = 0;
			foreach (Item i in pc.inventory.Values)
				if (i != null)
					n++;
			return n;
		}

		[Fact]
		public void SavedPartyKeepsCharactersItemsMoneyAndTime()
		{
			Party party = World.party = new Party();
			party.currentTime = 110.5f;
			party.partypart.Add(new PartyPart());
			party.addCharacter(World.Hero("viking", "Hjalf"));
			party.addCharacter(World.Hero("magician", "Ragna"));
			party.ap.changeWealth(-150);
			party.ap.addToInventory(new Item(121));
			party.journey = new Journey(true, TravelRoute.repo["thorwal-prem"], "thorwal", 0.25f);
			int items = ItemCount(party.ap.character[0]);
			int ropes = party.ap.getItemCount(121);
			int money = party.ap.totalWealth;

			string file = PRIVIVAN.Model.GlobalSettings.SavegamePath + "test.privivan1save";
			// The XML round trip sits between doSave and doLoad; the assertions check the party
			// only after both have run.
			party.doSave();
			XmlSerializer xs = new XmlSerializer(typeof(Party));
			using (FileStream fs = File.Create(file))
				xs.Serialize(fs, party);
			Party back;
			using (FileStream fs = File.OpenRead(file))
				back = World.party = (Party)xs.Deserialize(fs);
			back.doLoad();

			Assert.Equal(new[] { "Hjalf", "Ragna" }, back.ap.character.ConvertAll(c => c.shortname));
			Assert.Equal(items, ItemCount(back.ap.character[0]));
			Assert.Equal(ropes, back.ap.getItemCount(121));
			Assert.Equal(money, back.ap.totalWealth);
			Assert.Equal(110.5f, back.currentTime);
			Assert.Equal("thorwal-prem", back.journey.route.name);
			Assert.Equal(0.25f, back.journey.percOnRoute);
		}

		[Fact]
		public void ADataItemGoesThroughARuntimeFormatter()
		{
			DataContractSerializer dcs = new DataContractSerializer(typeof(PRIVIVAN.DataItem<int>));
			MemoryStream ms = new MemoryStream();
			dcs.WriteObject(ms, new PRIVIVAN.DataItem<int>("gold", 42));
			// The stream is rewound, or ReadObject would start at its end.
			ms.Position = 0;
			PRIVIVAN.DataItem<int> back = (PRIVIVAN.DataItem<int>)dcs.ReadObject(ms);
			Assert.Equal("gold", back.Key);
			Assert.Equal(42, back.Value);
		}

		[Fact]
		public void ASaveThatCannotBeOpenedIsLeftOutOfTheLoadList()
		{
			World.NewGameWithParty();
			foreach (string f in Directory.GetFiles(GlobalSettings.SavegamePath))
				File.Delete(f);
			MCP.mInst.SaveGame("locked");
			MCP.mInst.SaveGame("open");
			try {
				// FileShare.None holds the file open exclusively, so the load list cannot open it.
				// The using block releases it before the finally block deletes it.
				using (new FileStream(GlobalSettings.SavegamePath + "locked.privivan1save", FileMode.Open, FileAccess.ReadWrite, FileShare.None)) {
					World.Run("key Escape", "click btLoad");
					Assert.Equal(new[] { "open" }, SaveLoadControl.i.content.GetComponentsInChildren<SaveGameEntry>().Select(r => r.entryname.text));
				}
			} finally {
				File.Delete(GlobalSettings.SavegamePath + "locked.privivan1save");
				File.Delete(GlobalSettings.SavegamePath + "open.privivan1save");
			}
		}

		[Fact]
		public void HeroOfAClassIsSavedAndLoadedAsTheCharacterScreensDo()
		{
			World.party = new Party();
			PlayerCharacter pc = World.Hero("magician", "Thorke");
			pc.saveCharacter();

			PlayerCharacter back;
			// The file name is the hero's short name in lower case.
			using (FileStream fs = File.OpenRead(GlobalSettings.CharacterPath + "thorke.privivan1char"))
				back = (PlayerCharacter)new XmlSerializer(typeof(PlayerCharacter)).Deserialize(XmlReader.Create(fs));
			back.doLoad();

			Assert.Equal("magician", back.klasse.id);
			Assert.Equal(pc.klasse.school, back.klasse.school);
			Assert.Equal(pc.skills.Count, back.skills.Count);
			Assert.Equal(pc.weaponskills["schwerter"].atbonus, back.weaponskills["schwerter"].atbonus);
			Assert.Equal(pc.magicskills["balsam"].val, back.magicskills["balsam"].val);
			Assert.Equal(ItemCount(pc), ItemCount(back));
			// The loaded hero's current value cAE must equal the saved hero's AE.
			Assert.Equal(pc.attribs["AE"].val, back.attribs["cAE"].val);
		}
	}
}
