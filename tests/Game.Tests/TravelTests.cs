/*
 * Sends the party from Thorwal to Prem over land and sea and checks the journey, its stops, camps,
 * time and weather. Each test starts a game with a party and clicks the signpost or harbour;
 * SetOff then pushes the random fight's checks beyond any time reached, and TravelOn keeps the
 * journey moving while refilling the heroes' AU. Journey, clock and camp state are read from the
 * shared MCP object between steps. Console types a line into the game console and closes it again.
 */
using System;
using System.Text.RegularExpressions;
using PRIVIVAN.Model;
using UnityEngine;
using Xunit;
using static Game.Tests.World;

namespace Game.Tests
{
	public class TravelTests
	{
		static T One<T>() where T : UnityEngine.Object
		{
			// Returns the first object of the type that the engine finds in the scene.
			return (T)UnityEngine.Object.FindObjectOfType(typeof(T));
		}

		static PlayerCharacter Hero(int i)
		{
			return MCP.cp.ap.character[i];
		}

		/// <summary>
		/// Travels on, going on at each stop and reading each message, until done. The heroes keep
		/// their AU (whose end forces a camp, tested on its own), whatever the weather's pace.
		/// </summary>
		static void TravelOn(Func<bool> done)
		{
			// The loop stops after 300 turns so a journey that never ends fails instead of
			// hanging.
			for (int i = 0; !done(); i++) {
				Assert.True(i < 300, "the journey got stuck");
				foreach (PlayerCharacter pc in MCP.cp.ap.character)
					pc.attribs["cAU"].val = pc.attr("AU");
				Run("wait 1");
				// done is checked again after the wait, so a stop that ended the journey is not
				// clicked through.
				if (done())
					return;
				if (GameObject.Find("choice2") != null)
					Run("click choice2");
				if (One<Messagebox>().visible)
					Run("key Escape");
			}
		}

		/// <summary>
		/// The journey these clicks begin; the route's random fight is left out.
		/// </summary>
		static Journey SetOff(params string[] lines)
		{
			Run(lines);
			// Both times set to the float maximum keep the random checks from ever being reached.
			MCP.cp.journey.nextRandomCheck = MCP.cp.journey.nextRandomTime = float.MaxValue;
			return MCP.cp.journey;
		}

		static void StandBy(string building)
		{
			Signpost s = GameObject.Find(building).GetComponent<Signpost>();
			// The party is put at the building's start position, which brings it within reach of
			// the click.
			MCP.mInst.placePlayerAt(new LocationState { coords = s.getStartPos(false) }, true);
		}

		static void Console(string line)
		{
			Run("key ToggleConsole", "type consolein " + line, "key ToggleConsole");
		}

		[Fact]
		public void LandJourneyFromThorwalMeetsTheHostelAndArrivesAtPremsSignpost()
		{
			World.NewGameWithParty();
			float start = MCP.currentTime;
			Run("click wegweiser_1");
			Assert.IsType<MapView>(MCP.mInst.currentLocation);
			Assert.True(GameObject.Find("tv_prem").GetComponent<MapTownView>().landtarget);
			// The first click turns forced march on, which the journey and the map label show.
			Journey j = SetOff("click tv_prem", "click btForcedMarch");
			Assert.Equal(TimeController.Mode.landtravel, TimeController.timeMode);
			Assert.True(j.forcedmarch);
			Assert.Contains("maptext_forcedmarch", MCP.mInst.locationLabel.text);
			Run("click btForcedMarch");

			Run("wait 10");
			// Ten waits on the road already lower the current AU.
			Assert.True(Hero(0).attr("cAU") < Hero(0).attr("AU"));
			TravelOn(() => j.currentevent != null && j.currentevent.type == "hostel");
			Assert.Equal("Am Weg liegt eine Schenke.", One<Dialog>()._text.text);
			Run("click choice1");
			Assert.IsType<HostelController>(MCP.mInst.currentControl);
			// The hostel is left, and the first choice goes on with the journey.
			Run("click menu_57", "wait 6", "click choice1");
			TravelOn(() => MCP.cp.journey == null);
			Run("wait 2");

			Assert.Equal("prem", MCP.mInst.currentLocation.intname);
			Assert.Equal("Prem", MCP.mInst.locationLabel.text);
			Vector3 signpost = GameObject.Find("wegweiser_1").GetComponent<Signpost>().getStartPos(false);
			Assert.True((MCP.cp.ap.loc.coords - signpost).magnitude < 0.01f);
			// The journey to Prem takes more than eight hours of game time.
			Assert.True(MCP.currentTime - start > 8 * PRIVIVANTime.oneHour);
		}

