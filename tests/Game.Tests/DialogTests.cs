/*
 * Tests the dialog windows, script callbacks, questbook and party splitting, driven by Run
 * commands and by Console, which takes script calls. Js evaluates an expression in the current
 * location's script engine to read back what the scripts have stored. Text, Headline, Names and
 * Off read labels, party names and button states, and Headline gives null once the dialog window
 * is gone, which is how a test sees a dialog end. PartyOfThree builds a three-hero party in
 * Thorwal for the split tests.
 */
using PRIVIVAN.Model;
using UnityEngine;
using Xunit;
using static Game.Tests.World;

namespace Game.Tests
{
	public class DialogTests
	{
		static object Js(string expression)
		{
			return MCP.mInst.currentLocation.engine.Evaluate(expression);
		}

		static string Text(string name)
		{
			return GameObject.Find(name).GetComponent<UILabel>().text;
		}

		static string Headline()
		{
			GameObject h = GameObject.Find("Dialog/window/_headline");
			return h == null ? null : h.GetComponent<UILabel>().text;
		}

		[Fact]
		public void NpcDialogOfABuildingAnswersGivesATipSwitchesPartnerAndEnds()
		{
			World.NewGameWithParty();
			// haus_15 opens the fisherman's dialog, which greets the first hero by name.
			Run("click haus_15");
			Assert.Equal("Olvir, der Fischer", Headline());
			Assert.Contains("Was wollt ihr, Thorn?", Text("_text"));
			Assert.Equal("Wir sind zu 2. Lebt ihr allein hier?", Text("choice3"));

			// choice2 gives a tip, and the party then knows it.
			Run("click choice2");
			Assert.Contains(CraftyLocalization.Loca("thorwal_20"), Text("_text"));
			Assert.True(MCP.cp.tipKnown("thorwal_20"));
			Run("click choice1");
			// the answer given is gone now, and the next button takes the next answer
			Assert.Equal("Wir sind zu 2. Lebt ihr allein hier?", Text("choice2"));
			Run("click choice2");
			// choice2 switches the speaker to Hjalmar, and choice2 again switches back.
			Assert.Equal("Hjalmar", Headline());
			Run("click choice2");
			Assert.Equal("Olvir, der Fischer", Headline());
			// choice3 ends the dialog.
			Run("click choice3");
			Assert.Null(Headline());
		}

		[Fact]
		public void DialogResultLhOpensTheHouseItNames()
		{
			World.NewGameWithParty();
			// Run takes several commands and carries them out in order; the third answer opens the
			// tavern of the house it names.
			Run("click haus_15", "click choice3", "click choice1");
			Assert.Null(Headline());
			Assert.IsType<TavernController>(MCP.mInst.currentControl);
		}

		[Fact]
		public void ScriptStartedDialogGoesOnWithTheNumberBoxAnswer()
		{
			World.NewGameWithParty();
			Console("startdlg('olvir')");
			// The number 7 gets the wrong-count reply; 12 later on is right and grants map part 0.
			Run("click choice1", "type input 7");
			Assert.Equal("\"7 Heringe? Nein, es waren zwölf.\"", Text("_text"));
			Run("click choice1", "click choice1", "type input 12");
			Assert.StartsWith("\"Zwölf, genau!", Text("_text"));
			Assert.True(MCP.cp.schickmap.hasMappart[0]);
		}

		[Fact]
		public void ScriptDialogMessageAndNumberAnswerTheScript()
		{
			World.NewGameWithParty();
			// Each callback appends to res, so its final value records the order and arguments of
			// every answer.
			Console("var res = ''; function OnDialogResult(c, r) { res += c + r; }; function got(v) { res += 'n' + v; }; function who(i) { res += 'c' + i; };");
			Console("showDialogue('way', {text: 'Wohin?', btcap1: 'Links', btcap2: 'Rechts'})");
			Assert.Equal("Rechts", Text("choice2"));
			Assert.Null(GameObject.Find("choice3"));
			// choice2 comes back as 1, which adds way1 through OnDialogResult.
			Run("click choice2");

			Console("showMessage('text_hello')");
			Assert.Equal("text_hello", Text("Messagebox/window/text"));
			Run("click closeMessageBox");

			Console("getNumber({message: 'text_howmany', callback: 'got', min: 2, max: 10, step: 2})");
			// 99 is above max 10, so the box clamps it and stays open; 4 lies within 2 to 10 on a
			// step of 2, so it closes the box and calls got.
			Run("type input 99");
			Assert.Equal("10", GameObject.Find("InputBox/window/input").GetComponent<UIInput>().text);
			Run("type input 4");
			Assert.Null(GameObject.Find("InputBox/window"));

			Console("chooseSingleCharacter('text_who', 'who')");
			// The chosen portrait comes back as 1, so res reads way1 + n4 + c1.
			Run("click char1");
			Assert.Equal("way1n4c1", Js("res"));
			Assert.False(CharChoiceBox.isActive);
		}

