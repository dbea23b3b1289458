/*
 * Tests for saving and loading, the pause menu and settings, the debug console, and music, sound
 * and voice-over. They drive the game through Run and Console and read results from singletons
 * such as MCP, SaveLoadControl, CraftyConsole and MusicControl. Save files and PlayerPrefs keys
 * outlast a test, so the tests delete the ones they create, several of them in finally blocks. The
 * helpers give the last console line, the names in the save list, whether a save file exists, and
 * the music source that is currently heard.
 */
using System.IO;
using System.Linq;
using PRIVIVAN;
using PRIVIVAN.Model;
using UnityEngine;
using Xunit;
using static Game.Tests.World;

namespace Game.Tests
{
	/// <summary>
	/// In the game: save and load, the pause menu and settings, the console, music, sound and
	/// voice-over.
	/// </summary>
	public class InGameTests
	{
		/// <summary>
		/// The last line of console output after trimming, with UILabel's markup codes stripped.
		/// </summary>
		static string LastLog { get { string[] l = CraftyConsole.inst.consoleout.text.Trim().Split('\n'); return UILabel.StripCodes(l[l.Length - 1]); } }

		static string[] Rows { get { return SaveLoadControl.i.content.GetComponentsInChildren<SaveGameEntry>().Select(r => r.entryname.text).ToArray(); } }

		/// <summary>
		/// A save is found by name under GlobalSettings.SavegamePath with the .privivan1save
		/// extension.
		/// </summary>
		static bool Saved(string name) { return File.Exists(GlobalSettings.SavegamePath + name + ".privivan1save"); }

		/// <summary>
		/// The louder of the two music sources.
		/// </summary>
		static AudioSource Music {
			get {
				MusicControl m = MusicControl.mInst;
				// audio2 is chosen when it plays and audio1 is silent or quieter; otherwise audio1
				// is used. For example, with both playing at 0.2 and 0.6, audio2 is chosen.
				return m.audio2.isPlaying && (!m.audio1.isPlaying || m.audio2.volume > m.audio1.volume) ? m.audio2 : m.audio1;
			}
		}

		[Fact]
		public void AGameIsSavedUnderANameSavedOverOnYesAndAnOlderOneLoaded()
		{
			World.NewGameWithParty();
			// Clearing all saves makes the list contain only what this test writes.
			foreach (string f in Directory.GetFiles(GlobalSettings.SavegamePath))
				File.Delete(f);
			Run("key Escape", "click btSave", "type saveGameName ab", "click action");
			// Saving under the two-letter name writes no file.
			Assert.False(Saved("ab"));
			Run("type saveGameName older", "click action", "wait 1");
			Assert.Equal("text_gamesaved", Message());
			Run("click closeMessageBox", "click SaveLoad/window/btClose");
			Assert.True(PauseMenu.inst.visible);
			Run("key Escape");
			int money = MCP.cp.ap.totalWealth;
			// Money and position are taken before the changes, to check that loading the older
			// save restores them.
			Vector3 at = MCP.mInst.currentPartyTrans.position;

			Console("changeWealth(-100)");
			Console("setQuestState(\"mainquest\", 2)");
			// Wealth, quest state and position are changed after the first save, so the older save
			// differs from the running game.
			Run("key ToggleConsole", "hold Vertical 1 30", "frames 40");
			Run("key Escape", "click btSave", "type saveGameName older", "click action");
			Assert.Equal("text_confirmoverwrite", Question());
			Run("click confirmCancel", "type saveGameName newer", "click action", "wait 1", "click closeMessageBox");
			// The list shows the newer save first.
			Assert.Equal(new[] { "newer", "older" }, Rows);
			// Picking the first row and saving over it asks for confirmation, then saves.
			Run("click gamePrefab(Clone)#1", "click action");
			Assert.Equal("text_confirmoverwrite", Question());
			Run("click confirmOk", "wait 1");
			Assert.Equal("text_gamesaved", Message());

			Run("click closeMessageBox", "click SaveLoad/window/btClose", "click btLoad", "click gamePrefab(Clone)#2", "click action", "frames 10");
			Assert.Equal("older", MCP.mInst.loadGameName);
			Assert.Equal(money, MCP.cp.ap.totalWealth);
			Assert.Equal(new[] { "Thorn", "Alrik" }, MCP.cp.ap.character.Select(c => c.shortname));
			Assert.Equal(0, MCP.mInst.currentLocation.getQuestState("mainquest"));
			// The loaded z position must match to within 1.
			Assert.Equal(at.z, MCP.mInst.currentPartyTrans.position.z, 1);
			Assert.False(SaveLoadControl.i.window.activeSelf);
		}

