/*
 * Runs a character's level-up on the character screen in steps. Execute starts it, puts every
 * page, the header and the tabs into level-up mode through setupCS, and shows the life change,
 * plus the astral change for casters. Step 1 spends attribute changes through the button
 * callbacks, step 2 spends skill increases, and step 3 spends spell increases only for characters
 * who can do magic. After each action a checkStepNDone method tests the counters in levelupinfo
 * and, two seconds later, opens the next tab or calls endLevelup, which finalizes the character,
 * restores the screen and the earlier ambient sound.
 */
using UnityEngine;
using System.Collections;
using PRIVIVAN.Model;

public class CharScreenLevelup : MonoBehaviour {
    public UITexture levelupBG;
    public UIImageButton levelupBT;
    public UILabel levelupText;
    public UILabel levelupHL;
    public BoxCollider levelupInvCover;

    public GameObject levelupTextObject;

    public AudioClip successSound;
    public AudioClip failedSound;


    CharacterScreen cs;
    PlayerCharacter pc;
    /// <summary>
    /// pc.startLevelup returns this object. Its counters are read here after each action, and
    /// CharScreenBasevals reads it through mInst.
    /// </summary>
    public PlayerCharacter.LUInfo levelupinfo;

    /// <summary>
    /// This is true from Execute until endLevelup. It blocks a second start and drives every toggle
    /// in setupCS.
    /// </summary>
    public bool executing = false;
    string ambientBefore;

    /// <summary>
    /// It is set in Start, so other scripts can reach it only after this component has started.
    /// </summary>
    public static CharScreenLevelup mInst;

    void Start() {
        mInst = this;
    }

    public void setChara(PlayerCharacter newchar) {
        pc = newchar;
        NGUITools.SetActive(levelupBT.gameObject, pc.levelupAvailable && !executing);
        NGUITools.SetActive(levelupBG.gameObject, executing);
        NGUITools.SetActive(levelupTextObject, executing);
    }

    public void Execute() {
        if (!executing && pc.levelupAvailable) {
            cs = CharacterScreen.mInst;
            executing = true;

            setupCS();

            levelupinfo = pc.startLevelup();
            // The current ambient is saved before switching so that endLevelup can restore it.
            ambientBefore = MusicControl.mInst.currentAmbient;
            MusicControl.PlayAmbient("levelup", false);

            // Set Levelup display
            var loc = CraftyLocalization.instance;
            levelupHL.text = loc.Get("chartext_levelup", pc.shortname);
            string what = loc.Get("chartext_levelup_le", levelupinfo.ledelta, pc.attribs["LE"].val);
            if (pc.canDoMagic) {
                what += "\n" + loc.Get("chartext_levelup_ae", levelupinfo.aedelta, pc.attribs["AE"].val);
            }
            what += "\n" + loc.Get("chartext_levelup_step1");
            levelupText.text = what;
        }
    }

    IEnumerator deactAnchor() {
        // Waiting for two frame ends gives the anchor, which setupCS enables, time to place the
        // background before it is switched off.
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        levelupBG.GetComponent<UIAnchor>().enabled = false;
    }

    /// <summary>
    /// This is called after executing has been set, both at start and at end, and shows or hides
    /// the overlay, button, text, close button and inventory cover to match. Starting opens tab 1
    /// and locks tabs 2 to 5. Ending unlocks tabs 2 to 4, and tab 5 only for casters.
    /// </summary>
    void setupCS() {
        NGUITools.SetActive(levelupBG.gameObject, executing);
        if (executing) {
            levelupBG.GetComponent<UIAnchor>().enabled = true;
            StartCoroutine(deactAnchor());
        }

        NGUITools.SetActive(levelupBT.gameObject, !executing && pc.levelupAvailable);
        foreach (CharScreenPage csp in cs.pubTabpage) {
            csp.setLevelupMode(executing);
        }
        NGUITools.SetActive(levelupTextObject, executing);
        NGUITools.SetActive(cs.closeButton, !executing);
        cs.header.setLevelupMode(executing);
        if (executing) {
            cs.activateTab(1);
            cs.enableTab("chartab_2", false);
            cs.enableTab("chartab_3", false);
            cs.enableTab("chartab_4", false);
            cs.enableTab("chartab_5", false);
        } else {
            cs.enableTab("chartab_2", true);
            cs.enableTab("chartab_3", true);
            cs.enableTab("chartab_4", true);
            cs.enableTab("chartab_5", pc.canDoMagic);
        }
        levelupInvCover.gameObject.SetActive(executing);
    }


    void checkStep1Done() {
        cs.basevals.updatePC();
        // Both counters must be zero. basevals is refreshed first so the last change shows during
        // the two-second wait.
        if (levelupinfo.posUps <= 0 && levelupinfo.negUps <= 0) {
            StartCoroutine(switchToSkills(2f));
        }
    }

    void checkStep2Done() {
        // Characters who cannot do magic skip step 3 and end the level-up here.
        if (levelupinfo.skillUps <= 0) {
            cs.skills.deactLevelupButtons();
            if (pc.canDoMagic) {
                StartCoroutine(switchToSpells(2f));
            } else {
                StartCoroutine(endLevelup(2f));
            }
        }
    }

