/*
 * Drives the character screen of a new two-hero party through Run commands (clicks, drags, typed
 * numbers, keys and waits) and checks the heroes' model after each step. Thorn and Alrik read the
 * first two heroes of the active party part, so every test first builds that party with
 * World.NewGameWithParty. The tests cover the inventory (equip, eat, give, delete, stacking and
 * which slot takes what), the skill tab, levelling up, and the rule that a hero who is levelling
 * keeps the screen. Raise does one level-up step for the loops in the level-up test.
 */
using PRIVIVAN.Model;
using UnityEngine;
using Xunit;
using static Start.Program;

namespace Game.Tests
{
	public class CharacterScreenTests
	{
		/// <summary>
		/// Indexes 0 and 1 of the active part's heroes; they only hold after a new game with a
		/// party has been built.
		/// </summary>
		static PlayerCharacter Thorn { get { return MCP.cp.ap.character[0]; } }
		static PlayerCharacter Alrik { get { return MCP.cp.ap.character[1]; } }

		[Fact]
		public void APortraitOpensTheHeroWhoseItemsAreEquippedEatenGivenAndDeleted()
		{
			World.NewGameWithParty();
			// Hunger is set so that eating below can be checked: it drops from 60 to 10.
			Thorn.attribs["hunger"].val = 60;
			Run("click char0");
			Assert.Equal("THORN THE BOLD", CharacterScreen.mInst.header.labelName.text);
			// Tab 4 shows the skill rows, and the fourth row of group100 reads Schwerter.
			Run("click chartab_4");
			Assert.Equal("Schwerter", GameObject.Find("group100").GetComponentsInChildren<OneListingLine>()[3].caption.text);
			Run("click chartab_1");

			// Equipping the item in inventory03 swaps it with the worn weapon: id 2 goes into the
			// weapon slot and id 1 comes back to inventory03.
			Run("click inventory03/item_2");
			Run("click btAction1");
			Assert.Equal(2, Thorn.inventory["weapon"].itemid);
			Assert.Equal(1, Thorn.inventory["inventory03"].itemid);
			// Dragging it back swaps again, and the item's icon is built again under inventory03.
			Run("drag et_weapon/item_2 inventory03");
			Assert.Equal(1, Thorn.inventory["weapon"].itemid);
			Assert.NotNull(GameObject.Find("inventory03/item_2"));

			// Eating from the stack of five in inventory01 leaves four and lowers hunger from 60
			// to 10.
			Run("click inventory01/item_45");
			Run("click btAction1");
			Assert.Equal(4, Thorn.inventory["inventory01"].count);
			Assert.Equal(10, Thorn.attr("hunger"));

			// Dropping on the char1 portrait gives to Alrik: the single item goes at once, while
			// the stack asks how many, and typing 2 leaves 5 - 2 = 3 with Thorn.
			Run("drag inventory06/item_121 char1");
			Run("drag inventory05/item_4 char1");
			Run("type input 2");
			Assert.Null(Thorn.inventory["inventory06"]);
			Assert.Equal(3, Thorn.inventory["inventory05"].count);
			Assert.Contains(Alrik.inventory.Values, i => i != null && i.itemid == 121);
			Assert.Contains(Alrik.inventory.Values, i => i != null && i.itemid == 4 && i.count == 2);

			// btAction3 deletes once confirmOk is clicked, which empties the slot.
			Run("click inventory07/item_9");
			Run("click btAction3");
			Run("click confirmOk");
			Assert.Null(Thorn.inventory["inventory07"]);
			Run("click BtNext");
			Assert.Same(Alrik, CharacterScreen.mInst.playerChar);
		}

