using System;
using System.Collections.Generic;
using UnityEngine;

namespace Start
{
	/// <summary>
	/// The renderer's stand-in: what the screen shows, as text. Each active window (a scene root
	/// with something to show) is printed with the labels it shows, its menu buttons with their
	/// tooltips, the icons of its map, and the rows of its lists (the copies the code makes of a
	/// row prefab, named NAME#N to be clicked as the N-th of that name on the screen).
	/// </summary>
	public static class Screen
	{
		public static void Print()
		{
			Dictionary<string, int> seen = new Dictionary<string, int>();
			foreach (GameObject root in StandInHook.SceneRoots) {
				List<string> lines = new List<string>();
				foreach (Transform row in root.GetComponentsInChildren<Transform>())
					if (IsRow(row)) {
						seen[row.name] = seen.TryGetValue(row.name, out int n) ? n + 1 : 1;
						List<string> shows = new List<string>();
						foreach (UITexture tex in row.GetComponentsInChildren<UITexture>())
							if (tex.mainTexture != null)
								shows.Add("[" + tex.mainTexture.name + "]");
						foreach (UILabel l in row.GetComponentsInChildren<UILabel>())
							shows.Add(Text(l));
						lines.Add("  " + row.name + "#" + seen[row.name] + ": " + string.Join(" ", shows).Trim());
					}
				foreach (UILabel l in root.GetComponentsInChildren<UILabel>())
					if (l.enabled && l.text.Trim() != string.Empty && !InRow(l.transform))
						lines.Add("  " + l.name + ": " + Text(l));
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

		static string Text(UILabel l)
		{
			return l.enabled ? UILabel.StripCodes(l.text).Trim().Replace("\n", " | ") : string.Empty;
		}

		static bool IsRow(Transform t)
		{
			return t.parent != null && t.name.EndsWith("(Clone)") && !IsRow(t.parent);
		}

		static bool InRow(Transform t)
		{
			return t != null && (IsRow(t) || InRow(t.parent));
		}

		/// <summary>
		/// The n-th row of that name on the screen, counted as Print counts.
		/// </summary>
		public static GameObject Row(string name, int n)
		{
			foreach (GameObject root in StandInHook.SceneRoots)
				foreach (Transform row in root.GetComponentsInChildren<Transform>())
					if (row.name == name && IsRow(row) && --n == 0)
						return row.gameObject;
			return null;
		}
	}
}
