/*
 * Runs fights end to end by feeding the game the same command lines a player gives (clicks, keys,
 * drags, waits) through World.Run, then checks the battle state in MCP.cp.bs, the party and the
 * loot window. StartFight makes a new game with Thorn and Alrik, runs any extra lines, weakens
 * every monster definition in NPCDefinition.repo, and then starts the fight from the console.
 * HeroTurn steps the fight until a hero may act, and WinFight uses it to strike orthogonally
 * adjacent monsters until the loot window shows. The definitions are shared static state that
 * StartFight and the lost-fight test change, so Dispose reads them in again after each test.
 */
using System.Linq;
using PRIVIVAN.Model;
using UnityEngine;
using Xunit;
using static Game.Tests.World;

namespace Game.Tests
{
	/// <summary>
	/// A fight started by a script line in thorwal, played from the start, and the loot window.
	/// </summary>
	public class BattleTests : System.IDisposable
	{
		/// <summary>
		/// Read again on each use; it is null once a fight has ended and the battle state is
		/// cleared, which HeroTurn treats as the end of the fight.
		/// </summary>
		static BattleState Bs { get { return MCP.cp.bs; } }

		/// <summary>
		/// The monsters as the data has them again, for the next fight.
		/// </summary>
		public void Dispose()
		{
			// The repo is cleared before load so that the next test gets the definitions as the
			// data has them, not with AT, BP or cLE as a test left them.
			NPCDefinition.repo = null;
			NPCDefinition.load();
		}

		/// <summary>
		/// Heroes are indexed in the order NewGameWithParty adds them; the tests use 0 as Thorn and
		/// 1 as Alrik.
		/// </summary>
		static PlayerCharacter Hero(int i) { return MCP.cp.ap.character[i]; }

		/// <summary>
		/// First throws if no fighter has that name.
		/// </summary>
		static BattleCharacter Fighter(string name) { return Bs.chars.First(c => c.cname == name); }

		/// <summary>
		/// Goes from the fighter's uniqueid to its figure on the board, giving the object name that
		/// a "click" line targets.
		/// </summary>
		static string Name(BattleCharacter c) { return Start.Screen.Name(MCP.mInst.battle.forvisual[c.uniqueid].gameObject); }

		static bool LootShown { get { return GameObject.Find("BtCloseLoot") != null; } }

		/// <summary>
		/// The viking Thorn and the magician Alrik in thorwal (or where the lines take them) start
		/// the fight thorwal_fight (a skeleton and an orc) from the console. The monsters hit
		/// nothing and fall at one blow, or they stay where they are and do nothing.
		/// </summary>
		static void StartFight(bool monstersStay = false, string fight = "thorwal_fight", params string[] lines)
		{
			// Extra lines run before the monsters are changed, so lines that move the party, such
			// as taking a road, come first.
			World.NewGameWithParty();
			foreach (string line in lines)
				Run(line);
			// Every definition is changed, not only this fight's monsters. The two branches
			// exclude each other, so monsters that stay keep their normal life.
			foreach (NPCDefinition m in NPCDefinition.repo.Values) {
				m.fixedAttribs["AT"] = 0;
				if (monstersStay)
					m.fixedAttribs["BP"] = 0;
				else
					m.rolledAttribs["cLE"] = new PRIVIVAN.Dice("1");
			}
			// The fight builds its monsters after the edits above, so the changed values apply to
			// it.
			Fight(fight);
		}

		static void Fight(string fight = "thorwal_fight")
		{
			// The console is opened, startBattle is typed with the fight name in quotes, and the
			// console is closed, e.g. startBattle("thorwal_fight").
			Run("key ToggleConsole");
			Run("type consolein startBattle(\"" + fight + "\")");
			Run("key ToggleConsole");
		}

		static string Backpack(PlayerCharacter pc, int itemid)
		{
			// Only slots whose key starts with "inventory" count, so items in "weapon" or "shield"
			// are skipped; First throws if the backpack has no such item.
			return pc.inventory.First(kv => kv.Key.StartsWith("inventory") && kv.Value != null && kv.Value.itemid == itemid).Key;
		}

