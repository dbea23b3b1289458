/*
 * Shows the spell page of the character screen. updatePC passes the character's magic skills to
 * two columns of listing groups keyed by group id and stacks them down each column by their
 * caption heights on every call. setCurrentSpell fills the detail labels for one spell, or clears
 * them for null. Levelup mode is passed on to each group, and the count of spell-ups left is
 * shown.
 */
using System;
using UnityEngine;

using PRIVIVAN.Model;


public class CharScreenSpells : CharScreenPage {
    public UIPanel scrollPanel;
    public CraftyScroll scrollControl;

    public UILabel caps;
    public UILabel desc;
    public UILabel details;
    public UILabel fullspell;
    public UILabel shortname;
    public UILabel val;
    public UILabel lblTries;

    /// <summary>
    /// updatePC lays out only as many entries as the matching id list has, four and three;
    /// setLevelupMode walks every entry of both arrays.
    /// </summary>
    public CraftyListingGroup[] group1 = new CraftyListingGroup[6];
    public CraftyListingGroup[] group2 = new CraftyListingGroup[6];

    /// <summary>
    /// Group ids per column, matched by index to group1 and group2; all of them draw from the magic
    /// skills list.
    /// </summary>
    int[] group1list = { 192, 195, 198, 200 };
    int[] group2list = { 193, 197, 202 }; 

    public override void updatePC()
    {
        if (pc == null)
            return;

        // justification: col1.height == col2.height => scrollpanel height will be bigger than clipping area
        int i;
        int g;
        // Column one's ids and groups; the second pass of the loop swaps in column two's.
        int[] groupIds = group1list;
        CraftyListingGroup[] groups = group1;
        // Unlike the skill page, the layout is redone on every call, so captions whose height
        // changes with the character move the groups below them.
        const float pos = -112f;
        for (g = 1; g <= 2; g++) {
            if (g == 2) {
                groupIds = group2list;
                groups = group2;
            }

            // yp falls by each group's caption height, stacking groups from the column top with no
            // gaps.
            float yp = pos;
            for (i = 0; i < groupIds.Length; i++) {
                float height = 0;
                if (groups[i] != null)
                    height = groups[i].initCaptions(pc.magicskills, groupIds[i]);

                var newpos = groups[i].transform.localPosition;
                newpos.y = yp;
                groups[i].transform.localPosition = newpos;
                yp -= height;
            }
        }
        scrollPanel.Refresh();
        scrollControl.slider.sliderValue = 1f;

        NGUITools.SetActive(lblTries.gameObject, levelupMode);
    }

    public void setCurrentSpell(MagicSkill sp) {
        if (sp == null) {
            // The caption label's z is set to 10 with no spell and to -1 with one.
            Vector3 newpos = caps.transform.localPosition;
            newpos.z = 10;
            caps.transform.localPosition = newpos;

            desc.text = String.Empty;
            details.text = String.Empty;
            fullspell.text = String.Empty;
            shortname.text = String.Empty;
            val.text = String.Empty;
        } else {
            CraftyLocalization cl = CraftyLocalization.instance;
            Vector3 newpos = caps.transform.localPosition;
            newpos.z = -1;
            caps.transform.localPosition = newpos;

            // Keys are built from the spell's langid: "text_<id>_desc", "text_<id>" and
            // "text_<id>_name".
            desc.text = cl.Get("text_" + sp.type.langid + "_desc");
            shortname.text = cl.Get("text_" + sp.type.langid);
            val.text = sp.val.ToString();
            fullspell.text = cl.Get("text_" + sp.type.langid + "_name");
            string det = String.Empty;
            det += String.Format("{0} / {1} / {2}\n", cl.GetAttrib(sp.type.attrib1, true), cl.GetAttrib(sp.type.attrib2, true), cl.GetAttrib(sp.type.attrib3, true));
            det += String.Format("{0} / {1} / {2}\n", pc.attr(sp.type.attrib1), pc.attr(sp.type.attrib2), pc.attr(sp.type.attrib3));
            // The type is read as MagicSkillType for origin, range, battle use and cost. Each flag
            // picks a key suffix; for example, ismelee true gives "text_mrange_melee". The cost
            // goes last, with no newline.
            det += String.Format("{0}\n", cl.Get("text_morigin_" + (sp.type as MagicSkillType).origin));
            det += String.Format("{0}\n", cl.Get("text_mrange_" + ((sp.type as MagicSkillType).ismelee ? "melee" : "ranged")));
            det += String.Format("{0}\n", cl.Get("text_mbattle_" + ((sp.type as MagicSkillType).isbattle ? "yes" : "no")));
            det += (sp.type as MagicSkillType).cost;
            details.text = det;

        }
    }

    public override void setLevelupMode(bool on) {
        base.setLevelupMode(on);
        foreach (CraftyListingGroup clgr in group1)
            clgr.levelupMode = on;
        foreach(CraftyListingGroup clgr in group2)
            clgr.levelupMode = on;
        NGUITools.SetActive(lblTries.gameObject, levelupMode);
        if (CharScreenLevelup.mInst.levelupinfo != null) {
            // Uses spellUps, not skillUps, but the same localized text as the skill page.
            setTriesLeft(CharScreenLevelup.mInst.levelupinfo.spellUps);
        }
    }

    public void setTriesLeft(int num) {
        lblTries.text = CraftyLocalization.Loca("chartext_levelup_skillupleft", num);
    }
}
