/*
 * Tests for the services of the town's houses: healer, temple, tavern and hostel. Enter starts a
 * new game with a party, leaves the temple, walks up the street while holding Vertical for a given
 * number of frames, and clicks the house. The tests read prices from the question or dialog texts
 * with Price and check the party's totalWealth against them. The god's grace and building states
 * are read from MCP.cp. Where a roll decides the outcome, UnityEngine.Random.seed is set just
 * before the click that rolls.
 */
using System.Linq;
using System.Text.RegularExpressions;
using PRIVIVAN;
using PRIVIVAN.Model;
using UnityEngine;
using Xunit;
using static Game.Tests.World;

namespace Game.Tests
{
	/// <summary>
	/// The services of thorwal's houses: healer, temple, tavern and hostel, from the start.
	/// </summary>
	public class HousesTests
	{
		/// <summary>
		/// A new game with a party that leaves the temple, walks up the street for frames and enters
		/// the house.
		/// </summary>
		static PartyPart Enter(string house, int frames)
		{
			World.NewGameWithParty();
			// The frames count sets how far the party walks, so each house is entered with its own
			// count. A count of 0 re-enters the temple that the party has just left.
			Run("click tempel_9", "wait 2", "click menu_57", "wait 6", "hold Vertical 1 " + frames, "frames " + frames, "click " + house, "wait 2");
			return MCP.cp.ap;
		}

		static PlayerCharacter Hero(int i) { return MCP.cp.ap.character[i]; }
		static string Message() { return GameObject.Find("Messagebox").GetComponent<Messagebox>().text.text; }
		static string Question() { return GameObject.Find("Confirmbox").GetComponent<Confirmbox>().text.text; }
		/// <summary>
		/// The first number before " Heller" in a text. If nothing matches, the group is empty and
		/// int.Parse throws.
		/// </summary>
		static int Price(string text) { return int.Parse(Regex.Match(text, @"(\d+) Heller").Groups[1].Value); }

		static BuildingState State(string id)
		{
			// Building state is kept per town and building id; val1, val2 and time are compared
			// directly.
			return MCP.cp.getBuildingState("thorwal", id);
		}

		[Fact]
		public void HealerHealsWoundsForThePriceAsked()
		{
			PartyPart party = Enter("heiler_8", 180);
			// Taking 7 from current LE makes a wound for the healer to treat.
			Hero(0).attribs["cLE"].val -= 7;
			int money = party.totalWealth;

			Run("click menu_27", "click char0");
			// The price is read from the question before confirming, then compared with the drop
			// in wealth.
			int price = Price(Question());
			Run("click confirmOk");

			Assert.Equal(Hero(0).attr("LE"), Hero(0).attr("cLE"));
			Assert.Equal(money - price, party.totalWealth);
			Assert.Equal("Thorn ist geheilt.", Message());
		}

		[Fact]
		public void HealerCuresOnARollUnderHisPriceFactorOrFailsAtHalfPriceAndTellsWhoHasNothingToHeal()
		{
			PartyPart party = Enter("heiler_8", 180);
			Hero(0).addDurableEffect("wundfieber");
			int money = party.totalWealth;
			Run("click menu_26", "click char0");
			int price = Price(Question());
			// the healer's chance is his price factor, here about 0.93: a roll of 0.25 heals
			UnityEngine.Random.seed = 1;
			Run("click confirmOk");
			Assert.False(Hero(0).hasDurableEffect("wundfieber"));
			Assert.Equal(money - price, party.totalWealth);
			Assert.Equal("Thorn ist geheilt.", Message());

			// a roll of 0.95 fails the poison's cure at half the price
			Hero(0).addDurableEffect("spinnengift");
			money = party.totalWealth;
			Run("click closeMessageBox", "click menu_25", "click char0");
			price = Price(Question());
			UnityEngine.Random.seed = 10;
			Run("click confirmOk");
			Assert.True(Hero(0).hasDurableEffect("spinnengift"));
			// A failed cure charges half the price with integer division, so a price of 25 costs
			// 12.
			Assert.Equal(money - price / 2, party.totalWealth);
			Assert.Equal("Die Behandlung schlägt fehl.", Message());

			// The second hero has no wound and no poison, so each menu answers with a message
			// instead of a price.
			foreach (string menu in new[] { "menu_27", "menu_25" }) {
				Run("click closeMessageBox", "click " + menu, "click char1");
				Assert.StartsWith("Alrik ist nicht", Message());
			}
		}

