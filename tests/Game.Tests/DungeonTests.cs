/*
 * Plays the party through Thorwal's streets and the crypt below house 16 with Run commands. It
 * checks the party's transform, the dungeon's stored door, chest and trigger states, and the
 * message or question shown. party, thorn and alrik read the current party's transform and its
 * first two heroes, and InThorwal and InCrypt set up the two starting points the tests build on.
 */
using PRIVIVAN.Model;
using UnityEngine;
using Xunit;
using static Game.Tests.World;

namespace Game.Tests
{
	/// <summary>
	/// Walking, and the crypt below thorwal (Data/dngcrypt.xml). The heroes' checks are rolled
	/// from a seed set just before the click that rolls them.
	/// </summary>
	public class DungeonTests
	{
		static Transform party { get { return MCP.mInst.currentPartyTrans; } }
		static PlayerCharacter thorn { get { return MCP.cp.ap.character[0]; } }
		static PlayerCharacter alrik { get { return MCP.cp.ap.character[1]; } }

		/// <summary>
		/// The new party leaves the temple: it stands at the signpost, facing north.
		/// </summary>
		static void InThorwal()
		{
			World.NewGameWithParty();
			// menu_57 is clicked twice to leave the temple.
			Run("click tempel_9", "click menu_57", "click menu_57");
		}

		/// <summary>
		/// Down from house 16 into the crypt; its greeting is closed.
		/// </summary>
		static DungeonView InCrypt()
		{
			InThorwal();
			// Walking back 30 frames brings house 16 within reach; its click enters the crypt, and
			// the greeting is closed ten frames later.
			Run("hold Vertical -1 30", "click haus_16", "frames 10", "click closeMessageBox");
			return (DungeonView)MCP.mInst.currentLocation;
		}

		[Fact]
		public void WalkingMovesThePartyInItsFacingTurnsItAndBringsAHouseWithinReach()
		{
			InThorwal();
			// From the signpost the house is out of reach, so the click leaves the party in town.
			Run("click haus_16");
			Assert.IsType<TownView>(MCP.mInst.currentLocation);

			// After 15 more frames, z ends near -4, x stays at -1, and the model's coords follow
			// the transform; the third argument of Assert.Equal is the number of decimal places.
			Run("hold Vertical -1 30", "frames 15");
			Assert.Equal(-1f, party.position.x, 1);
			Assert.InRange(party.position.z, -4.1f, -3.8f);
			Assert.Equal(party.position.z, MCP.cp.ap.loc.coords.z, 1);
			// Horizontal turns the party instead of moving it: 30 frames bring the facing to 90°,
			// and mouselook turns it on to 180°.
			Run("hold Horizontal 1 30");
			Assert.Equal(90f, party.eulerAngles.y, 0);
			Run("key toggleMouselook", "hold Mouse X 1 6");
			Assert.Equal(180f, party.eulerAngles.y, 0);
			// With strafe on, Horizontal moves sideways: the facing stays at 180° and x moves to
			// about -3.
			Run("key strafeToggle", "hold Horizontal 1 15", "key strafeToggle");
			Assert.Equal(180f, party.eulerAngles.y, 0);
			Assert.InRange(party.position.x, -3.2f, -2.8f);

			// Now that the house is within reach, the same click enters the crypt.
			Run("click haus_16");
			Assert.IsType<DungeonView>(MCP.mInst.currentLocation);
		}

		[Fact]
		public void ThePartyStandsWhileAWindowIsOpenAndIsWarnedWhenItCannotWalk()
		{
			InThorwal();
			// While the questbook is open, the party does not move.
			Run("click menu_45", "hold Vertical 1 30");
			Assert.Equal(0f, party.position.z, 2);

			Run("key Escape");
			// With every hero unconscious, walking is refused with text_cantmove.
			foreach (PlayerCharacter pc in MCP.cp.ap.character)
				pc.addDurableEffect("unconscious", true);
			Run("hold Vertical 1 30");
			Assert.Equal(0f, party.position.z, 2);
			Assert.Equal("text_cantmove", Message());
		}

