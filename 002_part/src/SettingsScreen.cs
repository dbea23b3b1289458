/*
 * Settings panel. loadSettings, called by showSettings, reads the volumes, the mouselook flag, the
 * resolution and the quality level from PlayerPrefs and the current screen into the controls.
 * saveSettings writes them back and applies them when OK is pressed. resAvail, filled by
 * fillResolution, links the resolution strings shown to the Resolution values applied, so both
 * must share the same order.
 */
using UnityEngine;
using System.Collections.Generic;

public class SettingsScreen : MonoBehaviour
{
    public UIPanel mainPanel;
    public UICraftyPopupList ddRes;
    public UICraftyPopupList ddQuality;
    public UICheckbox cbFull;
    public UICheckbox cbAdsini;
    public CraftySlider volMaster;
    public CraftySlider volMusic;
    public CraftySlider volSound;

    private Resolution[] resAvail;

    void Awake()
    {
        NGUITools.SetActive(mainPanel.gameObject, false);
    }

    void saveSettings()
    {
        PlayerPrefs.SetInt("volume_master", volMaster.val);
        PlayerPrefs.SetInt("volume_music", volMusic.val);
        PlayerPrefs.SetInt("volume_sound", volSound.val);
        if (cbAdsini != null)
        {
            // Stored as an int, 1 for checked and 0 for unchecked.
            PlayerPrefs.SetInt("mouselook_adsini", (cbAdsini.isChecked ? 1 : 0));
        }
        if (MCP.mInst != null)
        {
            MCP.setVolumes();
        }
	    // Resolution is applied only in a built player; the editor keeps its own game view size.
	    // Without a listed resolution the current one stays.
	    if (!Application.isEditor && resAvail.Length > 0) {
		    // The selected string's index is used on resAvail, which works because fillResolution
		    // built both lists in the same order.
		    Resolution rs = resAvail[ddRes.items.IndexOf(ddRes.selection)];
		    Screen.SetResolution(rs.width, rs.height, cbFull.isChecked);
	    }
        int ddqidx = ddQuality.items.IndexOf(ddQuality.selection);
        // Entry 0 is the automatic choice: it picks the highest level and sets autoquality to 1.
        // Entry n sets level n-1; for example, index 2 sets level 1.
        if (ddqidx == 0)
	    {
		    QualitySettings.SetQualityLevel(QualitySettings.names.Length - 1);
		    PlayerPrefs.SetInt("autoquality", 1);
	    }
	    else
	    {
		    QualitySettings.SetQualityLevel(ddqidx - 1);
		    PlayerPrefs.SetInt("autoquality", 0);
	    }
        if (MCP.mInst != null)
        {
            MCP.mInst.currentLocation.updateQuality();
            if (cbAdsini != null)
            {
                CraftyInputController.cic.adsiniMouselook = cbAdsini.isChecked;
            }
        }
    }

    void fillResolution(bool fs)
    {
	    int idx = 0;
	    int current = 0;
	    List<string> dl = new List<string>();
	    List<Resolution> resl = new List<Resolution>();
		foreach (Resolution res in Screen.resolutions) {
			// Resolutions narrower than 1024 or lower than 600 are never offered.
			if (res.width < 1024 || res.height < 600) {
				continue;
			}
			resl.Add(res);
		}
		resAvail = resl.ToArray();
	    foreach(Resolution r in resAvail)
	    {
            dl.Add(string.Format("{0}x{1}", r.width, r.height));
		    // If the current screen size is not in the list, current stays 0 and the first entry
		    // is selected.
		    if (Screen.width == r.width && Screen.height == r.height)
		    {
			    current = idx;
		    }
		    idx++;
	    }
        ddRes.items = dl;
        if (dl.Count > 0)
        {
            ddRes.selection = dl[current];
        }
    }

    void OnFullscreenSwitch(bool newval)
    {
	    fillResolution(newval);
    }

    void loadSettings()
    {
        // Without saved values, the defaults are 10 for master, 6 for music and 10 for sound.
        volMaster.val = PlayerPrefs.GetInt("volume_master", 10);
        volMusic.val = PlayerPrefs.GetInt("volume_music", 6);
        volSound.val = PlayerPrefs.GetInt("volume_sound", 10);
        if (cbAdsini != null)
        {
            cbAdsini.isChecked = PlayerPrefs.GetInt("mouselook_adsini", 0) == 1;
        }
        fillResolution(Screen.fullScreen);
        cbFull.isChecked = Screen.fullScreen;
        List<string> ddql = new List<string>(new string[] { "text_qualityauto", "text_quality1", "text_quality2", "text_quality3", "text_quality4" });
        // Adds 1 because entry 0 is the automatic choice, then clamps to the last entry. So entry
        // 0 is never chosen here: with six levels, the highest level 5 becomes 6 and is clamped to
        // 4.
        int curql = QualitySettings.GetQualityLevel() + 1;
        if (curql >= ddql.Count)
        {
            curql = ddql.Count - 1;
        }
        ddQuality.selection = ddql[curql];
    }

    public void showSettings()
    {
        loadSettings();
        NGUITools.SetActive(mainPanel.gameObject, true);
    }

    void OnButtonClick(GameObject sender)
    {
        switch(sender.name)
        {
            case "btSettingsOk":
                saveSettings();
                NGUITools.SetActive(mainPanel.gameObject, false);
                break;
        }
    }

    void OnClose()
    {
        NGUITools.SetActive(mainPanel.gameObject, false);
    }
}