		[Fact]
		public void HealerAsksForMoreThanThePartyHasAndHealsNothing()
		{
			PartyPart party = Enter("heiler_8", 180);
			Hero(0).addDurableEffect("spinnengift");
			foreach (PlayerCharacter pc in party.character)
				pc.attribs["Geld"].val = 0;

			Run("click menu_25", "click char0", "click confirmOk");

			Assert.StartsWith("Das kostet", Message());
			Assert.EndsWith("ihr habt nur 0 Heller.", Message());
			Assert.True(Hero(0).hasDurableEffect("spinnengift"));
		}

		[Fact]
		public void TempleTakesDonationsAndItsGodHealsThePartyForTheGrace()
		{
			PartyPart party = Enter("tempel_9", 0);
			GeneralState grace = MCP.cp.getGodState(GodChoice.Swafnir);
			Hero(1).attribs["cLE"].val = 1;

			Run("click menu_13", "type input 3", "click closeMessageBox");
			// Donating 3 raises the god's grace to 3, and wealth is 300 afterwards.
			Assert.Equal(3, grace.val);
			Assert.Equal(300, party.totalWealth);

			Run("click menu_37");
			Assert.Equal("Swafnir heilt die Wunden eurer Gruppe.", Message());
			Assert.Equal(Hero(1).attr("LE"), Hero(1).attr("cLE"));
			// Healing uses up all the grace, so the next prayer is not heard and LE stays at 1.
			Assert.Equal(0, grace.val);

			Hero(1).attribs["cLE"].val = 1;
			Run("click closeMessageBox", "click menu_37");
			Assert.Equal("Die Götter erhören euer Gebet nicht.", Message());
			Assert.Equal(1, Hero(1).attr("cLE"));
		}

		[Fact]
		public void TempleGrantsNoMiracleThatFitsNobodyAndTakesNoDonationFromThePoor()
		{
			PartyPart party = Enter("tempel_9", 0);
			GeneralState grace = MCP.cp.getGodState(GodChoice.Swafnir);
			// Even with grace, a prayer with nobody wounded is refused and the grace is kept.
			grace.val = 3;
			Run("click menu_37");
			Assert.Equal("Die Götter erhören euer Gebet nicht.", Message());
			Assert.Equal(3, grace.val);

			Hero(0).attribs["Geld"].val = 100;
			Hero(1).attribs["Geld"].val = 99;
			Run("click closeMessageBox", "click menu_13");
			Assert.Equal("text_notenoughmoney_short", Message());
			// The two heroes hold 199 together, and the refused donation leaves that sum
			// untouched.
			Assert.Equal(199, party.totalWealth);
		}

		[Fact]
		public void PhexsTempleRepairsABrokenWeaponForTheGrace()
		{
			World.NewGameWithParty();
			Run("click tempel_9", "wait 2", "click menu_57", "wait 6");
			// Setting the temple's god on its component and re-entering lets the menu act for
			// Phex.
			GameObject.Find("tempel_9").GetComponent<Temple>().templeGod = GodChoice.Phex;
			Run("click tempel_9", "wait 2");
			MCP.cp.getGodState(GodChoice.Phex).val = 10;
			Hero(0).inventory["weapon"].isBroken = true;

			Run("click menu_37");
			Assert.False(Hero(0).inventory["weapon"].isBroken);
			Assert.NotEqual("", Message());
			// The repair costs all 10 grace.
			Assert.Equal(0, MCP.cp.getGodState(GodChoice.Phex).val);
		}

