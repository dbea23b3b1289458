/*
 * Plays scenes in the town of Thorwal through World's command runner and checks buildings,
 * traders, the blacksmith, the market, UI widgets and the town's script. Most tests begin with
 * InTown, which seeds the random numbers and leaves the temple, so the party always starts from
 * the same place. Walk then moves it along the street, because a building reacts to a click only
 * within reach. Wealth and Message read the shared game state after each step, and PassHours moves
 * the clock through the console.
 */
using System.Linq;
using PRIVIVAN.Model;
using UnityEngine;
using Xunit;
using static Game.Tests.World;

namespace Game.Tests
{
	public class TownTests
	{
		/// <summary>
		/// A new game with a viking and a magician, who walk once they have left the temple.
		/// </summary>
		static void InTown()
		{
			// The fixed seed makes every random roll repeat from run to run.
			UnityEngine.Random.seed = 1;
			World.NewGameWithParty();
			Run("click tempel_9");
			Run("click menu_57");
			Run("wait 6");
		}

		/// <summary>
		/// Along the street (4 units a second), until the party's place is taken.
		/// </summary>
		static void Walk(int units)
		{
			// At 4 units a second and 30 frames a second, 8 units are held for 60 frames; integer
			// division rounds down, so 1 unit gives 7 frames.
			int frames = System.Math.Abs(units) * 30 / 4;
			// The sign of units picks the direction forwards or back along the axis; 0 units holds
			// the axis at 0 for no frames.
			Run("hold Vertical " + System.Math.Sign(units) + " " + frames);
			// The held frames are run plus 20 more before the next command reads the party's
			// place.
			Run("frames " + (frames + 20));
		}

		/// <summary>
		/// Looked up again on each use, so it always shows the current text of the message box.
		/// </summary>
		static string Message { get { return GameObject.Find("Messagebox").GetComponent<Messagebox>().text.text; } }

		static int Wealth { get { return MCP.cp.ap.totalWealth; } }

		static void PassHours(int hours)
		{
			Run("key ToggleConsole");
			// passTime is typed into the console, which is closed again so that later clicks reach
			// the scene.
			Run("type consolein passTime(\"wait\", " + hours + ")");
			Run("key ToggleConsole");
			// Six waits per hour plus one let the passed time run out, so 7 hours need 43 waits
			// and 24 hours need 145.
			Run("wait " + (hours * 6 + 1));
		}

		[Fact]
		public void ABuildingIsEnteredOnlyInReachAndLeftBackToTheTown()
		{
			InTown();
			// From the start the trader is out of reach, so the click opens nothing.
			Run("click handel_gemischt_3");
			Assert.Null(MCP.mInst.currentControl);

			Walk(8);
			Run("click handel_gemischt_3");
			Assert.IsType<Trader>(MCP.mInst.currentControl);
			Assert.Equal("thorwal_1 in Thorwal", MCP.mInst.locationLabel.text);
			// While inside a building the party object is hidden.
			Assert.False(MCP.mInst.currentParty.activeSelf);

			// menu_57 leaves the building, and six waits let the way back into the town finish.
			Run("click menu_57");
			Run("wait 6");
			Assert.Null(MCP.mInst.currentControl);
			Assert.Equal("Thorwal", MCP.mInst.locationLabel.text);
			Assert.True(MCP.mInst.currentParty.activeSelf);
			Assert.False(MCP.lockMovementScene);

			Run("click menu_23");
			Assert.IsType<CampController>(MCP.mInst.currentControl);
		}

		[Fact]
		public void TheEventHouseGivesOnceAndTheFishersTipLeadsToTheQuestHouse()
		{
			InTown();
			Run("click haus_15");
			// The second choice gives the answer that starts the messenger quest at step 1.
			Run("click choice2");
			Assert.Contains(CraftyLocalization.Loca("thorwal_20"), GameObject.Find("_text").GetComponent<UILabel>().text);
			Assert.Equal(1, MCP.cp.getQuestState("thorwal_messenger").step);
			Run("click choice1");
			Run("click choice3");

			// Forty units on lies the quest house, whose visit takes the quest to step 2.
			Walk(40);
			Run("click quest_12");
			Assert.IsType<SimpleHouseController>(MCP.mInst.currentControl);
			Assert.Equal(2, MCP.cp.getQuestState("thorwal_messenger").step);
			Assert.Equal(CraftyLocalization.Loca("quest_thorwal_messenger_house"), Message);
			Run("key Escape");
			Run("click menu_57");

			Walk(8);
			int berries = MCP.cp.ap.getItemCount(61);
			// The first visit hands out two of item 61; the second only shows the empty message
			// and gives nothing.
			Run("click haus_13");
			Assert.Equal(berries + 2, MCP.cp.ap.getItemCount(61));
			Run("key Escape");
			Run("click haus_13");
			Assert.Equal("bldevent_thorwal_eventhouse_empty", Message);
			Assert.Equal(berries + 2, MCP.cp.ap.getItemCount(61));
		}

