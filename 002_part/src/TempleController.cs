/*
 * Runs a temple where the player can create characters, manage the party, donate to the temple's
 * god, pray for a wonder or leave. The Temple component passed as house supplies the god. The god
 * fixes the caption, the scene type and the god state that donations raise and prayers read.
 * Leaving is refused while the character list is empty.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using PRIVIVAN;
using PRIVIVAN.Model;

public class TempleController : InsideSceneController {
    protected int godid;
    private GeneralState godstate;
    
    public override GameObject house {
    	set {
	        bd = value.GetComponent<Temple>();
	        if (bd == null)
	            throw new MissingComponentException("TempleController needs Component Temple attached");
        }
    }

    public override string getLocationCap() {
        CraftyLocalization loc=CraftyLocalization.instance;
        string insidetext=loc.Get("text_insidetemple");
        string templename=loc.Get("text_"+godid);
        string worldname=loc.Get(MCP.mInst.currentLocation.displayname);
        return string.Format(insidetext,templename,worldname);
    }

    public override bool handles(string which) {
        if (which == "temple")
            return true;
        return false;
    }

    public override void setMenu() {
        MCP.setMenu(new int[] { 41, 19, 13, 37, (int)CmdBasic.leave },new string[] { "text_temple_chargen", "text_temple_partyman", "text_temple_give", "text_temple_pray", "text_temple_leave" });
    }
    public override void Open(GameObject scene) {
        music="temple";
        base.Open(scene);

    }
    public override void initController() {
        base.initController();
        Temple tb = bd as Temple;
        // godid is the templeGod value. The scene type is its offset from Praios, so a temple of
        // Praios gets type 0.
        godid = (int)tb.templeGod;
        godstate=MCP.cp.getGodState(tb.templeGod);
    	(ins as TempleScene).setTempleType(godid-(int)GodChoice.Praios);
    }
    public override void handleMenuClick(int clickid) {
        switch (clickid) {
            case 13: askSpend(); break;
            case 19: activatePartyMan(); break;
            case 37: prayForWonder(); break;
            case 41: CharacterGenerator.show(); break;
            case (int)CmdBasic.leave: CheckToLeave(); break;
        }
    }
    private void CheckToLeave() {
    	if(MCP.cp.ap.character.Count==0) {
			Messagebox.showWarn("text_temple_cantleaveempty");
		} else {
			Leave();
		}
	}
    private void activatePartyMan() {
        CharLoadScreen.show();
        DDCharacters.setPartyEditMode(true);
    }

    private void askSpend() {
        // Donations are whole hundreds, with at least one hundred kept back. totalWealth 550 gives
        // 5 - 1 = 4, so at most 400 can be given, while 199 or less offers nothing.
        int amount = Mathf.FloorToInt(MCP.cp.ap.totalWealth / 100) - 1;
        if (amount > 0) {
			CraftyInputBox.Show("text_temple_givehowmuch",0,amount,1,(success,val) => {
                if (success && val>0) {
                    MCP.cp.ap.changeWealth(-val * 100);
                    // godstate.val rises by one for each hundred given.
                    godstate.val += val;
                    Messagebox.show("text_temple_givethanks");
                }
			});
        } else {
            Messagebox.showWarn("text_notenoughmoney_short");
        }
    }
    private void prayForWonder() {
        // Wonders are filtered by the god's enum name, the current god state and MCP.cp.ap. One is
        // then picked uniformly, since the integer Random.Range excludes the list count.
        List<WonderDefinition> wondlist = WonderDefinition.byGodAndState(((bd as Temple).templeGod).ToString(), godstate.val,MCP.cp.ap);
        if (wondlist.Count > 0) {
            string log = "Available wonders:";
            foreach (WonderDefinition wdef in wondlist) {
                log += " " + wdef.type + "/" + wdef.cost + "/" + wdef.threshold;
            }
            UnityEngine.Debug.Log(log);

            WonderDefinition wond = wondlist[UnityEngine.Random.Range(0, wondlist.Count)];
            // The wonder receives godstate and returns the text that is shown.
            string ret = wond.execute(MCP.cp, godstate);
            Messagebox.show(ret);
        } else {
            Messagebox.show("wonder_0");
        }
    }
}
