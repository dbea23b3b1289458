/*
 * Runs a healer location with three paid treatments, for wounds, sickness and poison, chosen from
 * the menu. initController fixes a price multiplier between the configured minimum and maximum.
 * Each treatment asks for one character, derives a price from that multiplier, asks for
 * confirmation and only then charges through doPay. Sickness and poison cures can fail by chance
 * and then cost half the price. The caption uses a healer name keyed by town and subtype, and
 * falls back to a generic type name.
 */
using UnityEngine;
using System;
using PRIVIVAN;
using PRIVIVAN.Model;

public class HealerController : InsideSceneController {
    private float pricemult;
    private GlobalSettings.HealerSettings hs;

    public override string getLocationCap() {
        CraftyLocalization loc = CraftyLocalization.instance;

        string healername;
        // Any exception falls back to the generic name, including a bd.ut2 that does not convert
        // and a location that is not a TownView, since the cast then yields null. Otherwise the
        // key is the town intname, an underscore and the subtype.
        try {
            int subtype = Convert.ToInt32(bd.ut2);
            healername = loc.Get((MCP.mInst.currentLocation as TownView).intname + "_" + subtype);
        } catch (Exception) {
            healername = loc.Get("text_bldtype_healer");
        }
        string insidetext = loc.Get("text_insidelocation");
        string worldname = loc.Get(MCP.mInst.currentLocation.displayname);
        return string.Format(insidetext,healername,worldname);
    }
    
    public override bool handles(string which) {
        if(which=="healer")
            return true;
        return false;
    }

    public override void setMenu() {
    	MCP.setMenu(
    		new int[] { 27,26,25,(int)CmdBasic.leave },
    		new string[] { "text_healer_wounds","text_healer_sickness","text_healer_poison","text_healer_leave"}
    	);
    }
    
    public override void initController() {
        base.initController();

        int subtype;
        try {
            subtype = Convert.ToInt32(bd.ut2);
        } catch (Exception) {
            // Without a numeric subtype, one of 0, 1 or 2 is drawn, because the integer
            // Random.Range excludes its upper bound.
            subtype = UnityEngine.Random.Range(0, 3);
        }
        hs = GlobalSettings.healer;
        // Maps the draw onto the configured range: a draw of 500 with minmodifier 0.8 and
        // maxmodifier 1.2 gives 0.5 * 0.4 + 0.8 = 1.0.
        pricemult = (GeneralTools.getSeededRandom(0,1000,subtype)/1000f)*(hs.maxmodifier-hs.minmodifier)+hs.minmodifier;
    }

    public override void handleMenuClick(int clickid) {
        switch(clickid) {
        case 27: treatWounds(); break;
        case 26: treatSickness(); break;
        case 25: treatPoison(); break;
        case (int)CmdBasic.leave: Leave(); break;
        }
    }
    
    private void treatWounds() {
        CharChoiceBox.showSingle("text_whowounds",executeWounds,true);
        CharChoiceBox.setFlyoverInfo(new string[] { "LE","state" });
    }

    /// <summary>
    /// An RPGException from changeWealth is shown as a message and counts as unpaid, so callers
    /// apply no treatment.
    /// </summary>
    private bool doPay(int amount) {
        try {
            MCP.cp.ap.changeWealth(-amount);
        } catch (RPGException e) {
            Messagebox.show(e.Message);
            return false;
        }
        return true;
    }
    
    private void executeWounds(PlayerCharacter pc) {
    	CraftyLocalization loc=CraftyLocalization.instance;
    	
    	// Missing life is LE minus cLE; zero means there is nothing to heal and no price is asked.
    	int lediff=pc.attr("LE")-pc.attr("cLE");
    	if(lediff==0) {
    		Messagebox.show(loc.Get("text_healer_noleloss",pc.shortname));
    		return;
    	}
    	// The price is linear in the missing points: pricemult 1.2, 5 points and basepricele 2
    	// give 12.
    	int price=Mathf.RoundToInt(pricemult*lediff*hs.basepricele);
    	Confirmbox.askNormal(loc.Get("text_healer_costle",pc.shortname,loc.GetPrice(price)),(bool ok) => {
    		if(!ok)
    			return;
            if (doPay(price)) {
                // Adds exactly the missing points, so cLE is back at LE.
                pc.attribs["cLE"].val += lediff;
                Messagebox.show(loc.Get("text_healer_success",pc.shortname));
                DDCharacters.updateCharacterView();
            }
    	});
    }
    