		[Fact]
		public void AGameSavedInTheCryptLoadsBackIntoItWithItsSpentTrigger()
		{
			World.NewGameWithParty();
			// Leaves the temple, walks into haus_16 and goes on inside; the game is saved there
			// and then left by the entrance.
			Run("click tempel_9", "click menu_57", "click menu_57", "hold Vertical -1 30", "click haus_16", "frames 10", "click closeMessageBox");
			Run("hold Vertical 1 30", "click closeMessageBox");
			MCP.mInst.SaveGame("crypt");
			Run("hold Vertical -1 30", "click entrance", "frames 10");
			Assert.IsType<TownView>(MCP.mInst.currentLocation);

			Run("key Escape", "click btLoad", "click gamePrefab(Clone)#1", "click action", "frames 20");
			DungeonView dv = Assert.IsType<DungeonView>(MCP.mInst.currentLocation);
			// After loading in the crypt, the hall's trigger is still spent.
			Assert.Equal(TriggerState.inactive, dv.ds.trigger["0_hall"]);
			File.Delete(GlobalSettings.SavegamePath + "crypt.privivan1save");
		}

		/// <summary>
		/// Saving is refused in battle (and with no one alive); the script's autosave is listed
		/// first, however new the others.
		/// </summary>
		[Fact]
		public void SavingIsRefusedInBattleAndTheAutosaveIsListedFirst()
		{
			World.NewGameWithParty();
			// Any BattleState disables saving; clearing it lets the next Escape close the menu.
			MCP.cp.bs = new BattleState();
			Run("key Escape");
			Assert.False(PauseMenu.inst.btSave.isEnabled);
			MCP.cp.bs = null;
			Run("key Escape");

			try {
				Console("autoSave()");
				MCP.mInst.SaveGame("later");
				Run("key ToggleConsole", "key Escape", "click btLoad");
				// The autosave is listed before "later", even though "later" was saved after it.
				Assert.Equal("auto", Rows[0]);
				Assert.Equal("later", Rows[1]);
			} finally {
				File.Delete(GlobalSettings.SavegamePath + "auto.privivan1save");
			}
		}

		[Fact]
		public void EscapeOpensAndClosesThePauseMenuAndTheSettingsAreKeptForTheNextStart()
		{
			World.NewGameWithParty();
			try {
				Run("wait 5", "key Escape");
				Assert.True(PauseMenu.inst.visible);
				Run("key Escape");
				Assert.False(PauseMenu.inst.visible);
				// Two clicks on the second down button take music to 4, and master is typed as 5.
				// The expected volume is 0.5 × 0.4 × 0.4 = 0.08.
				Run("key Escape", "click btSettings", "click ButtonDown#2", "click ButtonDown#2", "type volMaster/input 5", "click btSettingsOk");
				Assert.Equal(4, PlayerPrefs.GetInt("volume_music"));
				Assert.Equal(0.5f * 0.4f * 0.4f, Music.volume, 3);

				// A new game reads the same values back from PlayerPrefs; sound keeps its 10.
				World.NewGame();
				Run("key Escape", "click btSettings");
				SettingsScreen ss = GameObject.Find("Settings").GetComponent<SettingsScreen>();
				Assert.Equal(new[] { 5, 4, 10 }, new[] { ss.volMaster.val, ss.volMusic.val, ss.volSound.val });
				Run("wait 5");
				Assert.Equal(0.5f * 0.4f * 0.4f, Music.volume, 3);
				Run("click btExit");
				Assert.Equal("menu", Application.loadedLevelName);
				// the menu's hidden easter egg stops the music for its own sound
				Run("click Easteregg");
				Assert.True(GameObject.Find("Easteregg").audio.isPlaying);
				Assert.False(Music.isPlaying);
			} finally {
				// The keys are deleted so that later tests start with the default volumes.
				PlayerPrefs.DeleteKey("volume_master");
				PlayerPrefs.DeleteKey("volume_music");
			}
		}