		[Fact]
		public void TheCryptIsEnteredFromItsHouseWalkedDownTheStairAndUpRestedInAndLeftForThorwal()
		{
			InThorwal();
			Run("hold Vertical -1 30", "click haus_16", "frames 10");
			DungeonView dv = Assert.IsType<DungeonView>(MCP.mInst.currentLocation);
			Assert.Equal("dcrypt_enter", Message());

			Run("click closeMessageBox", "hold Vertical 1 30");
			Assert.Equal("dcrypt_hall", Message());
			// 125 frames on, the party reaches the stair, which asks before it is taken; level 1
			// lies 6 lower.
			Run("click closeMessageBox", "hold Vertical 1 125");
			Assert.Equal("Die Treppe nach dcrypt_down nehmen?", Question());
			Run("click confirmOk");
			Assert.Equal(1, dv.currentLevel);
			Assert.Equal(-6f, party.position.y, 1);
			// 1_stair leads back up to level 0.
			Run("click 1_stair", "click confirmOk");
			Assert.Equal(0, dv.currentLevel);

			// menu_23 starts a camp; leaving it and clicking entrance returns the party to town at
			// (-1, 0, -3).
			Run("click menu_23");
			Assert.IsType<CampController>(MCP.mInst.currentControl);
			Run("click menu_57", "click menu_57", "click entrance", "frames 10");
			Assert.IsType<TownView>(MCP.mInst.currentLocation);
			Assert.Equal(new Vector3(-1f, 0f, -3f), party.position);
		}

		[Fact]
		public void AOneShotTriggerIsSpentWhileTheStairAsksEachTime()
		{
			DungeonView dv = InCrypt();
			// Stepping back and forward over the hall trigger shows no second message, because it
			// is spent.
			Run("hold Vertical 1 30", "click closeMessageBox", "hold Vertical -1 30", "hold Vertical 1 30");
			Assert.Null(Message());
			Assert.Equal(TriggerState.inactive, dv.ds.trigger["0_hall"]);

			// Cancelling the stair, stepping back 20 frames and forward 25 brings the question
			// again, so the stair asks each time it is reached.
			Run("hold Vertical 1 125", "click confirmCancel", "hold Vertical -1 20");
			Assert.Null(Question());
			Run("hold Vertical 1 25");
			Assert.NotNull(Question());
		}

		[Fact]
		public void ALockIsPickedOrItsPickBreaksRunningInHurtsAndForamenOpens()
		{
			DungeonView dv = InCrypt();
			// From the entrance, door1 is too far to pick.
			Run("click door1");
			Assert.Null(GameObject.Find("menu_33"));

			Run("hold Vertical 1 30", "click closeMessageBox", "hold Vertical 1 30", "click door1", "click menu_33");
			Assert.False(GameObject.Find("menu_32").GetComponent<CraftyMenuButton>().disabled);
			// Seed 3 fails, seed 2 fails and breaks the pick, and Thorn then has none left;
			// menu_52 with Alrik, which the test name calls Foramen, opens the door.
			Random.seed = 3;
			Run("click char0");
			Assert.Equal("Thorn bekommt das Schloss nicht auf.", Message());
			Run("click closeMessageBox", "click menu_33");
			Random.seed = 2;
			Run("click char0");
			Assert.Equal("Thorn scheitert, der Dietrich bricht.", Message());
			Run("click closeMessageBox", "click menu_33", "click char0");
			Assert.Equal("Thorn hat keine Dietriche.", Message());
			Run("click closeMessageBox", "click menu_52");
			Random.seed = 1;
			Run("click char1");
			Assert.Equal(LockableState.open, dv.ds.door["0_1"]);

			// Running in needs two heroes, so a single hero is refused.
			Run("hold Vertical 1 30", "click door2", "click menu_34", "click char1", "click okButton");
			Assert.Equal("text_runinneeds2", Message());
			Run("click closeMessageBox", "click menu_34", "click char0", "click char1");
			// A failed run-in lowers Alrik's cLE, while seed 18 wedges the door instead.
			int le = alrik.attr("cLE");
			Random.seed = 2;
			Run("click okButton");
			Assert.Equal("Thorn und Alrik rennen vergeblich gegen die Tür.", Message());
			Assert.True(alrik.attr("cLE") < le);
			Run("click closeMessageBox", "click menu_34", "click char0", "click char1");
			Random.seed = 18;
			Run("click okButton");
			Assert.Equal(LockableState.wedged, dv.ds.door["0_2"]);
		}