		/// <summary>
		/// A monster that the hero sees two or more tiles away: placed so when none is.
		/// </summary>
		static BattleCharacter InSight(BattleCharacter from)
		{
			// Only the column distance counts. With the hero at (3,4), the tile (5,4) qualifies
			// but (3,7) does not. The line of sight must also end on the tile itself.
			System.Func<Point, bool> sees = p => Mathf.Abs(p.X - from.position.X) >= 2 && Bs.calculateLOS(from.position, p).LastStep.LocationStraight.Equals(p);
			// A standing monster already in sight is preferred; otherwise the first standing
			// monster is taken and moved.
			BattleCharacter foe = Bs.chars.FirstOrDefault(c => c.isnpc && !c.grounded && sees(c.position)) ?? Bs.chars.First(c => c.isnpc && !c.grounded);
			// First throws if no passable tile is in sight.
			if (!sees(foe.position))
				foe.setPosition(Bs.board.Values.First(t => t.Passable && sees(t.LocationStraight)).LocationStraight, Bs.board);
			return foe;
		}

		/// <summary>
		/// Waits until it is a hero's turn (that hero's, if named); false when the fight is over.
		/// </summary>
		static bool HeroTurn(string name = null)
		{
			// Capped at 30 steps. It stops early once the battle state is gone or the loot window
			// is up.
			for (int i = 0; i < 30 && Bs != null && !LootShown; i++) {
				BattleCharacter cur = Bs.curChar;
				if (cur != null && !cur.isnpc && (name == null || cur.cname == name))
					return true;
				// The wrong hero on turn passes with btNextChar. On a monster's turn, or while no
				// one is on turn, waiting lets the fight go on.
				Run(cur != null && !cur.isnpc ? "click btNextChar" : "wait 1");
			}
			return false;
		}

		/// <summary>
		/// The heroes strike a monster beside them (the magician with its weapon), or wait, until
		/// the monsters are down and the loot window shows.
		/// </summary>
		static void WinFight(string fight = "thorwal_fight", params string[] lines)
		{
			StartFight(false, fight, lines);
			// Capped at 100 hero turns; HeroTurn returning false ends the loop when the fight is
			// over.
			for (int i = 0; i < 100 && HeroTurn(); i++) {
				BattleCharacter cur = Bs.curChar;
				// A squared distance of exactly 1 means a straight neighbour only. (2,3) against
				// (3,3) gives 1, while the diagonal (3,4) gives 2 and is skipped.
				BattleCharacter foe = Bs.chars.FirstOrDefault(c => c.isnpc && !c.grounded && cur.canAttack(c) && (c.position.X - cur.position.X) * (c.position.X - cur.position.X) + (c.position.Y - cur.position.Y) * (c.position.Y - cur.position.Y) == 1);
				if (foe == null) {
					Run("click btNextChar");
					continue;
				}
				Run("click " + Name(foe));
				// The click opened a choice of actions, as it does for the magician; bt2 is the
				// weapon attack.
				if (ContextAction.mInst.win.activeSelf)
					Run("click bt2");
				Run("wait 3");
			}
			// The last wait lets the loot window appear after the final blow.
			Run("wait 1");
		}