		[Fact]
		public void TheRoutesRandomFightBreaksTheJourneyOnce()
		{
			World.NewGameWithParty();
			Run("click wegweiser_1", "click tv_prem");
			Journey j = MCP.cp.journey;
			// the day's roll until it brings the encounter, which then comes at once
			while (j.nextRandomTime > j.nextRandomCheck) {
				j.nextRandomCheck = MCP.currentTime;
				Run("frames 1");
			}
			// Setting the encounter to now makes it start at the next update.
			j.nextRandomTime = MCP.currentTime;
			// Exactly one random event is handled, so the fight breaks the journey once.
			Assert.Single(Regex.Matches(Logged("wait 2"), "HandleEvent: event, , random"));
			Assert.True(MCP.cp.inBattle);
			// the battle holds the journey and the clock
			float at = j.percOnRoute, t = MCP.currentTime;
			Run("wait 2");
			Assert.Equal(at, j.percOnRoute);
			Assert.Equal(t, MCP.currentTime);
		}

		[Fact]
		public void SeaPassageIsBookedAndPaidAndSailsOnPastAStopToPremsHarbour()
		{
			World.NewGameWithParty();
			StandBy("hafen_2");
			int wealth = MCP.cp.ap.totalWealth;
			Run("click hafen_2", "click tv_prem");
			// The expected fare comes from the harbour's price for the sea route, and the confirm
			// box shows it.
			int price = new Harbor("thorwal").getShipCost("thorwal-prem-sea");
			Assert.Contains(CraftyLocalization.LocaPrice(price), One<Confirmbox>().text.text);
			Run("click confirmOk");
			Assert.Equal(wealth - price, MCP.cp.ap.totalWealth);
			Assert.Equal(TimeController.Mode.seatravel, TimeController.timeMode);

			// the storm half way stops the ship, which then sails on
			Journey j = MCP.cp.journey;
			// Moving to 45% puts the ship just before the storm at half way; travel goes on past
			// 55%.
			j.percOnRoute = 0.45f;
			TravelOn(() => j.percOnRoute > 0.55f);
			Assert.Equal("movingSea", MCP.mInst.map.mapmode);
			// Jumping to 95% shortens the rest of the voyage.
			j.percOnRoute = 0.95f;
			TravelOn(() => MCP.cp.journey == null);
			Run("wait 2");
			Assert.Equal("prem", MCP.mInst.currentLocation.intname);
			Vector3 harbour = GameObject.Find("hafen_2").GetComponent<Signpost>().getStartPos(false);
			Assert.True((MCP.cp.ap.loc.coords - harbour).magnitude < 0.01f);
		}

		[Fact]
		public void PassageDearerThanThePartysMoneyIsRefused()
		{
			World.NewGameWithParty();
			// Two heroes with 5 each hold 10 in all, too little for the passage.
			Hero(0).attribs["Geld"].val = Hero(1).attribs["Geld"].val = 5;
			StandBy("hafen_2");
			Run("click hafen_2", "click tv_prem", "click confirmOk");
			Assert.Null(MCP.cp.journey);
			Assert.Equal(10, MCP.cp.ap.totalWealth);
			Assert.StartsWith("Das kostet", One<Messagebox>().text.text);
		}

		[Fact]
		public void PauseGoesOnOrTurnsRoundHome()
		{
			World.NewGameWithParty();
			Journey j = SetOff("click wegweiser_1", "click tv_prem");
			// In the pause the first choice goes on, so the route's share rises; the second turns
			// round.
			Run("wait 3", "click btPause", "click choice1", "wait 2");
			float at = j.percOnRoute;
			Run("wait 2");
			Assert.True(j.percOnRoute > at);
			Run("click btPause", "click choice2", "wait 2");
			// Turning back sets travelDir to −1 and the share falls again, staying within 0.05 of
			// where it turned.
			Assert.True(j.percOnRoute < at + 0.05f && j.travelDir == -1);
			TravelOn(() => MCP.cp.journey == null);
			Assert.Equal("thorwal", MCP.mInst.currentLocation.intname);
		}

