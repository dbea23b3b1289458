/*
 * Shows a character's fighting values: the base attack, parry and ranged values; for each melee
 * skill, the base plus that skill's bonus; and the values and localized skill name for the weapon
 * in use. updatePC rebuilds everything from pc on each call, and makeList does the per-skill sums.
 */
using UnityEngine;
using PRIVIVAN.Model;

public class CharScreenFightvals : CharScreenPage {
    public UILabel basevals;
    public UILabel atvals;
    public UILabel pavals;

    public UILabel curr_atval;
    public UILabel curr_paval;

    public UILabel curr_weaptext;

    public UILabel farvals;

    public CraftyMultiLocalize loc_skills;
    public CraftyMultiLocalize loc_farskills;

    /// <summary>
    /// The order must match loc_skills.key, because the skill name is looked up by the same index;
    /// farskills pairs with loc_farskills.key in the same way.
    /// </summary>
    string[] skills = new string[] { "waffenlos", "hiebwaffen", "stichwaffen", "schwerter", "aexte", "speere", "zweihaender" };
    string[] farskills = new string[] {"schusswaffen", "wurfwaffen"};

    string colorize(string what, string col)
    {
        return string.Format("[{0}]{1}[-]", col, what);
    }
    
    /// <summary>
    /// This writes one line per skill with no trailing newline. With a base of 8 and bonuses of 0
    /// and 3, the text is "8\n11".
    /// </summary>
    string makeList(string[] list, int charbaseval, bool isAttack) {
        string text = string.Empty;
        for (int i = 0; i < list.Length; i++) {
            int cv;
            WeaponSkill ws = pc.weaponskills[list[i]];
            if (isAttack) {
                cv = charbaseval + ws.atbonus;
            } else {
                cv = charbaseval + ws.pabonus;
            }
            
            text += cv.ToString();
            if (i != list.Length - 1) {
                text += "\n";
            }
        }
        return text;
    }

    public override void updatePC() {
        if (pc == null) return;
        var lm = CraftyLocalization.instance;

        basevals.text = pc.atbase + "\n" + pc.pabase + "\n" + pc.fkbase;
        
        atvals.text = makeList(skills, pc.atbase, true);
        pavals.text = makeList(skills, pc.pabase, false);

        curr_atval.text = pc.currat.ToString();

        string wskilltext = string.Empty;
        // A ranged weapon shows "-" as its parry value. If the current skill is in neither list,
        // the name stays empty.
        if (!pc.isRangedWeapon) {
            curr_paval.text = pc.currpa.ToString();
            for (int i = 0; i < skills.Length; i++) {
                if (skills[i] == pc.currentWeaponSkill) {
                    wskilltext = lm.Get(loc_skills.key[i]);
                    break;
                }
            }
        } else {
            for (int i = 0; i < farskills.Length; i++) {
                if (farskills[i] == pc.currentWeaponSkill) {
                    wskilltext = lm.Get(loc_farskills.key[i]);
                    break;
                }
            }
            curr_paval.text = "-";
        }
        curr_weaptext.text = string.Format(lm.Get("chartext_currweapskill"), wskilltext);
        // The ranged lines add each far skill's pabonus to fkbase, because isAttack is false.
        farvals.text = makeList(farskills, pc.fkbase, false);
    }
}
