/*
 * Drives the game's start, menu and console through the test harness and then reads the shared
 * static state of MCP, Application and the scene. World prepares a game, Start.Program.Run feeds
 * named clicks, keys and typed lines, and Frames advances the engine. Steps within a test depend
 * on order: a save must exist before the load list shows it, and the console must be toggled open
 * before lines are typed into it.
 */
using System;
using System.IO;
using PRIVIVAN.Model;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class StartTests
	{
		[Fact]
		public void NewGameFromTheMainMenuReachesThorwal()
		{
			World.NewGame();

			Assert.Equal("game", Application.loadedLevelName);
			Assert.Equal("thorwal", MCP.cp.ap.loc.dungeon);
			Assert.IsType<TownView>(MCP.mInst.currentLocation);
			Assert.Equal("Thorwal", MCP.mInst.locationLabel.text);
			// The start time is compared after rounding to two decimals, so the few frames the new
			// game already ran do not break the match.
			Assert.Equal(GlobalSettings.time.starttime, MCP.currentTime, 2);
		}
	
		[Fact]
		public void ContinueAndLoadFromTheMenuOfferSavesButNotTheStartFile()
		{
			World.NewGame();
			MCP.mInst.SaveGame("mysave");
			// Escape opens the in-game menu and btExit returns to the menu scene, which is checked
			// before the load list is opened there.
			Start.Program.Run("key Escape");
			Start.Program.Run("click btExit");
			Assert.Equal("menu", Application.loadedLevelName);

			Start.Program.Run("click btLoad");
			SaveGameEntry[] rows = SaveLoadControl.i.content.GetComponentsInChildren<SaveGameEntry>();
			// Rows are matched by their label, so the name passed to SaveGame is what the list
			// must show.
			Assert.Contains(rows, r => r.entryname.text == "mysave");
			Assert.DoesNotContain(rows, r => r.entryname.text == "start");

			Start.Program.Run("click btClose");
			Start.Program.Run("click btContinue");
			// Continue loads over several frames, so ten are run before the loaded name and
			// location are read.
			Start.Program.Frames(10);
			Assert.Equal("mysave", MCP.mInst.loadGameName);
			Assert.IsType<TownView>(MCP.mInst.currentLocation);
		}

		[Fact]
		public void ContinueIsOffWhileNoSaveIsListed()
		{
			World.Prepare();
			// Every file in the save folder is deleted so that the menu built afresh by Setup
			// finds nothing to list.
			foreach (string save in Directory.GetFiles(GlobalSettings.SavegamePath))
				File.Delete(save);
			StandInHook.ClearScene();
			Start.Program.Setup();

			// A click on the switched-off Continue button makes Run throw, and the level stays the
			// menu.
			Assert.Throws<ArgumentException>(() => Start.Program.Run("click btContinue"));
			Assert.Equal("menu", Application.loadedLevelName);
		}

		[Fact]
		public void LeavingForTheMenuAfterALoadRunsNoScriptOfTheGame()
		{
			World.NewGameWithParty();
			World.Run("click tempel_9", "click menu_57", "wait 6");
			MCP.mInst.SaveGame("Morgen");
			// The save is loaded again from the list's first row, and the last Escape reopens the
			// menu inside the loaded game.
			World.Run("key Escape", "click btLoad", "click gamePrefab(Clone)#1", "click action", "wait 2", "key Escape");

			// World.Logged gives the log of running the click, so an exception raised on the way
			// to the menu fails the test.
			Assert.DoesNotContain("Exception", World.Logged("click btExit"));
			Assert.Equal("menu", Application.loadedLevelName);
		}

		[Fact]
		public void ConsoleRunsCommandsAndScriptLinesAndNamesAnUnknownCommand()
		{
			World.NewGame();
			Start.Program.Run("key ToggleConsole");
			Start.Program.Run("type consolein translate thorwal_0");
			Start.Program.Run("type consolein getPartyCount()");
			Start.Program.Run("type consolein tranzlate thorwal_0");

			// After trimming, the last three lines are the answers to the three typed commands, in
			// the order they were typed.
			string[] lines = CraftyConsole.inst.consoleout.text.Trim().Split('\n');
			Assert.Equal("Thorwal", lines[lines.Length - 3]);
			Assert.Equal("0", lines[lines.Length - 2]);
			Assert.Contains("Unknown Command *tranzlate*", lines[lines.Length - 1]);
		}

		[Fact]
		public void GiveItemFillsTheHerosStackAndEnds()
		{
			World.NewGameWithParty();
			Start.Program.Run("key ToggleConsole");
			Start.Program.Run("type consolein giveItem(45, 2)");

			int rations = 0;
			// Rations are summed over every slot, because the gift may top up a stack and start
			// another; empty slots hold null.
			foreach (Item it in MCP.cp.ap.character[0].inventory.Values)
				if (it != null && it.itemid == 45)
					rations += it.count;
			Assert.Equal(7, rations);
		}
	}
}