		[Fact]
		public void ScriptCallsTakeTheDefaultsOfTheFieldsTheyLeaveOut()
		{
			World.NewGameWithParty();
			// Only which and who are given, yet the call still returns an object whose ok is a
			// bool.
			Console("var check = rollCheck({which: 'wildnisleben', who: 0});");
			Assert.IsType<bool>(Js("check.ok"));
			// With only a route given, the journey starts from thorwal a few frames later.
			Console("setJourneyState({route: 'thorwal-prem'});");
			Run("frames 5");
			Assert.Equal("thorwal", MCP.cp.journey.from);
			// The array fills the string's placeholders in order.
			Assert.Equal("Das kostet 5, ihr habt nur 7.", Js("getLangString('text_notenoughmoney', [5, 7])"));
		}

		static string[] Rows()
		{
			return System.Array.ConvertAll(QuestbookControl.mInst.listPanel.GetComponentsInChildren<UILabel>(), l => l.text);
		}

		[Fact]
		public void QuestbookShowsQuestsTipsHelpPlacesAndTheMainQuestMap()
		{
			World.NewGameWithParty();
			// Talking to the fisherman first adds the messenger quest and a tip.
			Run("click haus_15", "click choice2", "click choice1", "click choice3");
			Run("click menu_45");
			Assert.Equal(new string[] { "Thorwal", "Der Bote" }, Rows());
			// The entry's clone is clicked, and the wait lets its page appear.
			Run("click prefabEntry(Clone)", "wait 1");
			// The page splits the text into a first letter, a first paragraph and the rest; joined
			// and trimmed, they equal the quest's text.
			Assert.Equal(CraftyLocalization.Loca("quest_thorwal_messenger_1"), (Text("contentFirstletter") + Text("contentFirstpara") + Text("contentText")).Trim());

			Run("click questbook_cat_tips", "click prefabEntry(Clone)", "wait 1");
			Assert.Equal(new string[] { "-T-", "Thorwal" }, Rows());
			Assert.StartsWith("Am Weg nach Prem", Text("contentFirstletter") + Text("contentFirstpara"));

			Run("click questbook_cat_help");
			Assert.Equal(new string[] { "Die Gruppe", "Reisen", "Lager", "Kampf" }, Rows());
			Run("click questbook_cat_places");
			Assert.Contains("Fähre Tjoila", Rows());
			// The main quest map button is missing until a map piece is owned; after
			// addMappiece(3), piece3 is drawn and piece1 is not.
			Assert.Null(GameObject.Find("mainquestMap"));

			Console("addMappiece(3)");
			Run("click closeMapdisp", "click closeQuestbook", "click menu_45", "click mainquestMap");
			Assert.NotNull(GameObject.Find("MainquestMap/window/piece3"));
			Assert.Null(GameObject.Find("MainquestMap/window/piece1"));
			Run("click closeMapdisp", "click closeQuestbook");
			Assert.Null(GameObject.Find("Questbook/window"));
		}

		[Fact]
		public void AQuestAtStepNaughtShowsAnEmptyPage()
		{
			World.NewGameWithParty();
			Run("click haus_15", "click choice2", "click choice1", "click choice3");
			// Step 0 leaves the page blank, yet the content panel still fades in fully.
			Console("setQuestState('thorwal_messenger', 0)");
			Run("key ToggleConsole", "click menu_45", "click prefabEntry(Clone)", "wait 1");
			Assert.Equal(string.Empty, Text("contentFirstletter") + Text("contentFirstpara") + Text("contentText"));
			Assert.Equal(1f, QuestbookControl.mInst.contentPanel.alpha);
		}

		/// <summary>
		/// A party of three out of the temple, walking in thorwal.
		/// </summary>
		static Party PartyOfThree()
		{
			World.NewGameWithParty();
			// Hjalf joins as a third hero before the party leaves the temple.
			DDCharacters.AddCharacter(World.Hero("viking", "Hjalf"));
			Run("click tempel_9", "click menu_57", "wait 6");
			return MCP.cp;
		}

		static string[] Names(PartyPart part)
		{
			return part.character.ConvertAll(pc => pc.shortname).ToArray();
		}

		static bool Off(string button)
		{
			return GameObject.Find(button).GetComponent<CraftyMenuButton>().disabled;
		}

