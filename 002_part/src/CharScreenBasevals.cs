/*
 * Fills three labels on a character-sheet page with attribute lines in the form "current /
 * reference", coloured by which way the current value differs, plus fixed lines for the general
 * pools. During a level-up it also shows one button per attribute and hides each button whose
 * attribute has reached its limit. CharScreenLevelup reads those buttons' names and calls
 * deactDone when a side has no increases left. updatePC does all the rendering, and the base page
 * reruns it from setChara and setLevelupMode.
 */
using UnityEngine;
using PRIVIVAN.Model;

public class CharScreenBasevals : CharScreenPage {
    public UILabel posvals;
    public UILabel negvals;
    public UILabel genvals;

    public GameObject levelupParent;
    public GameObject levelupPos;
    public GameObject levelupNeg;

    /// <summary>
    /// Each code is used as a key for pc.attr and pc.attribs, and in level-up mode the code,
    /// prefixed with "bt", names its button child.
    /// </summary>
    string[] poslist = new string[] { "MU", "KL", "CH", "FF", "GE", "IN", "KK" }; 
    string[] neglist = new string[] { "AG", "HA", "RA", "GG", "TA", "NG", "JZ" };

    string colorize(string what, string col) {
        return string.Format("[{0}]{1}[-]", col, what);
    }

    /// <summary>
    /// In level-up mode the reference becomes the value before this level-up's change: current 12
    /// with a recorded increase of 1 gives "12 / 11" in pluscol. The neg list is passed with the
    /// colours swapped, so a rise there shows red.
    /// </summary>
    string makeList(string[] list, string pluscol, string minuscol, bool ispos) {
        string add = string.Empty;
        int ci;
        int reference;
        var inc = CharScreenLevelup.mInst.levelupinfo;
        Transform t;
        for (int i = 0; i < list.Length; i++) {
            ci = pc.attr(list[i]);
            reference = pc.attribs[list[i]].val;

            if (levelupMode && inc != null && inc.incs.ContainsKey(list[i])) {
                reference = ci + inc.incs[list[i]] * -1;
            }

            if (ci > reference) {
                add += colorize(ci.ToString(), pluscol);
            } else if (ci < reference) {
                add += colorize(ci.ToString(), minuscol);
            } else {
                add += colorize(ci.ToString(), "FFFFFF");
            }
            add += " / ";

            add += reference.ToString();
            if (i != list.Length - 1) {
                add += "\n";
            }
            if (levelupMode) {
                // A button is hidden once the value equals the limit, which is maxAttr for the
                // positive list and minAttr for the negative one.
                int limit = ispos ? GlobalSettings.charset.maxAttr : GlobalSettings.charset.minAttr;
                if (ispos) {
                    t = levelupPos.transform.Find("bt" + list[i]);
                } else {
                    t = levelupNeg.transform.Find("bt" + list[i]);
                }
                if (t != null) {
                    t.gameObject.SetActive(limit == ci ? false : true);
                }
            }
        }
        return add;
    }

    public override void updatePC() {
        if (pc == null) return;
        posvals.text = makeList(poslist, "00FF00", "FF0000", true);
        negvals.text = makeList(neglist, "FF0000", "00FF00", false);

        string add = string.Empty;

        int currentAE = pc.attr("cAE");
        int maxAE = pc.attr("AE");

        add += colorize(pc.attr("cAU").ToString(), "FFFFFF") + " / " + pc.attr("AU").ToString() + "\n";
        add += colorize(pc.attr("cLE").ToString(), "FFFFFF") + " / " + pc.attr("LE").ToString() + "\n";
        add += colorize(currentAE.ToString(), "FFFFFF") + " / " + maxAE.ToString() + "\n";
        add += colorize(pc.attr("MR").ToString(), "FFFFFF") + "\n";
        add += colorize(pc.attr("RS").ToString(), "FFFFFF");

        genvals.text = add;

        // This follows the screen-wide level-up flag, not this page's own levelupMode.
        levelupParent.SetActive(CharacterScreen.mInst.inLevelupMode);
    }

    public override void setLevelupMode(bool on) {
        levelupParent.SetActive(on);
        NGUITools.SetActive(levelupPos, on);
        NGUITools.SetActive(levelupNeg, on);
        base.setLevelupMode(on);

        updatePC();
    }

    public void deactDone(bool pos) {
        if (pos) {
            levelupPos.SetActive(false);
        } else {
            levelupNeg.SetActive(false);
        }
    }
}