		[Fact]
		public void ABuildingsTooltipShowsOnlyWithinNineUnits()
		{
			InTown();
			// From the start the mixed trader lies within nine units and haus_13 beyond, so only
			// the first click leaves a headline shown.
			Run("click handel_gemischt_3");
			Run("wait 1");
			UICraftyTooltip tip = GameObject.Find("Tooltip").GetComponent<UICraftyTooltip>();
			Assert.Equal("text_bldtype_tradermixed: thorwal_1", tip.headline.text);
			Assert.True(tip.headline.gameObject.activeSelf);

			Run("click haus_13");
			Run("wait 1");
			Assert.False(tip.headline.gameObject.activeSelf);
		}

		/// <summary>
		/// The quest marker tints a building's map icon and keeps its own colour for the restore,
		/// however often it is set.
		/// </summary>
		[Fact]
		public void AQuestMarkerSetTwiceStillRestoresTheIconsColourAndTintsItAgain()
		{
			World.NewGame();
			BuildingData bld = GameObject.Find("quest_12").GetComponent<BuildingData>();
			KGFMapIcon icon = bld.GetComponentInChildren<KGFMapIcon>();
			Color own = icon.GetColor();
			// Setting the marker twice must not store the quest colour as the icon's own, or the
			// restore below would keep the tint.
			bld.SetQuestMapIcon(true);
			bld.SetQuestMapIcon(true);
			Assert.Equal(MCP.mInst.questColor, icon.GetColor());
			bld.UpdateMapIcon();
			Assert.Equal(own, icon.GetColor());
			bld.SetQuestMapIcon(true);
			Assert.Equal(MCP.mInst.questColor, icon.GetColor());
		}

		/// <summary>
		/// A menu button that was switched off shows the normal frame of the id the next menu gives
		/// it: the same row of the texture as a button of that row that was on.
		/// </summary>
		[Fact]
		public void AMenuButtonSwitchedOffBeforeShowsTheNormalFrameOfItsNewId()
		{
			World.NewGameWithParty();
			Assert.True(GameObject.Find("menu_53").GetComponent<CraftyMenuButton>().disabled);
			Run("click tempel_9", "frames 2");
			// 41 takes the place of the switched-off 53; 37 lies in the same row of the texture
			CraftyMenuButton b41 = GameObject.Find("menu_41").GetComponent<CraftyMenuButton>();
			Assert.False(b41.disabled);
			Assert.Equal(GameObject.Find("menu_37").GetComponent<CraftyMenuButton>().buttonSprite.uvRect.y, b41.buttonSprite.uvRect.y);
		}

		/// <summary>
		/// A table growing upwards puts each row's padding below it and centres a lower child in
		/// its row's height, above the row's bottom.
		/// </summary>
		[Fact]
		public void ATableGoingUpPadsAndCentresItsChildrenUpwards()
		{
			World.NewGame();
			CSUITable table = new GameObject("table").AddComponent<CSUITable>();
			// Upwards growth with a vertical padding of 2 and no right padding for any column.
			table.direction = MyUITable.Direction.Up;
			table.padding = new Vector2(0f, 2f);
			table.columnPadRight = new float[0];
			Transform low = new GameObject("low").AddComponent<UISprite>().transform, high = new GameObject("high").AddComponent<UISprite>().transform;
			low.parent = high.parent = table.transform;
			low.localScale = new Vector3(10f, 10f, 1f);
			high.localScale = new Vector3(10f, 20f, 1f);
			// Two frames let the new components start before the layout is computed.
			Run("frames 2");
			table.Reposition();
			// the bottom edges: the padding, and for the low one half the difference above it
			Assert.Equal(7f, low.localPosition.y - 5f, 3);
			Assert.Equal(2f, high.localPosition.y - 10f, 3);
		}