		[Fact]
		public void JourneySetByAScriptOnTheMapGoesOn()
		{
			World.NewGameWithParty();
			SetOff("click wegweiser_1", "click tv_prem");
			// The script puts the journey at half way on the land route, moving forwards and not
			// paused.
			Console("setJourneyState({route: 'thorwal-prem', dir: true, pos: 0.5, pause: false});");
			Run("wait 2");
			Assert.Equal("movingLand", MCP.mInst.map.mapmode);
			Assert.True(MCP.cp.journey.percOnRoute > 0.5f);
		}

		[Fact]
		public void TheNightSuggestsACampAndNoAuLeftForcesOne()
		{
			World.NewGameWithParty();
			Journey j = SetOff("click wegweiser_1", "click tv_prem");
			// Passing into the evening lets the night bring the camp suggestion, which choice2
			// declines.
			Console("passTime('evening', 10);");
			Run("wait 65");
			Assert.Equal("camp_suggest", j.breakReason);
			Run("click choice2");
			// With no AU left, the next break forces a camp, opened by a click on the main panel.
			Hero(0).attribs["cAU"].val = 0;
			Run("wait 8");
			Assert.Equal("camp_force", j.breakReason);
			Run("click pnlMain");
			Assert.IsType<CampController>(MCP.mInst.currentControl);
		}

		[Fact]
		public void CampOnTheRoadKeepsWatchSearchesHerbsAndSleepsBackOntoTheRoad()
		{
			World.NewGameWithParty();
			// attackProb is set through reflection to 0, so no attack interrupts the camp.
			typeof(GlobalSettings.CampSettings).GetProperty("attackProb").SetValue(GlobalSettings.camp, 0);
			SetOff("click wegweiser_1", "click tv_prem");
			Run("wait 8", "click btPause", "click choice3");
			Assert.IsType<CampController>(MCP.mInst.currentControl);
			// All three watches go to Thorn, each stored as −2.
			Run("click menu_19", "click char0", "click char0", "click char0");
			Assert.Equal(new int[] { -2, -2, -2 }, MCP.cp.guardlist);
			// Alrik searches for herbs for one hour, eight waits long.
			Run("click menu_16", "click char1", "type input 1", "wait 8");
			Assert.StartsWith("Alrik findet", One<Messagebox>().text.text);
			// the camp holds the time again once the message is read
			Run("key Escape");
			float t = MCP.currentTime;
			Run("wait 2");
			Assert.Equal(t, MCP.currentTime);
			// each hero has one duty
			Run("click menu_17", "click char1");
			Assert.Equal("camp_justoneoption", One<Messagebox>().text.text);

			int au = Hero(0).attr("cAU");
			float slept = MCP.currentTime;
			// An eight-hour sleep lasts 56 waits, fills every hero's AU and ends the camp; choice1
			// then goes on with the journey.
			Run("key Escape", "click menu_49", "type input 8", "wait 56");
			Assert.True(MCP.currentTime - slept > 7.9f * PRIVIVANTime.oneHour);
			Assert.True(au < Hero(0).attr("AU") && Hero(0).attr("cAU") == Hero(0).attr("AU"));
			Assert.Null(MCP.mInst.currentControl);
			Run("click choice1");
			Assert.Equal("movingLand", MCP.mInst.map.mapmode);
		}

