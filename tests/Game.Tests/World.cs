using System;
using System.Globalization;
using System.IO;
using PRIVIVAN.Model;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
	/// <summary>
	/// The game's data, loaded once as the host loads it, the model's callbacks wired to the
	/// current party.
	/// </summary>
	static class World
	{
		public static Party party;
		static bool loaded;

		/// <summary>
		/// Invariant culture, HOME in a temporary folder with its Documents folder (where the game
		/// keeps saves and heroes), Application.dataPath at 002_part.
		/// </summary>
		public static void Prepare()
		{
			CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
			CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
			if (home != null)
				return;
			home = Directory.CreateTempSubdirectory("privivan-home").FullName;
			Directory.CreateDirectory(Path.Combine(home, "Documents"));
			Environment.SetEnvironmentVariable("HOME", home);
			string dir = AppContext.BaseDirectory;
			while (!File.Exists(Path.Combine(dir, "Game.slnx")))
				dir = Path.GetDirectoryName(dir);
			Application.dataPath = Path.Combine(dir, "002_part");
		}

		static string home;

		public static void Load()
		{
			Prepare();
			MCPIF.getCurrentTime = () => party.currentTime;
			MCPIF.getCurrentParty = () => party;
			if (loaded)
				return;
			loaded = true;
			new GameObject("localization").AddComponent<CraftyLocalization>();
			GlobalSettings.load();
			ItemDefinition.load();
			SkillDefinition.load();
			DurableEffect.load();
			CharacterClass.load();
			NPCDefinition.load();
			GlobalFight.load();
			TraderData.load();
			WonderDefinition.load();
			BuildingEvent.load();
			QuestDefinition.load();
			TravelRoute.load();
		}

		/// <summary>
		/// Lines of the start's commands, run one after another as a player gives them.
		/// </summary>
		public static void Run(params string[] lines)
		{
			foreach (string line in lines)
				Start.Program.Run(line);
		}

		/// <summary>
		/// What the game logs while the lines run.
		/// </summary>
		public static string Logged(params string[] lines)
		{
			StringWriter log = new StringWriter();
			TextWriter stdout = System.Console.Out;
			System.Console.SetOut(log);
			try {
				Run(lines);
			} finally {
				System.Console.SetOut(stdout);
			}
			return log.ToString();
		}

		/// <summary>
		/// A line typed into the console, opened first as a player opens it.
		/// </summary>
		public static void Console(string line)
		{
			if (!CraftyConsole.inst.igconsole.activeSelf)
				Run("key ToggleConsole");
			Run("type consolein " + line);
		}

		/// <summary>
		/// The text of the message box, or null while it is closed.
		/// </summary>
		public static string Message()
		{
			Messagebox box = GameObject.Find("Messagebox").GetComponent<Messagebox>();
			return box.window.activeSelf ? box.text.text : null;
		}

		/// <summary>
		/// The question of the confirm box, or null while it is closed.
		/// </summary>
		public static string Question()
		{
			Confirmbox box = GameObject.Find("Confirmbox").GetComponent<Confirmbox>();
			return box.confirmWindow.gameObject.activeSelf ? box.text.text : null;
		}

		/// <summary>
		/// A new game from the main menu of the start, standing in thorwal.
		/// </summary>
		public static void NewGame()
		{
			Prepare();
			StandInHook.ClearScene();
			Start.Program.Setup();
			Start.Program.Run("click btNewGame");
			Start.Program.Frames(10);
		}

		/// <summary>
		/// A new game whose party holds a viking and a mage, put into the portrait bar as the
		/// temple's party list puts a saved hero there.
		/// </summary>
		public static void NewGameWithParty()
		{
			NewGame();
			DDCharacters.AddCharacter(Hero("viking", "Thorn"));
			DDCharacters.AddCharacter(Hero("magician", "Alrik"));
			Start.Program.Frames(5);
		}

		/// <summary>
		/// A hero of a class as the character generator makes one and the temple's list loads it.
		/// </summary>
		public static PlayerCharacter Hero(string cls, string name)
		{
			CharacterClass cClass = CharacterClass.repo[cls];
			PlayerCharacter pc = new PlayerCharacter(name, name + " the Bold");
			pc.klasse = new CharacterClass(cClass);
			if (cClass.hasschool)
				foreach (int school in cClass.schools.Keys)
					pc.klasse.school = school;
			pc.attribs["LE"].val = cClass.startle.roll();
			pc.attribs["AE"].val = cClass.candomagic ? cClass.startae.roll() : 0;
			pc.attribs["Geld"].val = 300;
			cClass.initSkillsAndSpells(pc);
			cClass.initInventory(pc);
			pc.attribs["cLE"].val = pc.attribs["LE"].val;
			pc.attribs["cAE"].val = pc.attribs["AE"].val;
			// what loading the saved hero does: the effects of what it carries
			pc.sanitycheck();
			return pc;
		}
	}
}