    void checkStep3Done() {
        cs.basevals.updatePC();
        if (levelupinfo.spellUps <= 0) {
            StartCoroutine(endLevelup(2f));
        }
    }

    IEnumerator switchToSkills(float wait) {
        yield return new WaitForSeconds(wait);
        // setupCS locked tab 4, so it must be enabled before it can be activated; switchToSpells
        // does the same for tab 5.
        cs.enableTab("chartab_4", true);
        cs.activateTab(4);
        cs.skills.setTriesLeft(levelupinfo.skillUps);

        levelupText.text = CraftyLocalization.Loca("chartext_levelup_step2");
    }

    IEnumerator switchToSpells(float wait) {
        yield return new WaitForSeconds(wait);

        cs.enableTab("chartab_5", true);
        cs.activateTab(5);
        cs.spells.setTriesLeft(levelupinfo.spellUps);

        levelupText.text = CraftyLocalization.Loca("chartext_levelup_step3");
    }

    IEnumerator endLevelup(float wait) {
        yield return new WaitForSeconds(wait);
        // executing is cleared before setupCS so that setupCS restores the normal screen.
        executing = false;
        pc.finalizeLevelup();
        setupCS();
        DDCharacters.updateCharacterView(false);
        MusicControl.PlayAmbient(ambientBefore);
    }

    // Buttons Callbacks
    public void levelupPosAttribute(GameObject sender) {
        // Buttons are named "bt" plus the two-letter code, as CharScreenBasevals finds them, so
        // "btMU" yields "MU".
        string att = sender.name.Substring(2, 2);
        try {
            bool success = pc.tryIncreaseAttribute(att);
            if (success) {
                NGUITools.PlaySound(successSound);
            } else {
                NGUITools.PlaySound(failedSound);
            }
            // Once no positive increases remain, the whole positive button group is hidden.
            if (levelupinfo.posUps == 0) {
                cs.basevals.deactDone(true);
            }
            checkStep1Done();
        } catch (RPGException ex) {
            // Only RPGException is caught and shown as a warning. In that case the step check is
            // skipped.
            Messagebox.showWarn(ex.Message, false);
        }
    }

    public void levelupNegAttribute(GameObject sender) {
        string att = sender.name.Substring(2, 2);
        try {
            bool success = pc.tryDecreaseAttribute(att);
            if (success) {
                NGUITools.PlaySound(successSound);
            } else {
                NGUITools.PlaySound(failedSound);
            }
            if (levelupinfo.negUps == 0) {
                cs.basevals.deactDone(false);
            }
            checkStep1Done();
        } catch (RPGException ex) {
            Messagebox.showWarn(ex.Message, false);
        }
    }

    void checkWeaponAttack(OneListingLine oll) {
        WeaponSkill ws = oll.skill as WeaponSkill;
        // dif is 2 when atbonus is one above pabonus, and then nothing changes. dif is -2 when
        // atbonus is three below pabonus, and then atbonus rises without asking. Any other gap,
        // for example both bonuses at 2 (dif 1), asks the player, and only the first answer raises
        // atbonus. A skill value of 0 or less returns at once.
        int dif = ws.atbonus - ws.pabonus + 1;
        if (dif == 2 || ws.val <= 0) return;
        if (dif == -2) {
            ws.atbonus++;
            return;
        } 

        Dialog.show(CraftyLocalization.Loca("chartext_increaseweapon_ask",ws.atbonus,ws.pabonus - 1), string.Empty, string.Empty, new string[] { "chartext_increaseweapon_at", "chartext_increaseweapon_pa" }, delegate(int resid) {
            if (resid == 0) {
                ws.atbonus++;
            }
            oll.updateSkill();
        });
    }

    /// <summary>
    /// Spells (Zauber) count against spellUps and step 3, all else against skillUps and step 2. The
    /// second argument is false only for standard.
    /// </summary>
    public void enhance(OneListingLine oll) {
        string skillname = oll.skill.skillname;

        try {
            bool success = false;
            // The tries-left label is refreshed before the step check so the shown count is
            // current when the step ends. The weapon check runs only after a successful weapon
            // increase.
            if (oll.skill.type.sktype == BaseType.magie) {
                success = pc.enhanceSpell(skillname);
                cs.spells.setTriesLeft(levelupinfo.spellUps);
                checkStep3Done();
            } else {
                success = pc.enhanceSkill(skillname, oll.skill.type.sktype!=BaseType.standard);
                cs.skills.setTriesLeft(levelupinfo.skillUps);
                if (success && oll.skill.type.sktype == BaseType.waffe) {
                    checkWeaponAttack(oll);
                }
                checkStep2Done();
            }
            if (success) {
                NGUITools.PlaySound(successSound);
            } else {
                NGUITools.PlaySound(failedSound);
            }
            oll.updateSkill();
        } catch (RPGException ex) {
            Messagebox.showWarn(ex.Message, false);
        }
    }


}
