using System;
using System.Collections.Generic;
using UnityEngine;

namespace Start
{
	/// <summary>
	/// The renderer's stand-in: what the screen shows, as text. Each active window (a scene root
	/// with something to show) is printed with the labels it shows, its menu buttons with their
	/// tooltips, and the icons of its map.
	/// </summary>
	public static class Screen
	{
		public static void Print()
		{
			foreach (GameObject root in StandInHook.SceneRoots) {
				List<string> lines = new List<string>();
				foreach (UILabel l in root.GetComponentsInChildren<UILabel>())
					if (l.enabled && l.text.Trim() != string.Empty)
						lines.Add("  " + Name(l.gameObject) + ": " + UILabel.StripCodes(l.text).Trim().Replace("\n", " | "));
				foreach (CraftyMenuButton b in root.GetComponentsInChildren<CraftyMenuButton>())
					lines.Add("  " + b.name + ": " + CraftyLocalization.instance.Get(b.buttonHelptext) + (b.disabled ? " (off)" : string.Empty));
				foreach (KGFMapIcon icon in root.GetComponentsInChildren<KGFMapIcon>())
					if (icon.enabled && icon.itsDataMapIcon.itsCategory != string.Empty)
						lines.Add("  " + icon.name + " [" + icon.itsDataMapIcon.itsCategory + "]: " + icon.itsDataMapIcon.itsToolTipText);
				if (lines.Count > 0) {
					Console.WriteLine("[" + root.name + "]");
					foreach (string l in lines)
						Console.WriteLine(l);
				}
			}
		}

		/// <summary>
		/// The name by which `click` finds an object: its name, or NAME#n for the n-th of several
		/// active objects of that name (the rows of a list).
		/// </summary>
		public static string Name(GameObject go)
		{
			List<GameObject> same = Named(go.name);
			return same.Count > 1 ? go.name + "#" + (same.IndexOf(go) + 1) : go.name;
		}

		/// <summary>
		/// The active objects of that name, in the order the screen shows them.
		/// </summary>
		public static List<GameObject> Named(string name)
		{
			List<GameObject> found = new List<GameObject>();
			foreach (GameObject root in StandInHook.SceneRoots)
				foreach (Transform t in root.GetComponentsInChildren<Transform>())
					if (t.name == name)
						found.Add(t.gameObject);
			return found;
		}
	}
}
