using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Start
{
	/// <summary>
	/// The renderer's stand-in: what the screen shows, as text. Each active window (a scene root
	/// with something to show) is printed with the labels it shows, its menu buttons with their
	/// tooltips, the icons of its map, and what a light or a glow marks.
	/// </summary>
	public static class Screen
	{
		public static void Print()
		{
			foreach (GameObject root in StandInHook.SceneRoots) {
				List<string> lines = new List<string>();
				foreach (UILabel l in root.GetComponentsInChildren<UILabel>())
					if (l.enabled && l.text.Trim() != string.Empty)
						lines.Add("  " + l.name + ": " + UILabel.StripCodes(l.text).Trim().Replace("\n", " | ") + (Off(l) ? " (off)" : string.Empty));
				foreach (CraftyMenuButton b in root.GetComponentsInChildren<CraftyMenuButton>())
					lines.Add("  " + b.name + ": " + CraftyLocalization.instance.Get(b.buttonHelptext) + (b.disabled ? " (off)" : string.Empty));
				foreach (KGFMapIcon icon in root.GetComponentsInChildren<KGFMapIcon>())
					if (icon.enabled && icon.itsDataMapIcon.itsCategory != string.Empty)
						lines.Add("  " + icon.name + " [" + icon.itsDataMapIcon.itsCategory + "]: " + icon.itsDataMapIcon.itsToolTipText);
				// what a light or an outline glow marks, in its colour
				foreach (Light li in root.GetComponentsInChildren<Light>())
					if (li.enabled)
						lines.Add("  " + (li.transform.parent ?? li.transform).name + ": lit " + Name(li.color));
				foreach (HighlightableObject h in root.GetComponentsInChildren<HighlightableObject>())
					if (h.constantly)
						lines.Add("  " + h.name + ": glows " + Name(h.constantColor));
				if (lines.Count > 0) {
					Console.WriteLine("[" + root.name + "]");
					foreach (string l in lines)
						Console.WriteLine(l);
				}
			}
		}

		// a button whose collider is off takes no click
		static bool Off(Component c)
		{
			Collider hit = c.GetComponent<Collider>();
			return hit != null && !hit.enabled;
		}

		static string Name(Color c)
		{
			foreach (PropertyInfo p in typeof(Color).GetProperties(BindingFlags.Public | BindingFlags.Static))
				if (p.PropertyType == typeof(Color) && (Color)p.GetValue(null) == c)
					return p.Name;
			return c.ToString();
		}
	}
}
