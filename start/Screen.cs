using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Start
{
	/// <summary>
	/// The renderer's stand-in: what the screen shows, as text. Each active window (a scene root
	/// with something to show) is printed with the labels, pictures (by name) and bar values it
	/// shows, in reading order (top to bottom, left to right), its menu buttons with their tooltips,
	/// and the icons of its map. A label of a repeated name that is not itself clicked goes by its parent
	/// too (char0/cname, charPrefab(Clone)#2/lblName). A button whose collider is off is marked
	/// (off).
	/// </summary>
	public static class Screen
	{
		public static void Print()
		{
			foreach (GameObject root in StandInHook.SceneRoots) {
				List<KeyValuePair<Component, string>> shown = new List<KeyValuePair<Component, string>>();
				foreach (UILabel l in root.GetComponentsInChildren<UILabel>())
					if (l.enabled && l.text.Trim() != string.Empty)
						shown.Add(new KeyValuePair<Component, string>(l, UILabel.StripCodes(l.text).Trim().Replace("\n", " | ") + (Off(l) ? " (off)" : string.Empty)));
				foreach (UITexture t in root.GetComponentsInChildren<UITexture>())
					if (t.enabled && t.mainTexture != null)
						shown.Add(new KeyValuePair<Component, string>(t, "[" + t.mainTexture.name + "]"));
				if (shown.Count > 0)
					foreach (UISlider s in root.GetComponentsInChildren<UISlider>())
						shown.Add(new KeyValuePair<Component, string>(s, s.sliderValue.ToString("0.00")));
				List<string> lines = shown.OrderBy(s => -s.Key.transform.position.y).ThenBy(s => s.Key.transform.position.x)
					.Select(s => "  " + ShownName(s.Key) + ": " + s.Value).ToList();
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

		static string ShownName(Component c)
		{
			Transform parent = c.transform.parent;
			if (parent == null || c.GetComponent<Collider>() != null || Named(c.name).Count < 2)
				return Name(c.gameObject);
			return Name(parent.gameObject) + "/" + c.name;
		}

		static bool Off(UILabel l)
		{
			Collider c = l.GetComponent<Collider>();
			if (c == null && l.transform.parent != null)
				c = l.transform.parent.GetComponent<Collider>();
			return c != null && !c.enabled;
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
