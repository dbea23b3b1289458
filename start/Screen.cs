using System;
using System.Collections.Generic;
using UnityEngine;

namespace Start
{
	/// <summary>
	/// The renderer's stand-in: what the screen shows, as text. Each active window (a scene root
	/// with something to show) is printed with the labels it shows, its pictures (with the object
	/// they lie in), the values of its bars, its menu buttons with their tooltips, and the icons of its map.
	/// </summary>
	public static class Screen
	{
		public static void Print()
		{
			foreach (GameObject root in StandInHook.SceneRoots) {
				List<string> lines = new List<string>();
				foreach (UIWidget w in root.GetComponentsInChildren<UIWidget>()) {
					UILabel l = w as UILabel;
					UITexture tex = w as UITexture;
					if (l != null && l.enabled && l.text.Trim() != string.Empty)
						lines.Add("  " + l.name + ": " + UILabel.StripCodes(l.text).Trim().Replace("\n", " | "));
					else if (tex != null && tex.mainTexture != null)
						lines.Add("  " + tex.transform.parent.name + "/" + tex.name + ": " + tex.mainTexture.name);
				}
				if (lines.Count > 0)
					foreach (UISlider s in root.GetComponentsInChildren<UISlider>())
						lines.Add("  " + s.name + ": " + s.sliderValue.ToString("0.00"));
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
