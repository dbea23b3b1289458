/*
 * Serves the mood scenes listed in handles, which show no caption, no menu entries and no music.
 * enterPrepare takes the first house trigger for the current location, sets its quest triggers to
 * state 1 and runs its script. Leaving happens at once through LeaveNow.
 */
using UnityEngine;
using System.Collections.Generic;
using PRIVIVAN;
using PRIVIVAN.Model;

public class MoodController : InsideSceneController {
    
    private static Dictionary<string, int> hr;

    public override string getLocationCap() {
        return string.Empty;
    }
    
    public override GameObject house {
    	// Ignores the building object, so this controller sets no bd.
    	set {}
	}
    
    public override bool handles(string which) {
    	switch(which) {
    	case "mood_bear": case "mood_boars":
    	case "mood_bordell": case "mood_deers":
    	case "mood_desert": case "mood_furt":
    	case "mood_house": case "mood_villagers": return true;
    	default: return false;
    	}
	}

    public override void setMenu() {    	
        MCP.setMenu(new int[0],new string[0]);
    }
    protected override void enterPrepare() {
        base.enterPrepare();
        // activate scripts for actual position
        QuestDefinition.HouseTrigger[] ht=QuestDefinition.getHouseTriggers("house",MCP.mInst.currentLocation.intname);
        if (ht.Length>0) {
            MCP.cp.setQuestState(ht[0].triggers,1);
            MCP.mInst.currentLocation.engine.Execute(ht[0].script);
        }
    }
    public override void Open(GameObject scene) {
        music=string.Empty;
        base.Open(scene);

    }    
    public override void initController() {
        base.initController();
    }
    
    public override void handleMenuClick(int clickid) {
        switch(clickid) {
        case (int)CmdBasic.leave: Leave(); break;
        }
    }
    /// <summary>
    /// Leaves synchronously and returns null rather than an enumerator.
    /// </summary>
    public override System.Collections.IEnumerator Leave() {
        LeaveNow();
        return null;
    }
}
