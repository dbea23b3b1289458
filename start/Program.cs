using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

namespace Start
{
	/// <summary>
	/// The start plays the engine's part: it builds the scenes the game asks for, loads "menu", then
	/// reads commands, one a line, from FILE or standard input, and runs frames (README.md).
	/// </summary>
	public static class Program
	{
		const int FramesPerCommand = 5;

		public static int Main(string[] args)
		{
			// --editor: the game runs as in the engine's editor, where it turns its debug mode on
			if (args.Length > 0 && args[0] == "--editor") {
				StandInHook.RunAsEditor();
				args = args[1..];
			}
			Setup();
			TextReader input = args.Length > 0 ? new StreamReader(args[0]) : Console.In;
			string line;
			while (!StandInHook.quitRequested && (line = input.ReadLine()) != null) {
				line = line.Trim();
				if (line == string.Empty || line.StartsWith("#"))
					continue;
				Console.WriteLine("> " + line);
				if (line == "quit")
					break;
				try {
					Run(line);
				} catch (Exception e) {
					Console.WriteLine("! " + e.Message);
				}
			}
			return 0;
		}

		/// <summary>
		/// Application.dataPath at 002_part, the invariant culture, the user's Personal folder
		/// (where the game keeps saves and heroes), the scenes, and the menu loaded.
		/// </summary>
		public static void Setup()
		{
			CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
			CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
			string dir = AppContext.BaseDirectory;
			while (!File.Exists(Path.Combine(dir, "Game.slnx")))
				dir = Path.GetDirectoryName(dir);
			Application.dataPath = Path.Combine(dir, "002_part");
			Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile, Environment.SpecialFolderOption.DoNotVerify), "Documents"));
			Scenes.Register();
			StandInHook.LoadScene("menu");
			Frames(FramesPerCommand);
		}

		public static void Frames(int n)
		{
			for (int i = 0; i < n && !StandInHook.quitRequested; i++)
				StandInHook.RunFrame();
		}

		public static void Run(string line)
		{
			string[] w = line.Split(new char[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
			switch (w[0]) {
			case "frames":
				Frames(int.Parse(w[1]));
				return;
			case "wait":
				float until = Time.time + float.Parse(w[1]);
				while (Time.time < until && !StandInHook.quitRequested)
					StandInHook.RunFrame();
				return;
			case "key":
				StandInHook.Press(w[1]);
				break;
			case "hold":
				// the axis name may hold a space ("Mouse X"); the frames held run at once
				string[] h = line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
				int held = int.Parse(h[h.Length - 1]);
				StandInHook.Hold(string.Join(" ", h, 1, h.Length - 3), float.Parse(h[h.Length - 2]), held);
				Frames(held);
				return;
			case "screen":
				Screen.Print();
				return;
			default:
				// the pointer's and the keyboard's input is handled inside a frame, as in the engine
				StandInHook.Deliver(() => Deliver(w, line));
				break;
			}
			Frames(FramesPerCommand);
		}

		static void Deliver(string[] w, string line)
		{
			switch (w[0]) {
			case "send":
				string[] m = line.Split(new char[] { ' ' }, 4, StringSplitOptions.RemoveEmptyEntries);
				if (m.Length > 3)
					Find(m[1]).SendMessage(m[2], Argument(m[3]));
				else
					Find(m[1]).SendMessage(m[2]);
				break;
			case "click":
				GameObject target = Find(w[1]);
				// the pointer hits only what has a collider switched on, as the UI camera's ray does
				Collider hit = target.GetComponent<Collider>();
				if (hit != null && !hit.enabled)
					throw new ArgumentException(w[1] + " is switched off");
				UICamera.Click(target);
				break;
			case "hover":
				UICamera.Hover(Find(w[1]));
				break;
			case "drag":
				UICamera.Drag(Find(w[1]), Find(w[2]));
				break;
			case "type":
				UIInput ui = Find(w[1]).GetComponent<UIInput>();
				ui.selected = true;
				ui.text = string.Empty;
				ui.Type(w.Length > 2 ? w[2] : string.Empty);
				ui.Submit();
				break;
			default:
				throw new ArgumentException("unknown command " + w[0]);
			}
		}

		static GameObject Find(string name)
		{
			int hash = name.LastIndexOf('#'), n;
			GameObject go = GameObject.Find(name);
			if (go == null && hash > 0 && int.TryParse(name.Substring(hash + 1), out n)) {
				List<GameObject> same = Screen.Named(name.Substring(0, hash));
				go = n > 0 && n <= same.Count ? same[n - 1] : null;
			}
			if (go == null)
				throw new ArgumentException("no active object " + name);
			return go;
		}

		static object Argument(string arg)
		{
			int i;
			float f;
			if (int.TryParse(arg, out i))
				return i;
			if (float.TryParse(arg, out f))
				return f;
			if (arg.StartsWith("@"))
				return Find(arg.Substring(1));
			return arg;
		}
	}
}