		[Fact]
		public void AFightAScriptStartsIsWonWithExperienceLootAndTheAfterBattleScript()
		{
			StartFight();
			GameObject arena = GameObject.Find("road_1(Clone)");
			// Four figures in the arena: the two heroes and the two monsters.
			Assert.Equal(4, arena.GetComponentsInChildren<BattleCharBehaviour>().Length);
			// The initiative bar lists the queue's names in upper case, read left to right by the
			// portraits' x positions.
			Assert.Equal(Bs.initiativequeue.Select(i => Bs.chars[i].cname.ToUpper()), MCP.mInst.battle.iv.iniview.Where(v => v.gameObject.activeSelf).OrderBy(v => v.transform.localPosition.x).Select(v => v.cname.text));

			WinFight();
			Assert.True(LootShown);
			// The arena counts as false once destroyed, as a destroyed Unity object converts to
			// false.
			Assert.False(arena);
			// Closing with items left asks first; confirmOk leaves them behind.
			Run("click BtCloseLoot");
			Run("click confirmOk");

			foreach (PlayerCharacter pc in MCP.cp.ap.character)
				Assert.Equal("Battle thorwal_fight won: 35", pc.xplog.Last());
			Assert.Null(MCP.cp.bs);
			Assert.True(MCP.mInst.currentLocation.gameObject.activeSelf);
			Assert.True(MCP.mInst.uiMain.activeSelf);
			Assert.Equal("Kampf: victory", GameObject.Find("Messagebox").GetComponent<Messagebox>().text.text);
		}

		[Fact]
		public void LootPaysTheCoinsAndHandsItemsToTheHeroesAndAsksBeforeLeavingTheRest()
		{
			WinFight();
			// The coins are paid out at once, and three entries remain in the loot.
			Assert.Equal("Ihr findet 20 H.", GameObject.Find("Messagebox").GetComponent<Messagebox>().text.text);
			Assert.Equal(3, LootController.remainder.entry.Count);
			Run("click closeMessageBox");

			int bows = Hero(0).getItemCount(2, true);
			// The first item in the window here is the bow (item 2), dropped on the first
			// portrait.
			Run("drag itemPrefab(Clone)#1 dropchar1");
			Assert.Equal(bows + 1, Hero(0).getItemCount(2, true));
			int arrows = Hero(1).getItemCount(3, true);
			// The arrows (item 3) now come first; the count prompt takes 4 of them.
			Run("drag itemPrefab(Clone)#1 dropchar2");
			Run("type input 4");
			Assert.Equal(arrows + 4, Hero(1).getItemCount(3, true));

			Run("click BtCloseLoot");
			// Cancelling keeps the window open with the items in it.
			Run("click confirmCancel");
			Assert.True(LootShown);
			Run("click BtCloseLoot");
			Run("click confirmOk");
			Assert.False(LootShown);
			// What was left behind, sorted as strings: item 3 with 6 pieces and item 4 with 3.
			Assert.Equal(new[] { "3:6", "4:3" }, LootController.remainder.entry.Select(e => e.item.itemid + ":" + e.item.count).OrderBy(s => s));
		}

		[Fact]
		public void AHeroWalksOnlyAsFarAsItsBpReachAndNotOntoAFighter()
		{
			StartFight(true);
			Assert.True(HeroTurn());
			BattleCharacter hero = Bs.curChar;
			Point from = hero.position;
			BattleCharacter foe = Bs.chars.First(c => c.isnpc);
			// Tile colliders are named with two-digit coordinates, e.g. a foe at (4,7) gives
			// coll_04_07. Clicking an occupied tile must not move the hero.
			Run("click " + string.Format("coll_{0:d2}_{1:d2}", foe.position.X, foe.position.Y));
			Assert.Equal(from, hero.position);

			hero.currBP = 3;
			// Ordering by negative Manhattan distance puts the farthest passable tile first, so
			// the goal lies beyond the 3 points the hero has.
			Tile far = Bs.board.Values.Where(t => t.Passable).OrderBy(t => -Mathf.Abs(t.X - from.X) - Mathf.Abs(t.Y - from.Y)).First();
			Run("click " + string.Format("coll_{0:d2}_{1:d2}", far.X, far.Y));
			Run("wait 3");
			Assert.NotEqual(from, hero.position);
			Assert.True(Mathf.Abs(hero.position.X - from.X) + Mathf.Abs(hero.position.Y - from.Y) <= 3);
			// The walk used 2 or 3 of the 3 points.
			Assert.InRange(hero.currBP, 0, 1);
		}

