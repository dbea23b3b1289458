using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using PRIVIVAN.Model;
using UnityEngine;

namespace Start
{
	/// <summary>
	/// The renderer's stand-in: what the screen shows, as text. Each active window (a scene root
	/// with something to show) is printed with the labels and pictures (textures and sprites, by
	/// name) and the values of bars it shows, in reading order (top to bottom, left to right), its
	/// menu buttons with their tooltips, the icons of its map, what a light or a glow marks and a
	/// battle board with its fighters. What is faded out is left out, a label drawn faint is marked
	/// (faded). A label of a repeated name that is not itself clicked goes by its parent too
	/// (char0/cname, charPrefab(Clone)#2/lblName).
	/// A button whose collider is off is marked (off). Then the party's view: where it stands and
	/// faces, and what of the place (each object with a collider) lies within reach, a door or chest
	/// with its state. Before it, what is heard: each sound playing, its clip and volume.
	/// </summary>
	public static class Screen
	{
		public static void Print()
		{
			foreach (GameObject root in StandInHook.SceneRoots) {
				List<KeyValuePair<Component, string>> shown = new List<KeyValuePair<Component, string>>();
				foreach (UILabel l in root.GetComponentsInChildren<UILabel>())
					if (l.enabled && l.text.Trim() != string.Empty && Alpha(l) > 0f)
						shown.Add(new KeyValuePair<Component, string>(l, UILabel.StripCodes(l.text).Trim().Replace("\n", " | ") + (Off(l) ? " (off)" : string.Empty) + (Alpha(l) < 0.5f ? " (faded)" : string.Empty)));
				foreach (UITexture t in root.GetComponentsInChildren<UITexture>())
					if (t.enabled && t.mainTexture != null)
						shown.Add(new KeyValuePair<Component, string>(t, "[" + t.mainTexture.name + "]"));
				foreach (UISprite sp in root.GetComponentsInChildren<UISprite>())
					if (sp.enabled && !string.IsNullOrEmpty(sp.spriteName) && Alpha(sp) > 0f)
						shown.Add(new KeyValuePair<Component, string>(sp, "[" + sp.spriteName + "]"));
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
				// what a light or an outline glow marks, in its colour
				foreach (Light li in root.GetComponentsInChildren<Light>())
					if (li.enabled)
						lines.Add("  " + (li.transform.parent ?? li.transform).name + ": lit " + ColorName(li.color));
				foreach (HighlightableObject h in root.GetComponentsInChildren<HighlightableObject>())
					if (h.constantly)
						lines.Add("  " + Name(h.gameObject) + ": glows " + ColorName(h.constantColor));
				Board(root, lines);
				if (lines.Count > 0) {
					Console.WriteLine("[" + root.name + "]");
					foreach (string l in lines)
						Console.WriteLine(l);
				}
			}
			List<string> heard = StandInHook.SceneRoots.SelectMany(r => r.GetComponentsInChildren<AudioSource>())
				.Where(a => a.enabled && a.isPlaying && a.volume > 0f).Select(a => "  " + Name(a.gameObject) + ": " + a.clip.name + " (volume " + a.volume.ToString("0.00") + ")").ToList();
			if (heard.Count > 0)
				Console.WriteLine("[sound]\n" + string.Join("\n", heard));
			Camera cam = Camera.main;
			if (cam == null || MCP.mInst == null || MCP.mInst.currentLocation == null)
				return;
			Vector3 at = cam.transform.root.position;
			List<string> near = new List<string>();
			foreach (Collider c in MCP.mInst.currentLocation.GetComponentsInChildren<Collider>())
				if (c.enabled && Vector3.Distance(c.transform.position, at) < Reach) {
					DungeonInteractionObject dio = c.GetComponent<DungeonInteractionObject>();
					near.Add(c.name + " (" + Vector3.Distance(c.transform.position, at).ToString("0.#") + " m" + (dio != null ? ", " + dio.lockstate : string.Empty) + ")");
				}
			Console.WriteLine("[view] at " + at.x.ToString("0.#") + ", " + at.y.ToString("0.#") + ", " + at.z.ToString("0.#") + " facing " + cam.transform.eulerAngles.y.ToString("0") + (near.Count > 0 ? "; in reach: " + string.Join(", ", near) : string.Empty));
		}

		/// <summary>
		/// How opaque a widget is drawn: its alpha with that of its panels.
		/// </summary>
		static float Alpha(UIWidget w)
		{
			float a = w.alpha;
			for (UIPanel p = w.panel; p != null; p = p.transform.parent != null ? UIPanel.Find(p.transform.parent) : null)
				a *= p.alpha;
			return a;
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

		/// <summary>
		/// A battle board (tiles coll_XX_YY) as a grid, x across and y down: each fighter standing
		/// on it by its letter, a drawn path by *, blocked tiles by #; then the fighters with their
		/// life (and astral) points, and the initiative row from left to right. Whose turn it is
		/// glows blue.
		/// </summary>
		static void Board(GameObject root, List<string> lines)
		{
			MiniTileView[] tiles = root.GetComponentsInChildren<MiniTileView>();
			if (tiles.Length == 0)
				return;
			int w = tiles.Max(t => t.tile.X) + 1, h = tiles.Max(t => t.tile.Y) + 1;
			char[,] grid = new char[w, h];
			foreach (MiniTileView t in tiles)
				grid[t.tile.X, t.tile.Y] = t.tile.hasObstacle ? '#' : '.';
			foreach (DS_DecalProjector d in root.GetComponentsInChildren<DS_DecalProjector>())
				grid[Mathf.RoundToInt(d.transform.localPosition.x), Mathf.RoundToInt(d.transform.localPosition.z)] = '*';
			BattleCharBehaviour[] fighters = root.GetComponentsInChildren<BattleCharBehaviour>();
			List<string> rows = new List<string>();
			for (int i = 0; i < fighters.Length; i++) {
				BattleCharacter bc = fighters[i].data;
				char letter = (char)('A' + i);
				if (!bc.grounded)
					grid[bc.position.X, bc.position.Y] = letter;
				rows.Add("  " + letter + " " + Name(fighters[i].gameObject) + ": " + bc.cname + " " + bc.position + " LE " + bc.chara.attr("cLE") + "/" + bc.chara.attr("LE")
					+ (bc.chara.canDoMagic ? " AE " + bc.chara.attr("cAE") + "/" + bc.chara.attr("AE") : string.Empty) + (bc.grounded ? " down" : string.Empty));
			}
			lines.Add("  board (x across, y down):");
			for (int y = 0; y < h; y++)
				lines.Add("    " + y + " " + string.Join(" ", Enumerable.Range(0, w).Select(x => grid[x, y].ToString())));
			lines.Add("      " + string.Join(" ", Enumerable.Range(0, w).Select(x => (x % 10).ToString())));
			lines.AddRange(rows);
			IEnumerable<IniBattleCharView> ini = StandInHook.SceneRoots.SelectMany(r => r.GetComponentsInChildren<IniBattleCharView>()).OrderBy(v => v.transform.localPosition.x);
			lines.Add("  initiative: " + string.Join(", ", ini.Select(v => v.cname.text)));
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

		/// <summary>
		/// The name of the colour, whatever its transparency; else its values.
		/// </summary>
		static string ColorName(Color c)
		{
			foreach (PropertyInfo p in typeof(Color).GetProperties(BindingFlags.Public | BindingFlags.Static))
				if (p.PropertyType == typeof(Color) && (Color)p.GetValue(null) == new Color(c.r, c.g, c.b))
					return p.Name;
			return c.ToString();
		}

		const float Reach = 5f;
	}
}
