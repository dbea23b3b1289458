/*
 * Fills the character-screen header with one PlayerCharacter's class, name, god, portrait and
 * visible lasting effects. setChara stores the character and renders it, logging any exception
 * instead of passing it on. updateChara can be called again to refresh the header. In level-up
 * mode the switch buttons are hidden.
 */
using UnityEngine;
using System;
using PRIVIVAN;
using PRIVIVAN.Model;

public class CharScreenHeader : MonoBehaviour {
    public UILabel labelClass;
    public UILabel labelState;
    public UILabel labelGod;
    public UILabel labelName;
    public UITexture texImage;

    public GameObject switchButtons;

    PlayerCharacter pc;
    CraftyLocalize locClass;
    CraftyLocalize locGod;
    CraftyMultiLocalize locState;

    void Awake()
    {
        locClass = labelClass.GetComponent<CraftyLocalize>();
        locState = labelState.GetComponent<CraftyMultiLocalize>();
        switchButtons.SetActive(true);
    }

    public void setChara(PlayerCharacter playerchar) {
        try {
            pc = playerchar;
            updateChara();
        } catch (Exception ex) {
            MCP.LogError("Error setting Characterscreen header: " + ex.Message + " (" + pc.charpic + ")");
        }
    }

    public void updateChara() {
        locClass.key = pc.class_langkey;

        // The class label is localized first so that its measured width is current. The name label
        // is then placed 10 units to the right of it, keeping its own y and z.
        locClass.Localize();
        Vector2 size = MeasureTools.LabelPixelSize(labelClass);

        Vector3 np = labelName.cachedTransform.localPosition;
        np.x = labelClass.cachedTransform.localPosition.x + size.x + 10;
        labelName.transform.localPosition = np;

        labelName.text = pc.longname.ToUpper();

        var langman = CraftyLocalization.instance;
        // The key is "text_" plus the god attribute offset by the integer value of
        // GodChoice.Praios, so a stored 0 maps to that enum member's text.
        labelGod.text = string.Format(langman.Get("chartext_god"), langman.Get("text_"+(pc.attr("Gottheit")+(int)GodChoice.Praios)));

        texImage.mainTexture = pc.charpicTex;

        // Handle durable Effects
        labelState.text = string.Empty;
        if (pc.effect.Count > 0) {
            var listeffect = new System.Collections.Generic.List<string>();
            // Hidden effects are skipped, and locState gets one key per remaining effect. When the
            // effect count is zero, the key is null instead.
            foreach (DurableEffect eff in pc.durableEffect) {
                if (eff.hidden) {
                    continue;
                }
                listeffect.Add(eff.langid);
            }
            locState.key = listeffect.ToArray();
        } else {
            locState.key = null;
        }
        locState.Localize();
    }

    public void setLevelupMode(bool on) {
        switchButtons.SetActive(!on);
    }
}