		[Fact]
		public void HerbsAreFoundOnlyOnAJourneyAndOfTheRoadsTerrain()
		{
			World.NewGameWithParty();
			PlayerCharacter thorn = Hero(0);
			// High attributes and skills give Thorn good odds, so no herbs in the camp outside a
			// journey comes from where it stands, not from a poor roll.
			thorn.attribs["KL"].val = thorn.attribs["IN"].val = thorn.attribs["FF"].val = 20;
			thorn.skills["pflanzenk"].val = thorn.skills["wildnisleben"].val = 15;
			int items = thorn.inventory.Count;
			UnityEngine.Random.seed = 1;
			MCP.ActivateInsideSceneNoco("rest_nature");
			Run("click menu_16", "click char0", "type input 1", "wait 8");
			Assert.Equal("Thorn findet keine Kräuter.", One<Messagebox>().text.text);

			Run("key Escape", "click menu_57", "wait 6");
			Journey j = SetOff("click wegweiser_1", "click tv_prem");
			// Half way the route runs through forest, where the search finds herbs of that
			// terrain.
			j.percOnRoute = 0.5f;
			UnityEngine.Random.seed = 1;
			Run("click btPause", "click choice3", "click menu_16", "click char0", "type input 5", "wait 32");
			Assert.StartsWith("Thorn findet", One<Messagebox>().text.text);
			// the forest on this stretch grows only herb 61
			Assert.Contains(thorn.inventory.Values, it => it != null && it.baseitem.id == 61);
			Assert.DoesNotContain(thorn.inventory.Values, it => it != null && it.baseitem.id == 60);
		}

		[Fact]
		public void MeditationTurnsLifeIntoAstralEnergy()
		{
			World.NewGameWithParty();
			PlayerCharacter alrik = Hero(1);
			// Alrik lacks 4 AE; meditating with 3 LE turns them into 3 AE, leaving him 1 short and
			// 3 LE lower.
			alrik.attribs["cAE"].val = alrik.attr("AE") - 4;
			int le = alrik.attr("cLE");
			Run("click menu_23", "click menu_52", "click char1", "send MultiChoiceBox OnClick 1", "type input 3", "wait 14");
			Assert.Equal(alrik.attr("AE") - 1, alrik.attr("cAE"));
			Assert.Equal(le - 3, alrik.attr("cLE"));
		}

		[Fact]
		public void TheLastWatchTakenAgainPutsItsGuardsOnDuty()
		{
			World.NewGameWithParty();
			// The stored list is the last watch, which the confirm takes again and puts hero 0 on
			// guard.
			MCP.cp.guardlist = new int[] { -2, -2, -2 };
			Run("click menu_23", "click menu_19", "click confirmOk");
			Assert.Equal("guard", Hero(0).campDuty);
		}

		[Fact]
		public void SleepWhereAFightLurksEndsInTheCampAmbush()
		{
			World.NewGameWithParty();
			SetOff("click wegweiser_1", "click tv_prem");
			Run("click btPause", "click choice3");
			// The forced camp fight replaces the chance of an attack in this camp.
			MCP.cp.journey.currentevent.forcecampfight = "camp_ambush";
			// the watch falls to Thorn, whose check (its skills named by the camp) wakes 0 to 2
			Run("click menu_19", "click char0", "click char0", "click char0");
			Run("click menu_49", "type input 2", "wait 14");
			// the battle takes the party; the camp is neither regenerated nor left
			Assert.IsType<CampController>(MCP.mInst.currentControl);
			Assert.InRange(GlobalFight.repo["camp_ambush"].awakechars, 0, 2);
			Assert.Equal("camp_ambush", MCP.mInst.battle.data.name);
		}

		[Fact]
		public void TheScriptOfACampFightRunsAfterItAndNotAfterTheNextSleep()
		{
			World.NewGameWithParty();
			// The camp's attack chance is set to 0 and restored in finally, since GlobalSettings
			// is shared by later tests.
			System.Reflection.PropertyInfo attackProb = typeof(GlobalSettings.CampSettings).GetProperty("attackProb");
			int prob = GlobalSettings.camp.attackProb;
			attackProb.SetValue(GlobalSettings.camp, 0);
			try {
				SetOff("click wegweiser_1", "click tv_prem");
				Run("click btPause", "click choice3");
				// thorwal's fight, whose script tells the result
				RouteEvent ev = MCP.cp.journey.currentevent;
				ev.forcecampfight = "thorwal_fight";
				Run("click menu_49", "type input 2", "wait 14");
				// The forced fight is cleared before the battle ends, so the next sleep brings
				// none.
				ev.forcecampfight = string.Empty;
				MCP.mInst.battle.debugCloseBattle();
				// Closing the battle, its loot and its confirm runs the fight's script, whose
				// message begins with "Kampf: ".
				Run("click closeMessageBox", "click BtCloseLoot", "click confirmOk");
				Assert.StartsWith("Kampf: ", Message());

				// The party goes on, pauses and camps again; sleeping then must end the camp
				// without the old script's message.
				Run("key Escape", "wait 6", "click choice1", "wait 2", "click btPause", "click choice3");
				Assert.IsType<CampController>(MCP.mInst.currentControl);
				Run("click menu_49", "type input 2", "wait 24");
				Assert.Null(MCP.mInst.currentControl);
				Assert.Null(Message());
			} finally {
				attackProb.SetValue(GlobalSettings.camp, prob);
			}
		}