		/// <summary>
		/// Quality: auto is the highest level; the lowest draws no shadows, so the town's sun goes.
		/// </summary>
		[Fact]
		public void AutoQualityIsTheHighestAndTheLowestSwitchesTheSunOff()
		{
			World.NewGameWithParty();
			Run("key Escape", "click btSettings", "click ddQuality", "click ddQuality_1", "click btSettingsOk");
			// The second quality entry sets level 0, the lowest, and the town's sun is switched
			// off.
			Assert.Equal(0, QualitySettings.GetQualityLevel());
			Assert.False(((TownView)MCP.mInst.currentLocation).usws.sun.gameObject.activeSelf);
			Run("click btSettings", "click ddQuality", "click ddQuality_0", "click btSettingsOk");
			// The first entry, auto, selects the highest level and stores autoquality as 1.
			Assert.Equal(QualitySettings.names.Length - 1, QualitySettings.GetQualityLevel());
			Assert.Equal(1, PlayerPrefs.GetInt("autoquality"));
			Assert.True(((TownView)MCP.mInst.currentLocation).usws.sun.gameObject.activeSelf);
		}

		/// <summary>
		/// A settings screen set up without the mouse look checkbox saves and closes on OK.
		/// </summary>
		[Fact]
		public void SettingsWithoutTheMouselookBoxAreSavedAndClosedOnOk()
		{
			World.NewGameWithParty();
			SettingsScreen ss = GameObject.Find("Settings").GetComponent<SettingsScreen>();
			// Clearing the checkbox field sets up a screen without it; OK must still apply the
			// quality and hide the panel.
			ss.cbAdsini = null;
			Run("key Escape", "click btSettings", "click ddQuality", "click ddQuality_1", "click btSettingsOk");
			Assert.Equal(0, QualitySettings.GetQualityLevel());
			Assert.False(ss.mainPanel.gameObject.activeSelf);
			// Auto quality is restored for later tests.
			Run("click btSettings", "click ddQuality", "click ddQuality_0", "click btSettingsOk");
		}

		/// <summary>
		/// A question answered while the temple's party list stays open: Escape closes the list
		/// and opens no pause menu.
		/// </summary>
		[Fact]
		public void EscapeAfterAQuestionInThePartyListClosesTheList()
		{
			World.NewGameWithParty();
			// Removing a hero is cancelled while the list stays open; Escape must then close only
			// the list.
			Run("click tempel_9", "click menu_19", "click remove0", "click confirmCancel", "key Escape");
			Assert.False(CharLoadScreen.mInst.visible);
			Assert.False(PauseMenu.inst.visible);
		}

		[Fact]
		public void InDebugModeEachConsoleCommandAnswersFromTheGame()
		{
			World.NewGameWithParty();
			MCP.isDebugMode = true;
			try {
				int ropes = MCP.cp.ap.character[0].getItemCount(121, false);
				Console("spawnItem 121");
				Assert.Equal(ropes + 1, MCP.cp.ap.character[0].getItemCount(121, false));
				// A spawned item is added to the first hero and the command itself is not echoed.
				Assert.DoesNotContain("spawnItem", CraftyConsole.inst.consoleout.text);
				Console("weaponCheck 0 AT");
				Assert.StartsWith("Thorn check Weapon AT", LastLog);
				Console("skillCheck x Klettern");
				// An unknown player id "x" is answered as an unknown command.
				Assert.StartsWith("Unknown Command *skillCheck*", LastLog);
				Console("attribCheck 1");
				// Missing arguments give the usage line.
				Assert.Equal("attribCheck <playerid> <attribute> [<modifier>]", LastLog);
				Console("wmstack");
				Assert.Equal("Focus stack: 0 window(s)", LastLog);
				float time = MCP.currentTime;
				Console("advanceTime 1");
				// After the wait, one unit of advanceTime has moved currentTime by 1/24, compared
				// to three decimals.
				Run("wait 7");
				Assert.Equal(time + 1f / 24f, MCP.currentTime, 3);
				Console("playvo olvir_1");
				Assert.True(VoiceoverSoundControl.i.audio.isPlaying);
				Console("startdlg olvir");
				Assert.Equal("Olvir, der Fischer", GameObject.Find("Dialog").GetComponent<Dialog>()._headline.text);
				Run("click choice4");
				Assert.StartsWith("Dialog Result: ", LastLog);
				Console("jump prem");
				Run("frames 10");
				Assert.Equal("Prem", MCP.mInst.locationLabel.text);
				// UpArrow brings back the last command typed.
				Run("key UpArrow");
				Assert.Equal("jump prem", CraftyConsole.inst.consolein.text);
			} finally {
				MCP.isDebugMode = false;
			}
		}

