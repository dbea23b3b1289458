/*
 * Runs a tavern where a character can talk in a dialog or earn money with one of four skills.
 * initController loads this tavern's building state and rolls a new daily value once the old state
 * has expired. That value sets skill difficulty, dialog fill level and pay. The dialog and the
 * skill results write back into the same state, and cheating, stealing and the dialog can set the
 * lockout flag. While entering is set, animDone runs the first tavern trigger for the location.
 */
using UnityEngine;
using PRIVIVAN;
using PRIVIVAN.Model;

public class TavernController : InsideSceneController {
    public GlobalSettings.TavernSettings settings;

    /// <summary>
    /// val1 is the day's difficulty and fill level (1 to 3 from 1d3); val2 marks a lockout after
    /// cheating, stealing or talk.
    /// </summary>
    private BuildingState bs;
    private int chosenskill;
    private TavernDialog gd;
    
    public override string getLocationCap() {
        CraftyLocalization loc=CraftyLocalization.instance;
        string tavname=myname;
        // When myname is exactly INSSC, the localized tavern type name is shown instead.
        if(tavname=="INSSC")
            tavname=loc.Get("text_bldtype_tavern");
        string insidetext=loc.Get("text_insidelocation");
        string worldname=loc.Get(MCP.mInst.currentLocation.displayname);
        return string.Format(insidetext,tavname,worldname);
    }

    public override bool handles(string which) {
        if(which=="tavern")
            return true;
        return false;
    }

    public override void setMenu() {
    	MCP.setMenu(
    		new int[] { (int)CmdBasic.talk,51,(int)CmdBasic.leave },
    		new string[] { "text_talk", "text_useskill","text_leavestore" }
    	);
    }

    public override void initController() {
        base.initController();

        settings=GlobalSettings.tavern;
        defaultname=CraftyLocalization.Loca("text_bldtype_tavern");
        
        // read current building state
        bs=MCP.cp.getBuildingState(MCP.mInst.currentLocation.intname,"tavern_"+bd.ut1);
        
        // new state, create one
        PRIVIVANTime now=MCP.cp.ctime;
        // The state is renewed once it expires, so difficulty changes daily.
        if(bs.expires==null || bs.expires<now) {
            bs.val1=Dice.roll(3,0,1);
            // Renewal also clears the lockout, so a lockout lasts until the state expires.
            bs.val2=0;
            // build state lasts one day
            bs.expires=new PRIVIVANTime(now.dateFraction+1);
        }
    }
    
    public override void animDone() {
        if(entering) {
            // activate scripts for explorables
            QuestDefinition.HouseTrigger[] ht=QuestDefinition.getHouseTriggers("tavern",MCP.mInst.currentLocation.intname);
            if(ht.Length>0) {
                MCP.cp.setQuestState(ht[0].triggers,1);
                MCP.mInst.currentLocation.engine.Execute(ht[0].script);
            }
        }
    }
    
    public override void handleMenuClick(int clickid) {
        switch(clickid) {
        case 51: useSkill(); break;
        case (int)CmdBasic.talk: startDialog(); break;
        case (int)CmdBasic.leave: Leave(); break;
        }

        UnityEngine.Debug.Log("TavernController handleMenuClick Buttonid "+clickid);
    }
    
    private void startDialog() {
        gd=new TavernDialog(MCP.cp.ap,endCallback);
        gd.initializeDialog("1");
        // The price class runs from 1 to priceclasscount: a ut1 of 5 with 3 classes gives 5 % 3 +
        // 1 = 3. The value 1 is passed as the fallback argument.
        gd.priceclass=GeneralTools.ConvertDefault(bd.ut1,1)%settings.priceclasscount+1;
        gd.fillstate=bs.val1;
        gd.execute();
    }
    
    /// <summary>
    /// Copies the dialog's fill state and lockout back into bs, so later skill checks use the
    /// changed level.
    /// </summary>
    private void endCallback(string which) {
        bs.val1=gd.fillstate;
        bs.val2=gd.lockout ? 1:0;
        Leave();
        UnityEngine.Debug.Log("Result of Dialog: "+which);
    }

    private void useSkill() {
        MultiChoiceBox.show("text_earnmoney","text_whichskill",new string[] {
        	SkillDefinition.getSkillLoca("tanzen"),
        	SkillDefinition.getSkillLoca("falschspiel"),
        	SkillDefinition.getSkillLoca("musizieren"),
        	SkillDefinition.getSkillLoca("taschendieb")
        },whoSkill);
    }
    private void whoSkill(int id) {
        string[] whotext=null;
        string message=string.Empty;
        chosenskill=id;
        switch(id) {
        // whotext holds the skill and then three attribute names for the flyover. An id outside 0
        // to 3 leaves message empty and whotext null.
        case 0: message="text_whodance"; whotext=new string[] {"tanzen","CH","GE","GE" }; break;
        case 1: message="text_whocheat"; whotext=new string[] {"falschspiel","MU","CH","FF" }; break;
        case 2: message="text_whomusic"; whotext=new string[] {"musizieren","KL","IN","FF" }; break;
        case 3: message="text_whosteal"; whotext=new string[] {"taschendieb","MU","IN","FF" }; break;
        }

        CharChoiceBox.showSingle(message,executeSkill,true);
        CharChoiceBox.setFlyoverInfo(whotext);
    }

    private void executeSkill(PlayerCharacter pc) {
        string restext;
        string textkey=string.Empty;
        string skill=string.Empty;
        int modifier=0;
        int basepay=0;
        int earned=0;

        CraftyLocalization loc=CraftyLocalization.instance;
        switch(chosenskill) {
        // Difficulty adds (val1 - 1) times the skill's modifier: val1 2 with a modifier of 2 gives
        // 2, and val1 1 always gives 0.
        case 0: textkey="text_dance_"; skill="tanzen"; basepay=settings.basedance; modifier=(bs.val1-1)*settings.dancediffmod; break;
        case 1: textkey="text_cheat_"; skill="falschspiel"; basepay=settings.basecheat; modifier=(bs.val1-1)*settings.cheatdiffmod; break;
        case 2: textkey="text_music_"; skill="musizieren"; basepay=settings.basemusic; modifier=(bs.val1-1)*settings.musicdiffmod; break;
        case 3: textkey="text_stealtavern_"; skill="taschendieb"; basepay=settings.basesteal; modifier=(bs.val1-1)*settings.stealdiffmod; break;
        }

        Dice.SkillRoll sr=pc.checkSkill(skill,modifier);
        if(sr.isSuccess) {
            // Pay grows with the fill level and the leftover skill points: val1 3, restskill 4 and
            // basepay 2 give (3 + 4) * 2 = 14.
            earned=(bs.val1+sr.restskill)*basepay;
            restext=loc.Get(textkey+"ok",pc.shortname,loc.GetPrice(earned));
        } else {
            restext=loc.Get(textkey+"fail",pc.shortname);
        }

        // Results appear and take effect only after one hour has passed. Closing the message
        // releases TimeController.holdQueue.
        TimeController.advanceTime(PRIVIVANTime.oneHour,delegate() {
            Messagebox.show(restext,delegate() {
                TimeController.holdQueue=false;
            });
            bs.val1=Dice.roll(3,0,1);    // new diff
            // Cheating and stealing set the lockout and leave the tavern whether or not the roll
            // succeeded.
            if(chosenskill==1 || chosenskill==3) {
                bs.val2=1;
                Leave();
            }
            // Money is added to the acting character's Geld attribute only on success.
            if(sr.isSuccess)
                pc.attribs["Geld"].val+=earned;
        });
    }    
}
