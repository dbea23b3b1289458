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
			World.Prepare();
			StandInHook.ClearScene();
			Start.Program.Setup();
			Start.Program.Run("click btNewGame");
			Start.Program.Frames(10);

			Assert.Equal("game", Application.loadedLevelName);
			Assert.Equal("thorwal", MCP.cp.ap.loc.dungeon);
			Assert.IsType<TownView>(MCP.mInst.currentLocation);
			Assert.Equal("Thorwal", MCP.mInst.locationLabel.text);
			Assert.Equal(GlobalSettings.time.starttime, MCP.currentTime, 2);
		}
	}
}
