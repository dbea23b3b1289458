using Jurassic;
using PRIVIVAN.Model;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class DialogTests
	{
		static void Run(params string[] lines)
		{
			foreach (string line in lines)
				Start.Program.Run(line);
		}

		/// <summary>
		/// A script line typed into the console, as a player does.
		/// </summary>
		static void Script(string line)
		{
			if (!CraftyConsole.inst.igconsole.activeSelf)
				Run("key ToggleConsole");
			Run("type consolein " + line);
		}

		static object Js(string expression)
		{
			return MCP.mInst.currentLocation.engine.Evaluate(expression);
		}

		static string Text(string name)
		{
			return GameObject.Find(name).GetComponent<UILabel>().text;
		}

		[Fact]
		public void ScriptDialogMessageAndNumberAnswerTheScript()
		{
			World.NewGame();
			Script("var res = ''; function OnDialogResult(c, r) { res += c + r; }; function got(v) { res += 'n' + v; };");
			Script("showDialogue('way', {text: 'Wohin?', btcap1: 'Links', btcap2: 'Rechts'})");
			Assert.Equal("Rechts", Text("choice2"));
			Assert.Null(GameObject.Find("choice3"));
			Run("click choice2");

			Script("showMessage('text_hello')");
			Assert.Equal("text_hello", Text("Messagebox/window/text"));
			Run("click closeMessageBox");

			Script("getNumber({message: 'text_howmany', callback: 'got', min: 2, max: 10, step: 2})");
			Run("type input 99");
			Assert.Equal("10", GameObject.Find("InputBox/window/input").GetComponent<UIInput>().text);
			Run("type input 4");
			Assert.Equal("way1n4", Js("res"));
			Assert.Null(GameObject.Find("InputBox/window"));
		}

		[Fact]
		public void ContextActionAnswersOneChoiceAtOnceAndShowsTwoOrThree()
		{
			World.NewGame();
			int got = -2;
			ContextAction.show(new string[] { "text_a" }, new string[0], i => got = i);
			Assert.Equal(0, got);
			Assert.Null(GameObject.Find("ContextAction/win"));

			ContextAction.show(new string[] { "text_a", "text_b" }, new string[0], i => got = i);
			Assert.Null(GameObject.Find("ContextAction/win/bt3"));
			ContextAction.show(new string[] { "text_a", "text_b", "text_c" }, new string[0], i => got = i);
			Run("click bt3");
			Assert.Equal(2, got);
			Assert.Null(GameObject.Find("ContextAction/win"));
		}

		[Fact]
		public void ConfirmboxAndMultiChoiceBoxAnswerTheirButtons()
		{
			World.NewGame();
			bool? ok = null;
			Confirmbox.askNormal("text_sure", b => ok = b);
			Assert.True(MCP.lockMovement);
			Run("click confirmCancel");
			Assert.False(ok);
			Assert.False(MCP.lockMovement);

			int chosen = -1;
			bool? back = null;
			MultiChoiceBox.show("text_hl", "text_which", new string[] { "eins", "zwei", "drei" }, i => chosen = i);
			Run("click prefabSinglechoice(Clone)#2");
			Assert.Equal(1, chosen);
			MultiChoiceBox.show("text_hl", "text_which", new string[] { "eins" }, i => chosen = i);
			MultiChoiceBox.displayBackButton(b => back = b);
			Run("click btBack");
			Assert.True(back);
			Assert.Null(GameObject.Find("onCloseClick"));
		}
	}
}
