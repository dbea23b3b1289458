using PRIVIVAN.Model;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class StartTests
	{
		static void NewGame()
		{
			World.Prepare();
			StandInHook.ClearScene();
			Start.Program.Setup();
			Start.Program.Run("click btNewGame");
			Start.Program.Frames(10);
		}

		[Fact]
		public void NewGameFromTheMainMenuReachesThorwal()
		{
			NewGame();

			Assert.Equal("game", Application.loadedLevelName);
			Assert.Equal("thorwal", MCP.cp.ap.loc.dungeon);
			Assert.IsType<TownView>(MCP.mInst.currentLocation);
			Assert.Equal("Thorwal", MCP.mInst.locationLabel.text);
			Assert.Equal(GlobalSettings.time.starttime, MCP.currentTime, 2);
		}
	
		[Fact]
		public void ConsoleRunsCommandsAndScriptLinesAndNamesAnUnknownCommand()
		{
			NewGame();
			Start.Program.Run("key ToggleConsole");
			Start.Program.Run("type consolein translate thorwal_0");
			Start.Program.Run("type consolein getPartyCount()");
			Start.Program.Run("type consolein tranzlate thorwal_0");

			string[] lines = CraftyConsole.inst.consoleout.text.Trim().Split('\n');
			Assert.Equal("Thorwal", lines[lines.Length - 3]);
			Assert.Equal("0", lines[lines.Length - 2]);
			Assert.Contains("Unknown Command *tranzlate*", lines[lines.Length - 1]);
		}
	}
}