		/// <summary>
		/// The arena made away from the origin: each figure stands on its tile of the board. A
		/// figure whose special slot holds two parts shows two, one or none of them, as its
		/// default count says.
		/// </summary>
		[Fact]
		public void FiguresStandOnTheirTilesInAnArenaAwayFromTheOriginAndShowTwoOneOrNoSpecialParts()
		{
			// Prepare sets Application.dataPath, which the prefab load needs.
			World.Prepare();
			Transform arena = (Resources.Load("battle/arena/road_1", typeof(GameObject)) as GameObject).transform;
			// The prefab is moved before StartFight makes the arena from it, and it is reset in
			// finally so later tests get it at the origin even if the fight fails to start.
			arena.position = new Vector3(10f, 0f, 5f);
			try {
				StartFight(true);
			} finally {
				arena.position = Vector3.zero;
			}
			foreach (BattleCharacter c in Bs.chars) {
				Vector3 at = MCP.mInst.battle.forvisual[c.uniqueid].transform.localPosition;
				// Local x matches the tile's X and local z its Y, each within half a tile.
				Assert.InRange(at.x, c.position.X - 0.5f, c.position.X + 0.5f);
				Assert.InRange(at.z, c.position.Y - 0.5f, c.position.Y + 0.5f);
			}

			BattleCharBehaviour figure = MCP.mInst.battle.forvisual[Bs.chars.First(c => c.isnpc).uniqueid];
			BattleCharAccessory look = figure.GetComponent<BattleCharAccessory>();
			for (int i = 0; i < 2; i++) {
				GameObject part = new GameObject("special" + i);
				part.transform.parent = figure.transform;
				look.special.Add(part);
			}
			System.Collections.Generic.HashSet<int> shown = new System.Collections.Generic.HashSet<int>();
			// Repeated calls must between them show every count from 0 to 2.
			for (int i = 0; i < 100; i++) {
				figure.setEquipment(look);
				shown.Add(look.special.Count(p => p.activeSelf));
			}
			Assert.Equal(new[] { 0, 1, 2 }, shown.OrderBy(n => n));
		}

		[Fact]
		public void ABowShotUsesOneArrowAndAThrowLeavesTheKnifeInTheLoot()
		{
			StartFight(true);
			PlayerCharacter thorn = Hero(0);
			// The bow goes into the weapon slot with no arrows ready, so clicking the foe must
			// leave Thorn on turn.
			thorn.moveInventoryItem(Backpack(thorn, 2), "weapon");
			Assert.True(HeroTurn("Thorn"));
			BattleCharacter foe = InSight(Bs.curChar);
			Run("click " + Name(foe));
			Assert.Equal("Thorn", Bs.curChar.cname);

			// Arrows go into the shield slot; 19 after the shot means the stack lost one arrow.
			thorn.moveInventoryItem(Backpack(thorn, 3), "shield");
			Run("click " + Name(foe));
			Run("wait 8");
			Assert.Equal(19, thorn.inventory["shield"].count);
			Assert.True(HeroTurn("Thorn"));
			// the character screen ends a change of equipment in battle as an action ends
			MCP.mInst.battle.VisualMoveDone();
			Assert.Equal(19, thorn.inventory["shield"].count);

			thorn.moveInventoryItem(Backpack(thorn, 4), "weapon");
			thorn.inventory["weapon"].BF = -1;
			// The loot's knife count is taken before the throw, to be compared after it.
			int knives = Bs.loot.GetItem(new Item(4)).item.count;
			Run("click " + Name(InSight(Bs.curChar)));
			Run("wait 8");
			// Four knives stay in hand and the thrown one is added to the loot.
			Assert.Equal(4, thorn.inventory["weapon"].count);
			Assert.Equal(knives + 1, Bs.loot.GetItem(new Item(4)).item.count);
		}