		[Fact]
		public void APaymentSplitOverThreeHeroesTakesThePriceAndNoMore()
		{
			World.NewGameWithParty();
			DDCharacters.AddCharacter(World.Hero("viking", "Sven"));
			Run("frames 5");
			Hero(0).attribs["Geld"].val = 17;
			Hero(1).attribs["Geld"].val = 110;
			// 17 + 110 + 241 = 368 in total; taking 50 through the console must leave 318.
			Hero(2).attribs["Geld"].val = 241;
			Console("changeWealth(-50)");
			Assert.Equal(368 - 50, MCP.cp.ap.totalWealth);
		}

		[Fact]
		public void TempleKeepsAnEmptyPartyInside()
		{
			World.NewGame();
			Run("click tempel_9", "wait 2", "click menu_57", "wait 6");

			Assert.Equal("text_temple_cantleaveempty", Message());
			// With no party, leaving the temple is refused and the temple controller stays
			// current.
			Assert.IsType<TempleController>(MCP.mInst.currentControl);
		}

		[Fact]
		public void TavernServesFoodAndDrinkAndPaysForADance()
		{
			PartyPart party = Enter("taverne_10", 240);
			foreach (PlayerCharacter pc in party.character) {
				// Raising hunger and thirst gives the meal something to clear.
				pc.modifyHunger(50);
				pc.modifyThirst(50);
			}
			int money = party.totalWealth;

			Run("click menu_58", "click choice1");
			// The price is taken from the dialog text shown after ordering.
			Assert.Equal(money - Price(GameObject.Find("Dialog").GetComponent<Dialog>()._text.text), party.totalWealth);
			Run("click choice1", "click choice2", "click choice1", "click choice5");
			Assert.True(party.character.All(pc => pc.attr("hunger") == 0 && pc.attr("thirst") == 0));

			// The party leaves, re-enters and picks the first entertainment choice, with Thorn as
			// the performer.
			Run("wait 6", "click taverne_10", "wait 2", "click menu_51", "click prefabSinglechoice(Clone)#1");
			money = party.totalWealth;
			float time = MCP.currentTime;
			Run("click char0", "wait 8");
			// The performance advances the game time by one hour, compared to two decimals.
			Assert.Equal(1f / 24, MCP.currentTime - time, 2);
			Assert.Contains("Thorn tanzt", Message());
			// Wealth rises by the stated sum only if the message says something was earned.
			Assert.Equal(money + (Message().Contains("verdient") ? Price(Message()) : 0), party.totalWealth);
		}

		[Fact]
		public void TavernKeepsItsFillForTheDayAndThrowsOutACheat()
		{
			Enter("taverne_10", 240);
			// val1 holds the tavern's fill; a round adds GlobalSettings.tavern.roundfill2 to it.
			int fill = State("tavern_10").val1;

			Run("click menu_58", "click choice3");
			// back to the counter, from the round or from those it made drunk
			Run(GameObject.Find("choice2") ? "click choice2" : "click choice1", "click choice5", "wait 6");
			Assert.Equal(fill + GlobalSettings.tavern.roundfill2, State("tavern_10").val1); // door 10: price class 2

			// Choosing the second entertainment sets val2 to 1 and leaves no current controller,
			// so the party is out of the house.
			Run("click taverne_10", "wait 2", "click menu_51", "click prefabSinglechoice(Clone)#2", "click char0", "wait 8", "click closeMessageBox", "wait 6");
			Assert.Equal(1, State("tavern_10").val2);
			Assert.Null(MCP.mInst.currentControl);
		}