    private void treatSickness() {
    	CharChoiceBox.showSingle("text_whosickness",executeSickness,true);
    	CharChoiceBox.setFlyoverInfo(new string[] { "LE","state" });
    }
    
    private void executeSickness(PlayerCharacter pc) {
        // find sickness
        DurableEffect sickness = null;
        // When several sickness entries exist, the last one in the list is the one treated.
        foreach (DurableEffect de in pc.durableEffect) {
            if (de.type == DurableEffectBase.Type.sickness)
                sickness = de;
        }

        CraftyLocalization loc = CraftyLocalization.instance;
        if (sickness == null) {
            Messagebox.show(loc.Get("text_healer_nosickness", pc.shortname));
            return;
        }

        // The price scales with the effect's healdiff: pricemult 1.0, healdiff 3 and basepricesick
        // 10 give 30.
        int price = Mathf.RoundToInt(pricemult * sickness.healdiff * hs.basepricesick);
        Confirmbox.askNormal(loc.Get("text_healer_costsick", pc.shortname, loc.GetPrice(price),loc.Get(sickness.langid)), (bool ok) => {
            if (!ok)
                return;
            bool success = true;
            // The chance of success equals pricemult, so a dearer healer fails less often; a
            // failure still costs half the price.
            if (UnityEngine.Random.Range(0f, 1f) > pricemult) {
                // Integer division rounds down, so a price of 15 costs 7 on failure.
                price /= 2;
                success = false;
            }
            if (doPay(price)) {
                if (success) {
                    pc.effect.Remove(sickness);
                    Messagebox.show(loc.Get("text_healer_success", pc.shortname));
                } else {
                    Messagebox.show("text_healer_failed");
                }
                // The character view is refreshed after any successful payment, whether or not the
                // cure worked.
                DDCharacters.updateCharacterView();
            }
        });
    }
    
    private void treatPoison() {
    	CharChoiceBox.showSingle("text_whopoison",executePoison,true);
    	CharChoiceBox.setFlyoverInfo(new string[] { "LE","state" });
    }
    
    private void executePoison(PlayerCharacter pc) {
        // find poison
        DurableEffect poison = null;
        // As with sickness, the last poison entry found is the one treated.
        foreach (DurableEffect de in pc.durableEffect) {
            if (de.type == DurableEffectBase.Type.poison)
                poison = de;
        }

        CraftyLocalization loc = CraftyLocalization.instance;
        if (poison == null) {
            Messagebox.show(loc.Get("text_healer_nopoison", pc.shortname));
            return;
        }
        int price = Mathf.RoundToInt(pricemult * poison.healdiff * hs.basepricepoison);
        Confirmbox.askNormal(loc.Get("text_healer_costpoison", pc.shortname, loc.GetPrice(price)), (bool ok) => {
            if (!ok)
                return;
            bool success = true;
            // Random.Range(0f, 1f) returns at most 1, so a pricemult of 1 or more never fails.
            if (UnityEngine.Random.Range(0f, 1f) > pricemult) {
                price /= 2;
                success = false;
            }
            if (doPay(price)) {
                if (success) {
                    pc.effect.Remove(poison);
                    Messagebox.show(loc.Get("text_healer_success", pc.shortname));
                } else {
                    Messagebox.show("text_healer_failed");
                }
                // The view refresh happens only after payment went through.
                DDCharacters.updateCharacterView();
            }
        });
    }
}
