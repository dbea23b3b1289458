/*
 * Base for inside-scene controllers without a subscene: opening locks scene movement, plays the
 * tavern ambience and calls enterPrepare, and leaving finalizes at once.
 */
using System.Collections;
using UnityEngine;

public abstract class NoSceneController : InsideSceneController {

    public override bool needsSubscene {
        get { return false; }
    }
    public override IEnumerator Leave() {
        LeaveNow();
        return null;
    }

    public override void LeaveNow() {
        leaveFinalize();
    }
    public override void Open(GameObject scene) {
        MCP.lockMovementScene = true;
        MusicControl.PlayAmbient("tavern");
        enterPrepare();
    }

}