		[Fact]
		public void AHeroWithXPForALevelRaisesAttributesSkillsAndSpellsAndTheMusicReturns()
		{
			World.NewGameWithParty();
			Run("click char1");
			// Alrik has no XP yet, so no level-up button is shown.
			Assert.Null(GameObject.Find("levelupBT"));
			// The console is opened, given the awardXP call and closed again; the portrait is
			// clicked once more so the screen shows the new button.
			Run("key ToggleConsole");
			Run("type consolein awardXP(\"test\", 1, 100)");
			Run("key ToggleConsole");
			Run("click char1");
			Run("click levelupBT");
			Assert.Equal(2, Alrik.level);
			// Levelling plays the levelup ambient; the end of the test checks that it goes back to
			// town.
			Assert.Equal("levelup", MusicControl.mInst.currentAmbient);
			Run("click btKL");
			Run("click btHA");
			Run("wait 3");

			// Speere 1 always rises (2W6+1 > 1), and a weapon skill above 0 asks whether AT or PA rises
			foreach (OneListingLine row in CharacterScreen.mInst.skills.GetComponentsInChildren<OneListingLine>())
				if (row.caption.text == "Speere")
					Run("click " + Start.Screen.Name(row.btLevelup.gameObject));
			// choice1 takes the AT side, so pabonus stays 0.
			Run("click choice1");
			Assert.Equal(2, Alrik.weaponskills["speere"].atbonus);
			Assert.Equal(0, Alrik.weaponskills["speere"].pabonus);
			// Raise repeats until no skill raise is left; spells follow the same way, and their
			// tab shows ten tries.
			while (CharScreenLevelup.mInst.levelupinfo.skillUps > 0)
				Raise();
			Run("wait 3");
			Assert.Equal("Noch 10 Versuche", CharacterScreen.mInst.spells.lblTries.text);
			while (CharScreenLevelup.mInst.levelupinfo.spellUps > 0)
				Raise();
			Run("wait 3");

			// Once every raise is spent, the screen leaves level-up mode, the hero has none left,
			// the close button is back and the music returns to town.
			Assert.False(CharacterScreen.mInst.inLevelupMode);
			Assert.False(Alrik.levelupAvailable);
			Assert.NotNull(GameObject.Find("closeButton"));
			Assert.Equal("town", MusicControl.mInst.currentAmbient);
		}

		[Fact]
		public void ARangedSkillShowsTheRangedValueItsPercentageIsOf()
		{
			World.NewGameWithParty();
			Run("click char0");
			Run("click chartab_4");
			foreach (OneListingLine row in CharacterScreen.mInst.skills.GetComponentsInChildren<OneListingLine>())
				if (row.caption.text == "Schusswaffen")
					Run("click " + Start.Screen.Name(row.gameObject));
			// The details show the ranged value and 20 times it as a percentage: a value of 3
			// reads "3 (60%)".
			int fk = Thorn.fkbase + Thorn.weaponskills["schusswaffen"].val;
			Assert.Equal(fk + " (" + fk * 20 + "%)", CharacterScreen.mInst.skills.details.text);
		}

		[Fact]
		public void ASlotTakesOnlyWhatFitsAndAStackFillsUpToItsSize()
		{
			World.NewGameWithParty();
			// An 18-item stack of id 45 is put in inventory08 before the screen opens.
			Item rations = new Item(45);
			rations.count = 18;
			Thorn.inventory["inventory08"] = rations;
			Run("click char0");
			// Neither item fits the equip slot it is dropped on, so both stay where they were and
			// the icon stays in inventory03.
			Run("drag inventory01/item_45 et_weapon");
			Run("drag inventory03/item_2 et_shield");
			Assert.Equal(45, Thorn.inventory["inventory01"].itemid);
			Assert.Equal(2, Thorn.inventory["inventory03"].itemid);
			Assert.NotNull(GameObject.Find("inventory03/item_2"));

			// Merging the 18 onto the stack of five: 5 + 18 = 23, so the target fills to 20, 3
			// stay behind, and both count labels follow.
			Run("drag inventory08/item_45 inventory01");
			Assert.Equal(20, Thorn.inventory["inventory01"].count);
			Assert.Equal(3, Thorn.inventory["inventory08"].count);
			Assert.Equal("20", GameObject.Find("inventory01/item_45").GetComponent<CraftyDDItem>().lblCount.text);
			Assert.Equal("3", GameObject.Find("inventory08/item_45").GetComponent<CraftyDDItem>().lblCount.text);
		}

