/*
 * Shows the status page: level with an XP progress bar, hunger and thirst bars, size, weight,
 * money, and initiative values. The initiative lines for combat are added only while the character
 * has battle data.
 */
using UnityEngine;

using PRIVIVAN.Model;


public class CharScreenStatusvals : CharScreenPage
{
    public UILabel levelxp;
    public UILabel sizeheight;
    public UILabel money;

    public UISlider pbProgress;
    public UISlider pbHunger;
    public UISlider pbThirst;

    public UILabel addinfo;

    public override void updatePC()
    {
        if (pc == null)
            return;

        int xp = pc.attr("XP");

        // Level is derived from XP, so it can run ahead of the character's stored level.
        int level = BaseSettings.getLevel(xp);
        int maxxp = BaseSettings.getNextLevelXP(level);
        int viewmin = 0;
        // The bar spans from the threshold of the current level to the next one. For example,
        // thresholds 1000 and 2000 with xp 1500 give 0.5; at level 1 it starts from 0.
        if (level > 1)
            viewmin = BaseSettings.getNextLevelXP(level - 1);
        string lvl = pc.level.ToString();
        // A stored level below the level derived from XP is shown in green.
        if (pc.level < level)
            lvl = "[00FF00]" + pc.level.ToString() + "[-]";

        levelxp.text = string.Format("{0}\n{1}\n{2}",  lvl, xp, maxxp);
        pbProgress.sliderValue = (xp*1f - viewmin) / (maxxp*1f - viewmin);


        // Values are multiplied by 1f before dividing, so the slider gets a fraction rather than
        // an integer quotient.
        pbHunger.sliderValue = pc.attr("hunger") * 1f / GlobalSettings.charset.maxHunger;
        pbThirst.sliderValue = pc.attr("thirst") * 1f / GlobalSettings.charset.maxThirst;


        CraftyLocalization cl = CraftyLocalization.instance;
        sizeheight.text = string.Format("{0}\n{1}", cl.GetSize(pc.attr("size")), cl.GetWeight(pc.attr("weight")));
        money.text = cl.GetPrice(pc.attr("Geld"), true);
        string addinfostr = string.Format("Ini Basis: {0}", pc.initiativeBase);
        // Combat initiative and current BP come from bc, so they appear only while it is set.
        if (pc.bc != null)
            addinfostr += string.Format("\nIni KR: {0}\nBP: {1}", pc.bc.ini , pc.bc.currBP);
        addinfo.text = addinfostr;
    }	
}