		/// <summary>
		/// At the magician's turn, a monster with that much life stands beside him, who already
		/// faces it and knows his spells well.
		/// </summary>
		static BattleCharacter MonsterBesideAlrik(int le)
		{
			StartFight(true);
			Assert.True(HeroTurn("Alrik"));
			BattleCharacter alrik = Bs.curChar, foe = Bs.chars.First(c => c.isnpc);
			foe.chara.attribs["cLE"].val = le;
			// Only straight neighbours are taken (dx or dy zero), as the first passable tile on
			// the board.
			Point to = Tile.NeighbourShift.Where(d => d.X == 0 || d.Y == 0).Select(d => new Point(alrik.position.X + d.X, alrik.position.Y + d.Y))
				.First(p => Bs.board.ContainsKey(p) && Bs.board[p].Passable);
			foe.setPosition(to, Bs.board);
			// Atan2(dx, dy) gives the turn about the y axis, with 0 facing +z. A foe one tile
			// along +X gives 90 degrees.
			MCP.mInst.battle.forvisual[alrik.uniqueid].transform.localRotation = Quaternion.Euler(0f, Mathf.Atan2(to.X - alrik.position.X, to.Y - alrik.position.Y) * Mathf.Rad2Deg, 0f);
			foreach (string a in new[] { "KL", "GE", "KK" })
				Hero(1).attribs[a].val = 20;
			Run("wait 1");
			return foe;
		}

		/// <summary>
		/// Fulminictus (the first of the Kampf spells) on the monster; a failed spell costs nothing.
		/// </summary>
		static void Fulminictus(BattleCharacter foe)
		{
			Run("click " + Name(foe));
			// bt1 opens the spells, and the first choice is taken twice: the Kampf group, then its
			// first spell.
			Run("click bt1");
			Run("click prefabSinglechoice(Clone)#1");
			Run("click prefabSinglechoice(Clone)#1");
			Run("wait 8");
		}

		[Fact]
		public void AfterASpellTheMagiciansWeaponAttackIsAWeaponAttack()
		{
			BattleCharacter foe = MonsterBesideAlrik(40), alrik = Bs.curChar;
			int ae = Hero(1).attr("cAE"), le = foe.chara.attr("cLE");
			// At most 3 casts, stopping once AE drops, since a failed spell costs nothing and is
			// tried again.
			for (int i = 0; i < 3 && Hero(1).attr("cAE") == ae && HeroTurn("Alrik"); i++)
				Fulminictus(foe);
			Assert.True(Hero(1).attr("cAE") < ae);
			Assert.True(foe.chara.attr("cLE") < le);

			Assert.True(HeroTurn("Alrik"));
			Run("click " + Name(foe));
			Run("click bt2");
			Run("wait 3");
			// the attack has ended and with it the turn
			Assert.True(Bs == null || Bs.curChar != alrik || alrik.currBP > 0);
		}

		[Fact]
		public void ArmatrutzCostsTheSquareOfItsStrengthLessHalfTheSpellPointsLeft()
		{
			World.NewGameWithParty();
			// as the battle casts the spell: prepared, set to strength 3, a check with 5 points left
			MagicSkill ms = Hero(1).magicskills["armatrutz"];
			// The order is prepare, then strength, then exec, as the battle casts it.
			ms.prepare(10, Hero(1));
			ms.setSpellSetting(3);
			ms.exec(new PRIVIVAN.Dice.SkillRoll { restskill = 5, res = PRIVIVAN.Dice.RollResult.success }, Hero(0), Hero(1));
			// Strength 3 costs 3 squared, 9, less half of the 5 points left counted as 3, giving
			// 6.
			Assert.Equal(9 - 3, ms.eff.effectiveCost);
		}

		[Fact]
		public void AFighterFallingLastInTheRoundBeginsTheNextRound()
		{
			BattleCharacter foe = MonsterBesideAlrik(6), alrik = Bs.curChar;
			int round = Bs.round;
			for (int i = 0; i < 3 && !foe.grounded && HeroTurn("Alrik"); i++) {
				// The queue is cut down to Alrik with the foe added after him, so the foe is last
				// in the round when it falls.
				Bs.initiativequeue.RemoveAll(q => Bs.chars[q] != alrik);
				Bs.initiativequeue.Add(Bs.chars.IndexOf(foe));
				Fulminictus(foe);
			}
			Assert.True(foe.grounded);
			Assert.True(Bs.round > round);
			Assert.NotNull(Bs.curChar);
		}

