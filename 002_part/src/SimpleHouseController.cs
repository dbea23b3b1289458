/*
 * Controls a plain house interior whose only menu action is leaving. enterPrepare runs the first
 * house trigger for the current location, as MoodController does. The caption formats the house
 * type text with the location's display name. Music is cleared before opening, and Leave calls
 * LeaveNow directly and returns null.
 */
using UnityEngine;
using System.Collections.Generic;
using PRIVIVAN;
using PRIVIVAN.Model;

public class SimpleHouseController : InsideSceneController {
    
    public override string getLocationCap() {
        return CraftyLocalization.Loca("text_bldtype_house",MCP.mInst.currentLocation.displayname);
    }

    public override bool handles(string which) {
        if (which == "simple_house")
            return true;
        return false;
    }

    public override void setMenu() {    	
        MCP.setMenu(new int[] { (int)CmdBasic.leave },new string[] { "text_leavestore" });
    }

    protected override void enterPrepare() {
        base.enterPrepare();
        // activate scripts for explorables
        QuestDefinition.HouseTrigger[] ht=QuestDefinition.getHouseTriggers("house",MCP.mInst.currentLocation.intname);
        // Only the first matching trigger is used, and its quest state is set before its script
        // runs.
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
    public override System.Collections.IEnumerator Leave() {
        LeaveNow();
        return null;
    }
}