		[Fact]
		public void OutOfDebugModeOnlyTheGeneralCommandsRun()
		{
			World.NewGameWithParty();
			int ropes = MCP.cp.ap.character[0].getItemCount(121, false);
			Console("spawnItem 121");
			Console("translate thorwal_0");
			// Outside debug mode, spawnItem adds nothing while translate still answers with the
			// localized text.
			Assert.Equal(ropes, MCP.cp.ap.character[0].getItemCount(121, false));
			Assert.Equal("Thorwal", LastLog);
		}

		[Fact]
		public void TheAmbientFollowsThePlaceAndAVoicedLineLowersTheMusicWhileItPlays()
		{
			World.NewGameWithParty();
			Run("click tempel_9", "wait 5");
			Assert.Equal("music/musicTemple", Music.clip.name);
			Run("click menu_57", "click menu_57", "wait 5");
			Assert.Equal("music/musicTown", Music.clip.name);
			// The music volume before the voice line, as the reference for lowering it and
			// bringing it back.
			float vol = Music.volume;

			Run("click haus_15", "wait 1.5");
			Assert.Equal("olvir_1", VoiceoverSoundControl.i.audio.clip.name);
			// While the voice line plays, the music drops below a third of its earlier volume;
			// once the line ends, its TweenVolume target is back at that volume.
			Assert.True(Music.volume < vol / 3f);
			Run("wait 1");
			Assert.False(VoiceoverSoundControl.i.audio.isPlaying);
			Assert.Equal(vol, Music.GetComponent<TweenVolume>().to);
			// a line without a voice file is marked, and later passed over
			Run("click choice1");
			Assert.Equal(EVOState.no, CraftyLocalization.instance.GetVOState("olvir_fish"));
		}

		/// <summary>
		/// The town's random sound within 20 seconds; once out of the temple, footsteps while the
		/// party walks to the harbour, whose sound plays once the party is within reach.
		/// </summary>
		[Fact]
		public void SoundsPlayWhereTheSceneHasThemAndFootstepsWhileWalking()
		{
			World.NewGameWithParty();
			// Twenty-two seconds leaves time for the town's random sound to start.
			Run("wait 22");
			Assert.Equal("sound/town", GameObject.Find("RandomAudio").audio.clip.name);
			Run("click tempel_9", "click menu_57", "click menu_57");
			AudioSource harbour = GameObject.Find("hafen_2/TriggeredAudio").audio;
			AudioSource steps = GameObject.Find("Footsteps").GetComponent<FootstepSoundControl>().playa;
			Assert.False(harbour.isPlaying);
			// Holding forward plays footsteps while walking; further on, the harbour's triggered
			// sound starts.
			Run("hold Vertical 1 100");
			Assert.Equal("sound/walksteps", steps.clip.name);
			Assert.True(steps.isPlaying);
			Run("hold Vertical 1 140");
			Assert.True(harbour.isPlaying);
			Run("frames 5");
			// A few frames after the party stops, the footsteps stop too.
			Assert.False(steps.isPlaying);
		}
	}
}