		[Fact]
		public void AFightOnTheRoadEndsOnTheMapWithTheJourneyGoingOn()
		{
			// The lines take the road before the monsters are weakened, and route_ambush is then
			// started on it.
			WinFight("route_ambush", "click wegweiser_1", "click tv_prem");
			Run("click closeMessageBox");
			Run("click BtAutoLoot");
			Assert.IsType<MapView>(MCP.mInst.currentLocation);
			Assert.False(MCP.mInst.currentParty.activeSelf);
			Assert.True(MCP.cp.journey.moving);
		}

		[Fact]
		public void ALostFightGivesNoExperienceNorLootAndTellsTheScript()
		{
			World.NewGameWithParty();
			foreach (PlayerCharacter pc in MCP.cp.ap.character)
				pc.attribs["cLE"].val = 1;
			foreach (NPCDefinition m in NPCDefinition.repo.Values)
				m.fixedAttribs["AT"] = 20;
			Fight();
			for (int i = 0; i < 40 && HeroTurn(); i++)
				Run("click btNextChar");
			Run("wait 1");

			Assert.Null(MCP.cp.bs);
			Assert.False(LootShown);
			Assert.All(MCP.cp.ap.character, pc => Assert.Empty(pc.xplog));
			Assert.Equal("Kampf: fleeordie", GameObject.Find("Messagebox").GetComponent<Messagebox>().text.text);
		}

		[Fact]
		public void InBattleOnlyTheHeroOnTurnChangesWeaponsForTwoBpWhileTheBackpackIsFree()
		{
			StartFight(true);
			Assert.True(HeroTurn());
			PlayerCharacter cur = Bs.curChar.pc, other = MCP.cp.ap.character.First(pc => pc != cur);
			int bp = Bs.curChar.currBP;
			// An empty string means the move is allowed: backpack to backpack works even for a
			// hero not on turn.
			Assert.Equal("", Bs.checkInventoryMove(other, "inventory01", "inventory02"));
			Assert.Equal("battletext_onlyequiponturn", Bs.checkInventoryMove(other, "weapon", "inventory02"));
			Assert.Equal("battletext_onlychangeweapon", Bs.checkInventoryMove(cur, "chest", "inventory02"));
			// Refused moves cost no BP.
			Assert.Equal(bp, Bs.curChar.currBP);
			Assert.Equal("", Bs.checkInventoryMove(cur, "weapon", "inventory03"));
			// Changing the weapon costs the hero on turn 2 BP.
			Assert.Equal(bp - 2, Bs.curChar.currBP);
		}

		[Fact]
		public void AFullPartyRefusesLootAndAutolootLosesNothingWhileItemsKeepTheirState()
		{
			World.NewGameWithParty();
			foreach (PlayerCharacter pc in MCP.cp.ap.character)
				while (pc.freeInvSlots > 0)
					pc.addToInventory(new Item(121));
			ItemSet set = new ItemSet();
			set.AddItem(new Item(1), 1);
			set.entry[0].item.BF = 5;
			set.AddItem(new Item(9), 1);
			LootController.show(set, true, null);
			// Two frames let the loot window build its item entries before they are dragged.
			Run("frames 2");

			Run("drag itemPrefab(Clone)#1 dropchar1");
			// The drop onto the full hero is refused, and auto loot then closes the window with
			// both items kept in the remainder.
			Run("click BtAutoLoot");
			Assert.False(LootShown);
			Assert.Equal(new[] { "1:1", "9:1" }, LootController.remainder.entry.Select(e => e.item.itemid + ":" + e.item.count).OrderBy(s => s));

			// Freeing one slot lets the item be taken; its BF of 5 must survive the trip through
			// the remainder.
			Hero(0).inventory["inventory01"] = null;
			LootController.show(LootController.remainder, true, null);
			Run("frames 2");
			Run("drag itemPrefab(Clone)#1 dropchar1");
			Assert.Equal(5, Hero(0).inventory["inventory01"].BF);
		}
	}
}
