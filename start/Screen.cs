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
						lines.Add("  " + l.name + ": " + UILabel.StripCodes(l.text).Trim().Replace("\n", " | "));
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
	}
}
