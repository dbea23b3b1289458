/*
 * One small clickable tile of the battle arena. It builds its model Tile from globalpos, flags it
 * as blocked by casting rays against the "Walls" layer, and forwards NGUI input events to the
 * BattleArenaView.
 */
using UnityEngine;
using PRIVIVAN.Model;

public class MiniTileView : MonoBehaviour {
    #region data

    Vector2 tileid;
    public Vector2 globalpos;
    public Tile tile;

    public BattleArenaView bav;
    TileView tv;
    Ray r;

    public bool showRays = false;

    #endregion

    void Awake() {
        // globalpos must already hold its serialized value at Awake. Coordinates are floored, so
        // (2.7, 3.1) gives tile (2, 3).
        tile = new Tile(Mathf.FloorToInt(globalpos.x), Mathf.FloorToInt(globalpos.y), true);
    }

    public void checkObstacle() {
        Vector3 offset = new Vector3(0, -5, 0);
        Vector3 dir = Vector3.up;

        // With unit scale, the first ray covers local heights -5 to 1, and any wall there marks an
        // obstacle. Only then does a second ray, from 10 down to 1.5, test for a wall tall enough
        // to block sight. The flags are only ever set here, never cleared.
        r = new Ray(transform.TransformPoint(offset), transform.TransformDirection(dir));
        int layerMask = 1 << LayerMask.NameToLayer("Walls");

        if (Physics.Raycast(r, 6f, layerMask)) {
            tile.hasObstacle = true;

            offset = new Vector3(0, 10, 0);
            dir = Vector3.up * -1;
            Ray sightRay = new Ray(transform.TransformPoint(offset), transform.TransformDirection(dir));
            if (Physics.Raycast(sightRay, 8.5f, layerMask)) {
                tile.hasSightblock = true;
            }
        }
    }

    void OnDrag(Vector2 delta) {
        if (bav != null) {
            // Touch id -2 is NGUI's right mouse button, which rotates the view instead of dragging
            // it. A 30-pixel drag rotates by 2.
            if (UICamera.currentTouchID != -2) {
                bav.OnDrag(delta);
            } else {
                bav.DirectRotate(delta.x/15f);
            }
        }
    }

    void OnClick() {
        if (bav != null) {
            bav.OnTileClick(tile);
        }
    }

    
    void OnTooltip(bool show) {
        if (bav != null) {
            bav.OnTileTooltip(tile, show);
        }
    }

    void OnHover(bool isIn) {
        if (bav != null) {
            bav.OnTileHover(tile, isIn);
        }
    }

    void OnPress(bool isDown) {
        // Releasing the press ends any drag started on this tile.
        if (bav != null && !isDown) {
            bav.OnDragEnd();
        }
    }

    void OnScroll(float delta) {
        if (bav != null) {
            bav.OnScroll(delta);
        }
    }
}