		[Fact]
		public void GoodsAreBoughtThroughTheLootWindowAndTheBowIsSoldAtHalfItsValue()
		{
			InTown();
			Walk(8);
			Run("click handel_gemischt_3");
			Run("click menu_14");
			Run("click itemPrefab(Clone)#1");
			Run("click BtMore");
			Run("click BtMore");
			Run("click itemPrefab(Clone)#3");
			Run("type numOfItems 1");
			// Three rows are in the cart, and the single item of row 3 adds to the price shown.
			Assert.Equal("40 Heller", GameObject.Find("cartPrice").GetComponent<UILabel>().text);
			int rations = MCP.cp.ap.getItemCount(45), ropes = MCP.cp.ap.getItemCount(121);
			Run("click btStartBarter");
			// An input of 0 pays the asked price, so 600 falls by 40 to 560.
			Run("type input 0");
			Assert.Equal(560, Wealth);
			Run("key Escape");
			// The goods wait in the loot window; Escape closes the barter, and autoloot hands them
			// out.
			Run("click BtAutoLoot");
			Assert.Equal(rations + 2, MCP.cp.ap.getItemCount(45));
			Assert.Equal(ropes + 1, MCP.cp.ap.getItemCount(121));

			Run("click menu_15");
			Run("click itemPrefab(Clone)#3");
			Run("click BtMore");
			Run("click btStartBarter");
			Run("type input 0");
			// The bow is sold for 75, half its value of 150, so 560 becomes 635 and none is left.
			Assert.Equal(635, Wealth);
			Assert.Equal(0, MCP.cp.ap.getItemCount(2));
		}

		[Fact]
		public void GoodsThatFillEveryPageOfTheLootWindowAreAllShown()
		{
			InTown();
			Walk(8);
			Run("click handel_gemischt_3", "click menu_14", "click itemPrefab(Clone)#2", "type numOfItems 56", "click btStartBarter");
			// 56 waterskins fill the window's four pages of 14 to the end
			Assert.DoesNotContain("Exception", Logged("type input 0"));
			Run("key Escape");
			Assert.True(LootController.isOpen);
			Assert.Equal(56, GameObject.Find("Loot").GetComponentsInChildren<ItemLootView>().Length);
		}

		[Fact]
		public void ARowSetBackToZeroIsNotBoughtNorHandedOutByTheAutoloot()
		{
			InTown();
			Walk(8);
			Run("click handel_gemischt_3");
			Run("click menu_14");
			Run("click itemPrefab(Clone)#3");
			// The row is set to 2 and then back to 0, so it must neither be bought nor come out of
			// the loot.
			Run("type numOfItems 2");
			Run("type numOfItems 0");
			Run("click itemPrefab(Clone)#1");
			Run("click BtMore");
			int ropes = MCP.cp.ap.getItemCount(121);
			Run("click btStartBarter");
			Run("type input 0");
			Run("key Escape");
			Run("click BtAutoLoot");
			Assert.Equal(ropes, MCP.cp.ap.getItemCount(121));
		}

		[Fact]
		public void TheLootOfATradeHoldsThePartyAndEscapeUntilItIsTaken()
		{
			InTown();
			Walk(8);
			Run("click handel_gemischt_3");
			Run("click menu_14");
			Run("click itemPrefab(Clone)#3");
			Run("click BtMore");
			Run("click btStartBarter");
			Run("type input 0");
			// The message is closed and both clicks on menu_57 try to leave, but the loot keeps
			// the party where it stands.
			Run("click closeMessageBox");
			Run("click menu_57");
			Run("click menu_57");
			Vector3 at = MCP.mInst.currentParty.transform.position;
			Walk(4);
			Run("key Escape");
			Assert.Equal(at, MCP.mInst.currentParty.transform.position);
			// Escape opens no settings while the loot is waiting.
			Assert.Null(GameObject.Find("btSettings"));

			// Once the loot is taken the party walks again.
			Run("click BtAutoLoot");
			Walk(4);
			Assert.NotEqual(at, MCP.mInst.currentParty.transform.position);
		}

