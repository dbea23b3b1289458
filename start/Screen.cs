using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Start
{
	/// <summary>
	/// The renderer's stand-in: what the screen shows, as text. Each active window (a scene root
	/// with something to show) is printed with the labels and pictures (by name) it shows, in
	/// reading order (top to bottom, left to right), its menu buttons with their tooltips, and the
	/// icons of its map. A label whose name is not the only one on the screen goes by its parent's
	/// name too (char0/cname), and an object of a repeated name by its place among them
	/// (charPrefab(Clone)#2), as the start's commands find it. A button whose collider is off is
	/// marked (off).
	/// </summary>
	public static class Screen
	{
		public static void Print()
		{
			List<GameObject> all = Active();
			foreach (GameObject root in StandInHook.SceneRoots) {
				List<KeyValuePair<Component, string>> shown = new List<KeyValuePair<Component, string>>();
				foreach (UILabel l in root.GetComponentsInChildren<UILabel>())
					if (l.enabled && l.text.Trim() != string.Empty)
						shown.Add(new KeyValuePair<Component, string>(l, UILabel.StripCodes(l.text).Trim().Replace("\n", " | ") + (Off(l) ? " (off)" : string.Empty)));
				foreach (UITexture t in root.GetComponentsInChildren<UITexture>())
					if (t.enabled && t.mainTexture != null)
						shown.Add(new KeyValuePair<Component, string>(t, "[" + t.mainTexture.name + "]"));
				// in reading order: top to bottom, left to right
				List<string> lines = shown.OrderBy(s => -s.Key.transform.position.y).ThenBy(s => s.Key.transform.position.x)
					.Select(s => "  " + LabelName(s.Key, all) + ": " + s.Value).ToList();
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
		/// The active objects in the order the screen shows them.
		/// </summary>
		public static List<GameObject> Active()
		{
			return StandInHook.SceneRoots.SelectMany(root => root.GetComponentsInChildren<Transform>()).Select(t => t.gameObject).ToList();
		}

		/// <summary>
		/// The object's name, with its place among the active objects of that name where it is not
		/// the only one: NAME#2 is the second.
		/// </summary>
		public static string Name(GameObject go, List<GameObject> all)
		{
			List<GameObject> same = all.Where(o => o.name == go.name).ToList();
			return same.Count < 2 ? go.name : go.name + "#" + (same.IndexOf(go) + 1);
		}

		static string LabelName(Component l, List<GameObject> all)
		{
			Transform parent = l.transform.parent;
			if (parent == null || all.Count(o => o.name == l.name) < 2)
				return Name(l.gameObject, all);
			return Name(parent.gameObject, all) + "/" + l.name;
		}

		static bool Off(UILabel l)
		{
			Collider c = l.GetComponent<Collider>();
			if (c == null && l.transform.parent != null)
				c = l.transform.parent.GetComponent<Collider>();
			return c != null && !c.enabled;
		}
	}
}
