/*
 * Shows the skill page of the character screen. updatePC passes the character's weapon skills and
 * other skills to two columns of listing groups, each keyed by a group id, and setCurrentSkill
 * fills the detail labels for one skill. On the first call the groups are also stacked down each
 * column by the caption heights they report; later calls only refresh the captions. setLevelupMode
 * passes the flag to every group and shows the count of skill-ups left.
 */
using PRIVIVAN.Model;


public class CharScreenSkills : CharScreenPage {
    public UIPanel scrollPanel;
    public UILabel lblTries;
    public UILabel shortname;
    public UILabel val;
    public UILabel details;
    public UILabel caps;

    public CraftyScroll scrollControl;

    public CraftyListingGroup[] group1 = new CraftyListingGroup[3];
    public CraftyListingGroup[] group2 = new CraftyListingGroup[4];

    /// <summary>
    /// Group ids for each column, matched by index to group1 and group2. Id 100 takes the weapon
    /// skill list; every other id draws from the general skills list.
    /// </summary>
    int[] group1list = new int[] { 100, 101, 105 };
    int[] group2list = new int[] { 102, 104, 103, 106 };

    /// <summary>
    /// Set by the first updatePC so that the layout runs once; later calls keep the positions set
    /// then.
    /// </summary>
    private bool initialized = false;

    public override void updatePC()
    {
        if (pc == null)
            return;

        // Clears the detail labels, so a skill picked for an earlier character is not left on
        // show.
        setCurrentSkill(null);
        // Column one's ids and groups; the second pass of the loop swaps in column two's without
        // touching the fields.
        int[] groupIds = group1list;
        CraftyListingGroup[] groups = group1;
        if (!initialized)
        {
            // justification: col1.height == col2.height => scrollpanel height will be bigger than clipping area
            initialized = true;
            // Top y for both columns; each column starts here again.
            float pos = -112f;
            int g,i;
            for (g = 1; g <= 2; g++)
            {
                if (g == 2) {
                    groupIds = group2list;
                    groups = group2;
                }

                // Each group is placed at yp, and yp then drops by that group's caption height, so
                // groups stack with no gaps. For example, heights 40 and 60 put the groups at
                // -112, -152 and -212.
                float yp = pos;
                for (i = 0; i < groupIds.Length; i++)
                {
                    // A null group adds no height to the column.
                    float height = 0;
                    if (groups[i] != null)
                    {
                        if (groupIds[i] == 100)
                            height = groups[i].initCaptions(pc.weaponskills, 100);
                        else
                            height = groups[i].initCaptions(pc.skills, groupIds[i]);
                    }

                    var newpos = groups[i].transform.localPosition;
                    newpos.y = yp;
                    groups[i].transform.localPosition = newpos;
                    yp -= height;

                }
            }
            // The panel is refreshed after the groups move so it takes in the new layout before
            // the scroll slider is reset.
            scrollPanel.Refresh();
            scrollControl.slider.sliderValue = 1f;
        }
        else
        {
            // Same walk over both columns as above, but without moving any group.
            for (int g = 1; g <= 2; g++)
            {
                if (g == 2)
                {
                    groupIds = group2list;
                    groups = group2;
                }

                for (int i = 0; i < groupIds.Length; i++)
                {
                    if (groups[i] != null)
                    {
                        if (groupIds[i] == 100)
                            groups[i].initCaptions(pc.weaponskills, 100);
                        else
                            groups[i].initCaptions(pc.skills, groupIds[i]);
                    }
                }
            }
        }

        lblTries.gameObject.SetActive(levelupMode);
    }

    /// <summary>
    /// Passing null clears all four labels. Otherwise the details depend on the skill's base type:
    /// weapon skills, ranged weapon skills, or any other skill with its three attributes.
    /// </summary>
    public void setCurrentSkill(Skill sp) {
        if (sp == null) {
            caps.text = string.Empty;
            details.text = string.Empty;
            shortname.text = string.Empty;
            val.text = string.Empty;
        } else {
            CraftyLocalization cl = CraftyLocalization.instance;
            if (sp.type.sktype == BaseType.waffe) {
                caps.text = cl.Get("chartext_weaponskillinfo");
                WeaponSkill wsp = sp as WeaponSkill;
                // Attack and parry are each a base value plus the skill's bonus, shown with five
                // times that as a percentage. For example, atbase 8 and atbonus 3 show as "11
                // (55%)".
                int AT=(pc.atbase + wsp.atbonus) * 5;
                int PA = (pc.pabase + wsp.pabonus) * 5;
                details.text = string.Format("{0} ({1}%)\n{2} ({3}%)", pc.atbase+wsp.atbonus, AT, pc.pabase+wsp.pabonus, PA);
            } else
			if (sp.type.sktype == BaseType.fernwaffe) {
                caps.text = cl.Get("chartext_farweaponskillinfo");
                WeaponSkill wsp = sp as WeaponSkill;
                // Ranged value is skill value plus fkbase, times 20 for the percentage. For
                // example, val 3 and fkbase 2 show as "5 (100%)".
                int FK = (wsp.val + pc.fkbase) * 20;                 
                details.text = string.Format("{0} ({1}%)", wsp.val + pc.fkbase, FK);                
            } else {
				caps.text = cl.Get("chartext_skillinfo");
		        string det = string.Empty;
                // First row holds the localized names of the three attributes; the second row
                // holds the character's values for them in the same order.
                det += string.Format("{0} / {1} / {2}\n", cl.GetAttrib(sp.type.attrib1, true), cl.GetAttrib(sp.type.attrib2, true), cl.GetAttrib(sp.type.attrib3, true));
                det += string.Format("{0} / {1} / {2}\n", pc.attr(sp.type.attrib1), pc.attr(sp.type.attrib2), pc.attr(sp.type.attrib3));
                details.text = det;
            }
			// A lookup result equal to the key itself is taken as no text, so a description is
			// appended to the caption only when one exists.
			string descr = "text_"+sp.type.langid+"_desc";
			string def = cl.Get(descr);
			if (def != descr) {
			    caps.text+=cl.Get("chartext_skilldesc",def);
			
			}
			shortname.text = sp.type.getLoca();
            val.text = sp.val.ToString();
        }
    }

    /// <summary>
    /// Besides each group's flag, the tries label shows the skill-ups left, but only while a
    /// levelup holds levelup info.
    /// </summary>
    public override void setLevelupMode(bool on) {
        base.setLevelupMode(on);
        foreach (CraftyListingGroup clgr in group1)
            clgr.levelupMode = on;
        foreach(CraftyListingGroup clgr in group2)
            clgr.levelupMode = on;
        lblTries.gameObject.SetActive(on);
        if (CharScreenLevelup.mInst.levelupinfo != null) {
            setTriesLeft(CharScreenLevelup.mInst.levelupinfo.skillUps);
        }
    }

    public void setTriesLeft(int num) {
        lblTries.text = CraftyLocalization.Loca("chartext_levelup_skillupleft", num);

    }

    /// <summary>
    /// Asks every group in both columns to redraw its lines from the current state.
    /// </summary>
    public void deactLevelupButtons() {
        foreach (CraftyListingGroup clgr in group1)
            clgr.updateLines();
        foreach(CraftyListingGroup clgr in group2)
            clgr.updateLines();
    }
}