		[Fact]
		public void AHaggleThatSucceedsLowersThePriceAndFailuresEndTheTradeAfterTheRetries()
		{
			InTown();
			Walk(8);
			Run("click handel_gemischt_3");
			// The trader's building state keeps a mood in val1 that each haggle raises by one, up
			// to 10.
			BuildingState mood = MCP.cp.getBuildingState("thorwal", "trader_3");
			int before = mood.val1;
			Run("click menu_14");
			Run("click itemPrefab(Clone)#1");
			Run("type numOfItems 20");
			// A persuasion of 60 makes the haggle succeed, so asking 10 off costs 90 and leaves
			// 510 of 600.
			MCP.cp.ap.character[0].skills["ueberreden"].val = 60;
			Run("click btStartBarter");
			Run("type input 10");
			Assert.Equal(510, Wealth);
			Assert.Equal(System.Math.Min(before + 1, 10), mood.val1);
			Run("key Escape");
			Run("click BtAutoLoot");

			before = mood.val1;
			// At −60 every ask fails; after three failed asks the trade ends, the money stays at
			// 510 and the trade window is closed.
			MCP.cp.ap.character[0].skills["ueberreden"].val = -60;
			Run("click menu_14");
			Run("click itemPrefab(Clone)#1");
			Run("type numOfItems 20");
			Run("click btStartBarter");
			foreach (int ask in new int[] { 10, 9, 8 }) {
				Run("type input " + ask);
				Run("key Escape");
			}
			Assert.Equal(510, Wealth);
			Assert.Equal(System.Math.Min(before + 1, 10), mood.val1);
			Assert.False(GameObject.Find("Trader").GetComponent<Trader>().tradeWindow.gameObject.activeSelf);
		}

		[Fact]
		public void TooLittleMoneyIsRefusedBeforeTheHaggleOrAtThePayment()
		{
			InTown();
			Walk(8);
			Run("click handel_waffen_4");
			Run("click menu_14");
			// Rows 3, 6 and 7 take 2 each and row 1 takes 3, which is more than the party's money
			// before any haggling.
			foreach (int row in new int[] { 3, 6, 7, 1 }) {
				Run("click itemPrefab(Clone)#" + row);
				Run("type numOfItems " + (row == 1 ? 3 : 2));
			}
			Run("click btStartBarter");
			Assert.Equal("text_notenoughmoney_short", Message);
			Run("key Escape");

			// The amount of the last picked row drops to 1; the price is still over the 600
			// Heller, so it is refused at payment and no loot is offered.
			Run("type numOfItems 1");
			Run("click btStartBarter");
			Run("type input 0");
			Assert.Equal("Das kostet 930 Heller, ihr habt nur 600 Heller.", Message);
			Assert.Equal(600, Wealth);
			Assert.Null(GameObject.Find("BtAutoLoot"));
		}

		[Fact]
		public void TalkingToATraderGivesATipAndLeadsToBuying()
		{
			InTown();
			Walk(16);
			Run("click handel_kraeuter_5");
			// menu_58 talks to the trader; choice2 asks for a tip, which is noted, and choice1
			// turns to buying, whose first row shows the tipped herb.
			Run("click menu_58");
			Run("click choice2");
			Assert.Contains(CraftyLocalization.Loca("tipskraeuter_0"), GameObject.Find("_text").GetComponent<UILabel>().text);
			Assert.True(MCP.cp.tipKnown("tipskraeuter_0"));
			Run("click choice1");
			Assert.Equal("item/einbeere", Start.Screen.Named("itemPrefab(Clone)")[0].GetComponentInChildren<UITexture>().mainTexture.name);
		}

		[Fact]
		public void TheMarketKeepsItsStockForTheDayAndRollsItAnewFromTheTemplate()
		{
			InTown();
			Walk(16);
			Run("click marktplatz_gemischt_6");
			Assert.IsType<TraderMarketplace>(MCP.mInst.currentControl);
			Run("click menu_14");
			// The prices are read as the market shows them, to compare the stock after leaving and
			// coming back on the same day.
			int[] prices = Prices();
			Run("click menu_57");
			Run("click menu_57");
			Run("click marktplatz_gemischt_6");
			Run("click menu_14");
			Assert.Equal(prices, Prices());
			Run("click menu_57");
			Run("click menu_57");

			// After a day the stock is rolled again: the template keeps its prices, and each shown
			// price lies between 3 and 90.
			PassHours(24);
			Run("click marktplatz_gemischt_6");
			Run("click menu_14");
			Assert.Equal(new int[] { 5, 10, 30, 60 }, TraderData.market["gemischt"].items.entry.Select(e => e.price).ToArray());
			Assert.All(Prices(), p => Assert.InRange(p, 3, 90));
		}