		[Fact]
		public void TavernMusicIsRolledOnTheAttributesItsFlyoverNames()
		{
			Enter("taverne_10", 240);
			Hero(0).skills["musizieren"].val = 0;
			Hero(0).attribs["CH"].val = 0;
			// Musicianship and CH are zeroed while KL, IN and FF are set high, so success can only
			// come from those three attributes; the seed fixes the roll.
			Hero(0).attribs["KL"].val = Hero(0).attribs["IN"].val = Hero(0).attribs["FF"].val = 20;
			UnityEngine.Random.seed = 1;
			Run("click menu_51", "click prefabSinglechoice(Clone)#3", "click char0", "wait 8");
			Assert.StartsWith("Thorn spielt auf und verdient", Message());
		}

		[Fact]
		public void HostelNewsGivesATownTipOnceTheQuestTipIsKnown()
		{
			Enter("herberge_11", 300);
			Run("click menu_58", "click choice2", "click choice2", "click menu_58", "click choice2");
			// The news text shown must contain the localized town tip.
			Assert.Contains(CraftyLocalization.Loca("thorwal_9"), GameObject.Find("_text").GetComponent<UILabel>().text);
		}

		[Fact]
		public void HostelFeedsThePartyRentsARoomAndLeadsToIt()
		{
			PartyPart party = Enter("herberge_11", 300);
			foreach (PlayerCharacter pc in party.character)
				pc.modifyHunger(50);
			int money = party.totalWealth;

			Run("click menu_22");
			int meal = Price(Question());
			Run("click confirmOk", "click closeMessageBox");
			Assert.Equal(money - meal, party.totalWealth);
			Assert.True(party.character.All(pc => pc.attr("hunger") == 0));

			Run("click menu_23", "click prefabSinglechoice(Clone)#2", "click closeMessageBox", "click menu_34");
			// Two rooms at getRoomCost(1, 3) each are charged on top of the meal.
			Assert.Equal(money - meal - 2 * GlobalSettings.hostel.getRoomCost(1, 3), party.totalWealth);
			// The rental runs until the current dateFraction plus 1 plus eleven oneHour units,
			// compared to three decimals.
			Assert.Equal(MCP.cp.ctime.dateFraction + 1f + PRIVIVANTime.oneHour * 11f, State("hostel_11").time.timestamp, 3);
			// Going to the room leaves the hostel for the camp controller.
			Assert.IsType<CampController>(MCP.mInst.currentControl);
		}

		[Fact]
		public void HostelChargesTheMoodPriceItListsAndRentsAgainWhileRented()
		{
			PartyPart party = Enter("herberge_11", 300);
			Run("click menu_58", "click choice2", "click choice1");
			// Room prices are read from the listed choices: the third is taken as the suite and
			// the first as the dormitory.
			MultiChoiceBoxChoice[] rooms = MultiChoiceBox.mInst.choiceGrid.GetComponentsInChildren<MultiChoiceBoxChoice>();
			int suite = Price(rooms[2].lblValue.text), dormitory = Price(rooms[0].lblValue.text);
			int money = party.totalWealth;

			Run("click prefabSinglechoice(Clone)#3", "click closeMessageBox");
			Assert.Equal(money - 2 * suite, party.totalWealth);
			Run("click menu_23", "click prefabSinglechoice(Clone)#1", "click closeMessageBox");
			Assert.Equal(money - 2 * suite - 2 * dormitory, party.totalWealth);
			// After renting the first room over the suite, the hostel's val1 is 0.
			Assert.Equal(0, State("hostel_11").val1);
		}

		[Fact]
		public void HostelRentsNoRoomToThePoorAndKeepsAnUnrentedRoomShut()
		{
			PartyPart party = Enter("herberge_11", 300);
			foreach (PlayerCharacter pc in party.character)
				pc.attribs["Geld"].val = 0;

			Run("click menu_34");
			// Without a rented room, menu_34 keeps the party in the hostel.
			Assert.IsType<HostelController>(MCP.mInst.currentControl);
			Run("click menu_23", "click prefabSinglechoice(Clone)#1");
			Assert.StartsWith("Das kostet", Message());
			// After the refused rental, the room button is disabled.
			Assert.True(GameObject.Find("menu_34").GetComponent<CraftyMenuButton>().disabled);
		}
	}
}
