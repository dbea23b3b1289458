/*
 * Links a large arena tile to the BattleArenaView, passing on its minitiles' events, and reads its
 * grid position from its object name.
 */
using UnityEngine;
using PRIVIVAN.Model;

public class TileView : MonoBehaviour {
    public BattleArenaView bav;

    private Vector2 bigtileid = new Vector2(-1,-1);
    /// <summary>
    /// The name is split on '_' and parts 1 and 2 are the coordinates, so "tile_3_7" gives (3, 7).
    /// The getter parses the name on first use, so it works before Start.
    /// </summary>
    public Vector2 globalloc {
        get {
            if (bigtileid.x == -1 && bigtileid.y == -1) { // Fix for newly generated tiles
                string[] com = name.Split('_');
                bigtileid = new Vector2(System.Convert.ToSingle(com[1]), System.Convert.ToSingle(com[2]));
            }
            return bigtileid;
        }
    }

    void Start() {
        string[] com = name.Split('_');
        bigtileid = new Vector2(System.Convert.ToSingle(com[1]), System.Convert.ToSingle(com[2]));
    }

    public void OnMinitileClick(Tile pos) {
        bav.OnTileClick(pos);
    }

    public void OnMinitileTooltip(Tile pos, bool show) {
        bav.OnTileTooltip(pos, show);
    }

    public void OnMinitileHover(Tile globalpos, bool isIn) {
        bav.OnTileHover(globalpos, isIn);
    }
}
