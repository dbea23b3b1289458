using PRIVIVAN.Model;
using UnityEngine;
using Xunit;
using static Start.Program;

namespace Game.Tests
{
	public class CharacterScreenTests
	{
		static PlayerCharacter Thorn { get { return MCP.cp.ap.character[0]; } }
		static PlayerCharacter Alrik { get { return MCP.cp.ap.character[1]; } }

		[Fact]
		public void APortraitOpensTheHeroWhoseItemsAreEquippedEatenGivenAndDeleted()
		{
			World.NewGameWithParty();
			Thorn.attribs["hunger"].val = 60;
			Run("click char0");
			Assert.Equal("THORN THE BOLD", CharacterScreen.mInst.header.labelName.text);
			Run("click chartab_4");
			Assert.Equal("Schwerter", GameObject.Find("group100").GetComponentsInChildren<OneListingLine>()[3].caption.text);
			Run("click chartab_1");

			Run("click inventory03/item_2");
			Run("click btAction1");
			Assert.Equal(2, Thorn.inventory["weapon"].itemid);
			Assert.Equal(1, Thorn.inventory["inventory03"].itemid);
			Run("drag et_weapon/item_2 inventory03");
			Assert.Equal(1, Thorn.inventory["weapon"].itemid);
			Assert.NotNull(GameObject.Find("inventory03/item_2"));

			Run("click inventory01/item_45");
			Run("click btAction1");
			Assert.Equal(4, Thorn.inventory["inventory01"].count);
			Assert.Equal(10, Thorn.attr("hunger"));

			Run("drag inventory06/item_121 char1");
			Run("drag inventory05/item_4 char1");
			Run("type input 2");
			Assert.Null(Thorn.inventory["inventory06"]);
			Assert.Equal(3, Thorn.inventory["inventory05"].count);
			Assert.Contains(Alrik.inventory.Values, i => i != null && i.itemid == 121);
			Assert.Contains(Alrik.inventory.Values, i => i != null && i.itemid == 4 && i.count == 2);

			Run("click inventory07/item_9");
			Run("click btAction3");
			Run("click btYes");
			Assert.Null(Thorn.inventory["inventory07"]);
			Run("click BtNext");
			Assert.Same(Alrik, CharacterScreen.mInst.playerChar);
		}

		[Fact]
		public void AHeroWithXPForALevelRaisesAttributesSkillsAndSpellsAndTheMusicReturns()
		{
			World.NewGameWithParty();
			Run("click char1");
			Assert.Null(GameObject.Find("levelupBT"));
			Run("key ToggleConsole");
			Run("type consolein awardXP(\"test\", 1, 100)");
			Run("key ToggleConsole");
			Run("click char1");
			Run("click levelupBT");
			Assert.Equal(2, Alrik.level);
			Assert.Equal("levelup", MusicControl.mInst.currentAmbient);
			Run("click btKL");
			Run("click btHA");
			Run("wait 3");

			// Speere 1 always rises (2W6+1 > 1), and a weapon skill above 0 asks whether AT or PA rises
			Run("click Speere/btLevelup");
			Run("click choice1");
			Assert.Equal(2, Alrik.weaponskills["speere"].atbonus);
			Assert.Equal(0, Alrik.weaponskills["speere"].pabonus);
			while (CharScreenLevelup.mInst.levelupinfo.skillUps > 0)
				Raise();
			Run("wait 3");
			Assert.Equal("Noch 10 Versuche", CharacterScreen.mInst.spells.lblTries.text);
			while (CharScreenLevelup.mInst.levelupinfo.spellUps > 0)
				Raise();
			Run("wait 3");

			Assert.False(CharacterScreen.mInst.inLevelupMode);
			Assert.False(Alrik.levelupAvailable);
			Assert.NotNull(GameObject.Find("closeButton"));
			Assert.Equal("town", MusicControl.mInst.currentAmbient);
		}

		static void Raise()
		{
			Run("click btLevelup");
			if (GameObject.Find("choice2") != null)
				Run("click choice2");
		}
	}
}