		static int[] Prices()
		{
			return GameObject.Find("Marketplace").GetComponentsInChildren<ItemTradeView>().Select(v => v.price).ToArray();
		}

		[Fact]
		public void TheBlacksmithTakesTheSwordAndHandsItBackRepairedWhenItIsDue()
		{
			InTown();
			Item sword = MCP.cp.ap.character[0].inventory["weapon"];
			// Raising BF above baseBF by 3 leaves the sword in need of repair.
			sword.BF = sword.baseBF + 3;
			Walk(24);
			Run("click schmied_7");
			Run("click menu_24");
			Run("click itemPrefab(Clone)#1");
			Run("click menu_28");
			Run("type input 0");
			// The repair at full price costs 20, so 600 falls to 580 and the sword leaves the
			// party's inventory.
			Assert.Equal(580, Wealth);
			Assert.Equal(0, MCP.cp.ap.getItemCount(1, true));
			Run("key Escape");

			Run("click schmied_7");
			// Before the repair is due the smith sends the party away without opening.
			Assert.Equal("text_comelater", Message);
			Assert.Null(MCP.mInst.currentControl);
			Run("key Escape");

			// After seven hours the sword waits in the loot, and once taken nothing is left to
			// repair.
			PassHours(7);
			Run("click schmied_7");
			Run("key Escape");
			Run("click BtAutoLoot");
			Assert.Equal(1, MCP.cp.ap.getItemCount(1, true));
			Assert.Empty(MCP.cp.ap.getInventoryForRepair(50, 0.1f).entry);
		}

		[Fact]
		public void AHaggleWithTheBlacksmithThatSucceedsLowersTheRepairPrice()
		{
			InTown();
			Item sword = MCP.cp.ap.character[0].inventory["weapon"];
			sword.BF = sword.baseBF + 3;
			MCP.cp.ap.character[0].skills["ueberreden"].val = 60;
			Walk(24);
			Run("click schmied_7");
			Run("click menu_24");
			Run("click itemPrefab(Clone)#1");
			Run("click menu_28");
			// Asking 20 off with a persuasion of 60 brings the repair from 20 to 16, leaving 584.
			Run("type input 20");
			Assert.Equal(584, Wealth);
		}

		[Fact]
		public void TheTownsScriptTakesPassedTimeIntervalsAndDialogResultsWithoutAnError()
		{
			InTown();
			// An interval, a passed time and a dialog each call back into the town's script; the
			// console must not show a call to a name that is not a function.
			Console("activateInterval(\"tick\", 1)");
			Console("passTime(\"wait\", 2)");
			Run("wait 13");
			Console("startdlg(\"hjalmar\")");
			Run("click choice1", "frames 5");
			Assert.DoesNotContain("not a function", CraftyConsole.inst.consoleout.text);
			Assert.Null(MCP.mInst.currentControl);
		}

		[Fact]
		public void AStateTheTownsScriptSetsUnderADottedNameIsReadBack()
		{
			InTown();
			// The dotted name is kept whole as one key of the location's special state.
			Console("setSpecialState('thorwal.seen', '1')");
			Assert.Equal("1", MCP.mInst.currentLocation.getSpecialState("thorwal.seen"));
		}

		[Fact]
		public void AScriptsItemChoiceCallsBackWithTheItemAndACancelClosesTheWindow()
		{
			InTown();
			Run("key ToggleConsole");
			// The callback typed into the console stores the id it is given, so the state shows
			// which item was chosen; the second row holds item 8.
			Run("type consolein function picked(id) { setSpecialState(\"picked\", \"\" + id); }");
			Run("type consolein chooseItem({action:\"a\", desc1:\"b\", desc2:\"c\", callback:\"picked\", needchar:false, showequipped:false})");
			Run("key ToggleConsole");
			Run("click itemPrefab(Clone)#2");
			Run("click buttonChoose");
			Assert.Equal("8", MCP.mInst.currentLocation.getSpecialState("picked"));
			Assert.Null(GameObject.Find("buttonChoose"));

			Run("key ToggleConsole");
			Run("type consolein chooseItem({action:\"a\", desc1:\"b\", desc2:\"c\", callback:\"picked\", needchar:false, showequipped:false})");
			Run("key ToggleConsole");
			// Cancel closes the item window without a choice.
			Run("click BtCancel");
			Assert.Null(GameObject.Find("buttonChoose"));
		}
	}
}