		[Fact]
		public void TheTrappedChestHurtsOnAFailedPickAndGivesItsLootOnceOpened()
		{
			DungeonView dv = InCrypt();
			// The chest stands on level 1, down the stair.
			Run("hold Vertical 1 30", "click closeMessageBox", "hold Vertical 1 125", "click confirmOk", "click chest1", "click menu_33");
			int le = thorn.attr("cLE");
			// Seed 6 fails and sets off the trap, lowering Thorn's cLE; seed 9 opens the lock and
			// spots the trap.
			Random.seed = 6;
			Run("click char0");
			Assert.Equal("Thorn bekommt das Schloss nicht auf.Thorn scheitert und löst eine Falle aus.", Message());
			Assert.True(thorn.attr("cLE") < le);

			Run("click closeMessageBox", "click menu_33");
			Random.seed = 9;
			Run("click char0");
			Assert.Equal("Thorn öffnet das Schloss und bemerkt rechtzeitig eine Falle.", Message());
			int money = MCP.cp.ap.totalWealth, ropes = MCP.cp.ap.getItemCount(121);
			// After the wait the loot is shown: 40 H and one of item 121, which BtAutoLoot takes.
			Run("click closeMessageBox", "wait 1.5");
			Assert.Equal("Ihr findet 40 H.", Message());
			Run("click closeMessageBox", "click BtAutoLoot");
			Assert.Equal(money + 40, MCP.cp.ap.totalWealth);
			Assert.Equal(ropes + 1, MCP.cp.ap.getItemCount(121));
			Assert.Equal(LockableState.open, dv.ds.chest["1_1"]);

			// An opened chest shows text_chestempty.
			Run("click chest1", "wait 1.5");
			Assert.Equal("text_chestempty", Message());
		}

		[Fact]
		public void TheScriptOpensTheSecretDoorAndTheRoomFightStartsAfterAnUnknownFight()
		{
			DungeonView dv = InCrypt();
			// The script opens the secret door, which puts it in the opened state.
			Run("hold Vertical 1 30", "click closeMessageBox", "hold Vertical 1 110", "frames 15", "click secretdoor");
			Assert.Equal("dcrypt_secret", Message());
			Assert.Equal(LockableState.opened, dv.ds.door["0_3"]);

			Run("click closeMessageBox");
			// An unknown fight name throws instead of starting a fight; the room's own fight still
			// starts when the party walks in.
			Assert.Throws<RPGException>(() => dv.startBattle("nosuch"));
			Run("hold Horizontal 1 30", "hold Vertical 1 45");
			BattleController bc = MCP.mInst.battle;
			Assert.Equal("crypt", bc.data.name);
		}

		[Fact]
		public void AStateTheScriptSetsUnderADottedNameIsReadBack()
		{
			DungeonView dv = InCrypt();
			// The dotted name is read back unchanged.
			World.Console("setSpecialState('dngcrypt.seen', '1')");
			Assert.Equal("1", dv.engine.Evaluate<string>("getSpecialState('dngcrypt.seen')"));
		}

		[Fact]
		public void TheCryptKeepsItsDoorsAndSpentTriggersInASave()
		{
			DungeonView dv = InCrypt();
			Run("hold Vertical 1 30", "click closeMessageBox", "hold Vertical 1 30", "click door1", "click menu_33");
			Random.seed = 1;
			Run("click char0");
			// The save is made with door1 picked open and the hall trigger spent.
			MCP.mInst.SaveGame("crypt");

			// Loading from the escape menu builds a new view, which brings back the open door and
			// the spent trigger and leaves out the trigger's object.
			Run("key Escape", "click btLoad", "click gamePrefab(Clone)", "click action", "frames 10");
			Assert.NotSame(dv, MCP.mInst.currentLocation);
			dv = (DungeonView)MCP.mInst.currentLocation;
			Assert.Equal(LockableState.open, GameObject.Find("door1").GetComponent<Door>().lockstate);
			Assert.Equal(TriggerState.inactive, dv.ds.trigger["0_hall"]);
			Assert.Null(GameObject.Find("0_hall"));
		}
	}
}