		[Fact]
		public void ClockRunsInTownFasterOnTheRoadAndTheWeatherReachesTheSky()
		{
			World.NewGameWithParty();
			float t = MCP.currentTime;
			Run("wait 60");
			// In town 60 waits make about one hour.
			Assert.InRange(MCP.currentTime - t, 0.95f * PRIVIVANTime.oneHour, 1.05f * PRIVIVANTime.oneHour);
			Assert.Equal(MCP.cp.weather.uwsValue, ((TownView)MCP.mInst.currentLocation).usws.weatherForecaster);
			Run("send Clock OnTooltip 1");
			Assert.Equal(MCP.cTime.time, One<UICraftyTooltip>().headline.text);
			Assert.Equal(MCP.cTime.date, One<UICraftyTooltip>().text.text);

			SetOff("click wegweiser_1", "click tv_prem");
			t = MCP.currentTime;
			Run("wait 6");
			// On the road 6 waits make about one hour, ten times the town's pace.
			Assert.InRange(MCP.currentTime - t, 0.95f * PRIVIVANTime.oneHour, 1.1f * PRIVIVANTime.oneHour);
			Assert.Contains(CraftyLocalization.Loca(MCP.cp.weather.getWeatherDesc()), MCP.mInst.locationLabel.text);
		}

		[Fact]
		public void HungerAndThirstGrowTheirEffectsComeAndGoAndEffectsRunOut()
		{
			World.NewGameWithParty();
			PlayerCharacter thorn = Hero(0);
			thorn.attribs["hunger"].val = 45;
			thorn.attribs["thirst"].val = 95;
			// Removing the waterskin from its slot leaves Thorn nothing to drink.
			thorn.inventory[thorn.getWithItemeffect("drink", "modifyattr", "thirst")] = null;
			// The drunk effect starts now, so nine hours of night let it run out.
			thorn.addDurableEffect("betrunken").effectStart = MCP.currentTime;
			Console("passTime('night', 9);");
			Run("wait 60");
			Assert.True(thorn.attr("hunger") < 45, "a ration is eaten");
			Assert.True(thorn.hasDurableEffect("eff_thirst"));
			Assert.False(thorn.hasDurableEffect("betrunken"));
			Assert.Contains("Thorn verdurstet fast", One<Messagebox>().text.text);
			// Quenching the thirst also takes the thirst effect away.
			thorn.modifyThirst(-100);
			Assert.False(thorn.hasDurableEffect("eff_thirst"));
		}

		[Fact]
		public void AThirstyHeroDrinksFromHisWaterskin()
		{
			World.NewGameWithParty();
			PlayerCharacter thorn = Hero(0);
			Item skin = thorn.inventory[thorn.getWithItemeffect("drink", "modifyattr", "thirst")];
			Console("setThirst(95)");
			Console("passTime('x', 9)");
			Run("wait 30");
			// The waterskin is drunk from on its own, ending with three uses left, and the thirst
			// drops below 50.
			Assert.Equal(3, skin.uses);
			Assert.True(thorn.attr("thirst") < 50);
			Assert.False(thorn.hasDurableEffect("eff_thirst"));
		}

		[Fact]
		public void TimePassedTwiceInACampIsHeldAgainAfterwards()
		{
			World.NewGameWithParty();
			Run("click menu_23");
			// Two passTime calls in one line must not leave the clock running once both are over.
			Console("passTime('a', 1); passTime('b', 1);");
			Run("wait 10");
			float t = MCP.currentTime;
			Run("wait 5");
			Assert.Equal(t, MCP.currentTime);
		}
	}
}
