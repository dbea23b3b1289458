/*
 * Builds one titled group of skill rows. Each public overload filters one skill dictionary by
 * group id, sorts the matches by their type's langid and passes them to a private builder. The
 * builder reuses pooled row objects, creating more from the prefab only when the pool is too
 * small, fills one active row per skill and hides the rest. It then localizes the headline and
 * returns the group's height. Clicks forwarded by rows select a spell only when the group was last
 * filled from magic skills.
 */
using System;
using UnityEngine;
using System.Linq;
using System.Collections.Generic;
using System.Security.Policy;
using PRIVIVAN.Model;

public class CraftyListingGroup : MonoBehaviour {
    public UILabel headline;

    public GameObject oneLinePrefab;
    public GameObject lineParent;
    public CraftyScroll slc;

    private List<Skill> currentlist;
    private string skilltype;
    private bool _levelupMode;
    private List<OneListingLine> lines;

    private CraftyLocalize locHeadline;

    private void Start() {
        locHeadline = headline.GetComponent<CraftyLocalize>();

        if (lines == null) {
            lines = new List<OneListingLine>();
        }
    }

    public int initCaptions(SerializableStringDictionary<MagicSkill> sk, int groupid) {
        List<Skill> unsorted = new List<Skill>();
        skilltype = "magic";

        foreach (String currentKey in sk.Keys) {
            // Magic skills with val below -10 are left out; the weapon and standard overloads have
            // no such cutoff.
            if(sk[currentKey].type.groupid == groupid && sk[currentKey].val >= -10) {
                unsorted.Add(sk[currentKey]);
            }
        }

        unsorted.Sort((c1, c2) => c1.type.langid.CompareTo(c2.type.langid));

        return initCaptions(unsorted, groupid);
    }

    public int initCaptions(SerializableStringDictionary<WeaponSkill> sk, int groupid) {
        List<Skill> unsorted = new List<Skill>();
        skilltype = "weapon";

        foreach (String currentKey in sk.Keys) {
            if(sk[currentKey].type.groupid == groupid) {
                unsorted.Add(sk[currentKey]);
            }
        }

        unsorted.Sort((c1, c2) => c1.type.langid.CompareTo(c2.type.langid));

        return initCaptions(unsorted, groupid);
    }

    public int initCaptions(SerializableStringDictionary<StandardSkill> sk, int groupid) {
        List<Skill> unsorted = new List<Skill>();
        skilltype = "standard";

        foreach (String currentKey in sk.Keys) {
            if(sk[currentKey].type.groupid == groupid) {
                unsorted.Add(sk[currentKey]);
            }
        }

        unsorted.Sort((c1, c2) => c1.type.langid.CompareTo(c2.type.langid));

        return initCaptions(unsorted, groupid);
    }

    private int initCaptions(List<Skill> sorting, int groupid) {
        currentlist = sorting;
        // initCaptions can run before Unity calls Start on this object, so Start is called here to
        // set up locHeadline and the pool first.
        if (lines == null) {
            Start();
        }

        while (lines.Count < sorting.Count) {
            GameObject lineObject = NGUITools.AddChild(lineParent, oneLinePrefab);
            OneListingLine newLine = lineObject.GetComponent<OneListingLine>();
            newLine.slc = slc;
            newLine.setLevelupMode(_levelupMode, false);
            // Rows sit 24 units apart, going down by their pool index, so the fourth row (index 3)
            // is at y = -72.
            lineObject.transform.localPosition = new Vector3(0, lines.Count * -24, 0);

            lines.Add(newLine);
        }

        int i = 0;
        for (; i < sorting.Count; i++) {
            OneListingLine l = lines[i];
            l.setLevelupMode(_levelupMode, false);

            l.gameObject.SetActive(true);
            l.skill = sorting[i];
            
        }

        // i carries on from the last filled row; extra rows stay pooled but inactive for later
        // calls.
        for(; i < lines.Count; i++) {
            lines[i].gameObject.SetActive(false);
        }


        locHeadline.key = "text_" + groupid;
        locHeadline.Localize();

        // Height is 24 per row plus 40 for the headline, so 5 skills give 160; the value is
        // already whole, so the rounding changes nothing.
        return Mathf.CeilToInt(sorting.Count * 24 + 40);
    }

    public void updateLines() {
        foreach (OneListingLine l in lines) {
            if (l.gameObject.activeSelf) {
                l.updateSkill();
            }
        }
    }

    public void OnTooltipForward(int entry, bool isOver) {
    }

    /// <summary>
    /// Write-only; the stored value is also applied to rows that initCaptions creates later.
    /// </summary>
    public bool levelupMode { set {
            _levelupMode = value;
            foreach (OneListingLine l in lines) {
                l.setLevelupMode(value, false);
            }
        }
    }

    /// <summary>
    /// entry indexes currentlist, which is the sorted list from the last initCaptions call, so row
    /// order must match that list.
    /// </summary>
    public void OnClickForward(int entry) {
        if (skilltype == "magic") {
            transform.parent.parent.GetComponent<CharScreenSpells>().setCurrentSpell(currentlist[entry] as MagicSkill);
        }
    }
}