		[Fact]
		public void ItemsTakenFromThePartyIncludingWornOnesCountAndTakeTheWornToo()
		{
			World.NewGameWithParty();
			Assert.Equal(1, Thorn.inventory["weapon"].itemid);
			// With the last argument true, worn items count as well, so taking one of id 1 empties
			// Thorn's weapon slot.
			MCP.cp.ap.removeInventoryItem(1, 1, true);
			Assert.Null(Thorn.inventory["weapon"]);
		}

		[Fact]
		public void AGiftNeedsRoomAndAStackStaysWhenNoneOfItIsGiven()
		{
			World.NewGameWithParty();
			// Fills Alrik's slots inventory05 to inventory21; D2 pads 5 to "05".
			for (int i = 5; i <= 21; i++)
				Alrik.inventory["inventory" + i.ToString("D2")] = new Item(121);
			Run("click char0");
			// With no free slot the gift is refused, the item stays with Thorn and a message names
			// Alrik.
			Run("drag inventory06/item_121 char1");
			Assert.Equal(121, Thorn.inventory["inventory06"].itemid);
			Assert.Equal("Alrik kann nichts mehr tragen.", GameObject.Find("Messagebox").GetComponent<Messagebox>().text.text);

			// One slot is freed, yet giving 0 of the stack moves nothing: Thorn keeps five, the
			// slot stays empty and the icon stays.
			Alrik.inventory["inventory21"] = null;
			Run("drag inventory05/item_4 char1");
			Run("type input 0");
			Assert.Equal(5, Thorn.inventory["inventory05"].count);
			Assert.Null(Alrik.inventory["inventory21"]);
			Assert.NotNull(GameObject.Find("inventory05/item_4"));
		}

		[Fact]
		public void TheItemPopupOffersWhatTheItemAllowsAndNothingToAHeroWhoCannotAct()
		{
			World.NewGameWithParty();
			// With no uses left, the item in inventory02 offers no action button.
			Thorn.inventory["inventory02"].uses = 0;
			Run("click char0");
			Run("click inventory02/item_8");
			Assert.Null(GameObject.Find("btAction1"));
			Run("click inventory04/item_3");
			Assert.Equal("inv_itemequip", GameObject.Find("btAction1").GetComponent<UILabel>().text);
			// btAction3 on a stack asks for a number, and removing 5 leaves 15.
			Run("click btAction3");
			Run("type input 5");
			Assert.Equal(15, Thorn.inventory["inventory04"].count);

			// An unconscious hero is refused: the stack stays at five and a message says that
			// Thorn can do nothing.
			Thorn.addDurableEffect("unconscious", true);
			Run("click inventory01/item_45");
			Run("click btAction1");
			Assert.Equal(5, Thorn.inventory["inventory01"].count);
			Assert.Equal("Thorn kann nichts tun.", GameObject.Find("Messagebox").GetComponent<Messagebox>().text.text);
		}

		[Fact]
		public void WhileAHeroLevelsUpTheScreenKeepsHim()
		{
			World.NewGameWithParty();
			Thorn.awardXP("test", 100);
			Run("click char0");
			Run("click levelupBT");
			// While Thorn levels up, neither the arrow key nor Alrik's portrait switches heroes,
			// the close button is hidden and tab 4's collider is off.
			Run("key RightArrow");
			Run("click char1");
			Assert.Same(Thorn, CharacterScreen.mInst.playerChar);
			Assert.Null(GameObject.Find("closeButton"));
			Assert.False(GameObject.Find("chartab_4").GetComponent<Collider>().enabled);
		}

		/// <summary>
		/// Takes one raise step; when a second choice is offered, such as a weapon skill's AT or
		/// PA, it picks choice2.
		/// </summary>
		static void Raise()
		{
			Run("click btLevelup");
			if (GameObject.Find("choice2") != null)
				Run("click choice2");
		}
	}
}
