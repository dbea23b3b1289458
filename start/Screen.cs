using System;
using System.Collections.Generic;
using System.Linq;
using PRIVIVAN.Model;
using UnityEngine;

namespace Start
{
	/// <summary>
	/// The renderer's stand-in: what the screen shows, as text. Each active window (a scene root
	/// with something to show) is printed with the labels it shows (a label in a clickable object
	/// under that object's name), its menu buttons with their tooltips, item icons with their item,
	/// the icons of its map and a battle board with its fighters. An object that shares its name
	/// with other active ones is named NAME#N, as the start's commands take it.
	/// </summary>
	public static class Screen
	{
		public static void Print()
		{
			foreach (GameObject root in StandInHook.SceneRoots) {
				List<string> lines = new List<string>();
				foreach (UILabel l in root.GetComponentsInChildren<UILabel>())
					if (l.enabled && l.text.Trim() != string.Empty)
						lines.Add("  " + LabelName(root, l) + ": " + UILabel.StripCodes(l.text).Trim().Replace("\n", " | "));
				foreach (CraftyMenuButton b in root.GetComponentsInChildren<CraftyMenuButton>())
					lines.Add("  " + b.name + ": " + CraftyLocalization.instance.Get(b.buttonHelptext) + (b.disabled ? " (off)" : string.Empty));
				foreach (CraftyDDItem i in root.GetComponentsInChildren<CraftyDDItem>())
					if (i.itm != null)
						lines.Add("  " + Id(i.gameObject) + ": " + i.itm.name);
				foreach (KGFMapIcon icon in root.GetComponentsInChildren<KGFMapIcon>())
					if (icon.enabled && icon.itsDataMapIcon.itsCategory != string.Empty)
						lines.Add("  " + icon.name + " [" + icon.itsDataMapIcon.itsCategory + "]: " + icon.itsDataMapIcon.itsToolTipText);
				Board(root, lines);
				if (lines.Count > 0) {
					Console.WriteLine("[" + root.name + "]");
					foreach (string l in lines)
						Console.WriteLine(l);
				}
			}
		}

		static string Id(GameObject go)
		{
			List<GameObject> same = Program.Named(go.name);
			return same.Count > 1 ? go.name + "#" + (same.IndexOf(go) + 1) : go.name;
		}

		static string LabelName(GameObject root, UILabel l)
		{
			Transform t = l.transform;
			while (t != root.transform && t.GetComponent<Collider>() == null)
				t = t.parent;
			return t == l.transform ? Id(l.gameObject) : t == root.transform ? l.name : Id(t.gameObject) + "/" + l.name;
		}

		/// <summary>
		/// A battle board (tiles coll_XX_YY) as a grid, x across and y down: each fighter standing
		/// on it by its letter, a drawn path by *, blocked tiles by #; then the fighters with their
		/// life (and astral) points and their glow (blue: whose turn it is), and the initiative row.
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
				HighlightableObject ho = fighters[i].GetComponent<HighlightableObject>();
				Color c = ho.constantColor;
				string glow = !ho.constantly ? string.Empty : c.b > c.r && c.b > c.g ? " (glows blue)" : c.g > c.r ? " (glows green)" : " (glows red)";
				rows.Add("  " + letter + " " + Id(fighters[i].gameObject) + ": " + bc.cname + " " + bc.position + " LE " + bc.chara.attr("cLE") + "/" + bc.chara.attr("LE")
					+ (bc.chara.canDoMagic ? " AE " + bc.chara.attr("cAE") + "/" + bc.chara.attr("AE") : string.Empty) + (bc.grounded ? " down" : string.Empty) + glow);
			}
			lines.Add("  board (x across, y down):");
			for (int y = 0; y < h; y++)
				lines.Add("    " + y + " " + string.Join(" ", Enumerable.Range(0, w).Select(x => grid[x, y].ToString())));
			lines.Add("      " + string.Join(" ", Enumerable.Range(0, w).Select(x => (x % 10).ToString())));
			lines.AddRange(rows);
			IEnumerable<IniBattleCharView> ini = StandInHook.SceneRoots.SelectMany(r => r.GetComponentsInChildren<IniBattleCharView>()).OrderBy(v => v.transform.localPosition.x);
			lines.Add("  initiative: " + string.Join(", ", ini.Select(v => v.cname.text)));
		}
	}
}
