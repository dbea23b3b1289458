using PRIVIVAN.Model;
using UnityEngine;
using Xunit;
namespace Game.Tests {
	public class ScratchTests {
		static void Run(params string[] lines) { foreach (string l in lines) { System.Console.WriteLine("> " + l); Start.Program.Run(l); } }
		[Fact]
		public void Scratch() {
			var w = new System.IO.StreamWriter("/tmp/scratch.txt"); w.AutoFlush = true; System.Console.SetOut(w);
			World.NewGameWithParty();
			Run("click tempel_9", "click menu_57", "click menu_57");
			Run("hold Vertical -1 30", "click haus_16", "frames 10", "click closeMessageBox");
			Run("hold Vertical 1 30", "click closeMessageBox", "hold Vertical 1 30", "click door1", "click menu_52");
			Random.seed = 1;
			Run("click char1");
			Start.Screen.Print();
			Run("frames 30");
			Start.Screen.Print();
		}
	}
}