		[Fact]
		public void DivideWalkAwaySwitchWalkBackAndUnite()
		{
			Party p = PartyOfThree();
			Vector3 stood = MCP.mInst.currentParty.transform.position;
			// menu_54 divides the party: the chosen Alrik and Hjalf become the active part and
			// Thorn the other.
			Run("click menu_54", "click char1", "click char2", "click okButton");
			Assert.Equal(new string[] { "Alrik", "Hjalf" }, Names(p.ap));
			// With two parts, 1 - activeParty is the index of the part not in play.
			Assert.Equal(new string[] { "Thorn" }, Names(p.partypart[1 - p.activeParty]));
			// The name of a hero outside the active part is dimmed to 0.25.
			Assert.Equal(0.25f, DDCharacters.charViewList.Find(cv => cv.basechar.shortname == "Thorn").cname.alpha);

			// After 60 frames of walking, the other part's marker still stands where all three
			// stood, and unite (menu_55) is off while the parts are apart.
			Run("hold Vertical 1 60", "frames 60");
			OtherPartyBehaviour marker = (OtherPartyBehaviour)Object.FindObjectOfType(typeof(OtherPartyBehaviour));
			Assert.Equal(stood, marker.transform.position);
			Assert.True(Off("menu_55"));
			// menu_53 switches to Thorn, who is still within 0.5 of that spot.
			Run("click menu_53");
			Assert.Equal(new string[] { "Thorn" }, Names(p.ap));
			Assert.True((stood - MCP.mInst.currentParty.transform.position).magnitude < 0.5f);
			// Walking Thorn the same way brings him to the others, so unite is enabled; afterwards
			// one part holds all three and switching is off.
			Run("hold Vertical 1 60", "frames 60");
			Assert.False(Off("menu_55"));
			Run("click menu_55");
			Assert.Single(p.partypart);
			Assert.Equal(3, p.ap.character.Count);
			Assert.True(Off("menu_53"));
		}

		[Fact]
		public void APartyOfTwoIsDividedByTheOneHeroChosen()
		{
			World.NewGameWithParty();
			Party p = MCP.cp;
			// With two heroes, choosing one is enough to split, and the box closes on okButton.
			Run("click menu_54", "click char1");
			Assert.True(CharChoiceBox.isActive);
			Run("click okButton");
			Assert.Equal(new string[] { "Alrik" }, Names(p.ap));
			Assert.Equal(new string[] { "Thorn" }, Names(p.partypart[1 - p.activeParty]));
			Assert.False(CharChoiceBox.isActive);
		}

		[Fact]
		public void UniteIsRefusedApartAfterASwitchAndTheScriptSplitsOneOff()
		{
			Party p = PartyOfThree();
			// The script leaves hero 0 behind in a part of his own, and the console is then
			// closed.
			Console("splitLeaveCharacter(0)");
			Run("key ToggleConsole");
			Assert.Equal(new string[] { "Alrik", "Hjalf" }, Names(p.ap));
			// Only the active part walks before the switch, so Thorn is apart from them: unite is
			// disabled, and clicking it still leaves two parts.
			Run("hold Vertical 1 60", "frames 60", "click menu_53");
			Assert.Equal(new string[] { "Thorn" }, Names(p.ap));
			Assert.True(Off("menu_55"));
			Run("click menu_55");
			Assert.Equal(2, p.partypart.Count);
		}

		[Fact]
		public void RandomDialogGivesATipAndHandsTheBuyOnToItsCaller()
		{
			World.NewGameWithParty();
			string result = null;
			// The callback gets the dialog's result: nothing after the tip, and bonusbuy after
			// choice1.
			new RandomDialog("herberge", MCP.cp, r => result = r).start("Wirt", (TownView)MCP.mInst.currentLocation);
			Assert.Equal("Wirt", Headline());
			Run("click choice2");
			Assert.Contains(CraftyLocalization.Loca("thorwal_20"), Text("_text"));
			Assert.Null(result);
			Run("click choice1");
			Assert.Equal("bonusbuy", result);
		}

		[Fact]
		public void ContextActionAnswersOneChoiceAtOnceAndShowsTwoOrThree()
		{
			World.NewGame();
			// got starts at -2 so that an answer of 0 can be told apart from no call at all.
			int got = -2;
			// A single choice is answered at once with 0, and no window is shown.
			ContextAction.show(new string[] { "text_a" }, new string[0], i => got = i);
			Assert.Equal(0, got);
			Assert.Null(GameObject.Find("ContextAction/win"));

			ContextAction.show(new string[] { "text_a", "text_b" }, new string[0], i => got = i);
			// Two choices show no third button; with three, bt3 answers 2 and closes the window.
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
			// Movement is locked while the box is open and freed on cancel, which answers false.
			Assert.True(MCP.lockMovement);
			Run("click confirmCancel");
			Assert.False(ok);
			Assert.False(MCP.lockMovement);

			int chosen = -1;
			bool? back = null;
			MultiChoiceBox.show("text_hl", "text_which", new string[] { "eins", "zwei", "drei" }, i => chosen = i);
			// The #2 clone answers 1, the second of the three choices.
			Run("click prefabSinglechoice(Clone)#2");
			Assert.Equal(1, chosen);
			MultiChoiceBox.show("text_hl", "text_which", new string[] { "eins" }, i => chosen = i);
			// The back button answers true, and the box is gone.
			MultiChoiceBox.displayBackButton(b => back = b);
			Run("click btBack");
			Assert.True(back);
			Assert.Null(GameObject.Find("onCloseClick"));
		}
	}
}
