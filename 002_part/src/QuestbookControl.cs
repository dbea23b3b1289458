/*
 * Drives the questbook window: a category is chosen, its entries are laid out as rows in a
 * scrollable list, and clicking a row shows that entry's text in a second scrollable panel.
 * selectAreaByname sets the headline and fills the list through setCategoryContent, which records
 * the category in ccat. OnClick later reads ccat to pick how the clicked id becomes text. Rows are
 * instantiated from prefabs under the list panel at a running vertical offset kept in pos, and
 * every text goes through Loca before display. Content changes fade the panels out, replace the
 * text once the fade ends, and fade back in, and Start must run before the static show and
 * dontPanic, since both go through mInst.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using PRIVIVAN.Model;

/*
 * this singleton controls the display of the questbook window and the questbook map window
 */

public class QuestbookControl : WindowControl
{
    /// <summary>
    /// Root whose child tooltip buttons are relabeled each time the window opens.
    /// </summary>
    public GameObject questbook;
    /// <summary>
    /// Assigned in Start; the static entry points and each QuestbookEntry reach the window through
    /// it.
    /// </summary>
    public static QuestbookControl mInst;
    
    public GameObject prefabHeadline;
    public GameObject prefabEntry;

    public GameObject mainquestMap;





    public UIPanel listPanel;

    public UIPanel contentPanel;
    public CraftyScroll csList;
    public CraftyScroll csContent;

    public UILabel areaFirstletter;
    public UILabel areaText;

    public UILabel contentFirstletter;
    public UILabel contentFirstpara;
    public UILabel contentText;

	public UIPanel contentParentPanel;


    /// <summary>
    /// Category name without its prefix, such as quests; written by setCategoryContent and read by
    /// OnClick to decide how a clicked id is turned into text.
    /// </summary>
    private string ccat;
    /// <summary>
    /// Distance of the next list row below the top of the list; rows are placed at -pos and each
    /// add method advances it.
    /// </summary>
    private int pos;
    /// <summary>
    /// Parent transform for new rows, cached from listPanel in Start.
    /// </summary>
    private Transform lst;

    static Dictionary<string, int> gq;
    static Dictionary<string, int> gr;



    /// <summary>
    /// Passes the format arguments on to CraftyLocalization unchanged.
    /// </summary>
    string Loca(string text, params object[] list)
    {
        return CraftyLocalization.Loca(text, list);
    }

    // Use this for initialization
    void Start()
    {
        mInst = this;
        lst = listPanel.transform;
    }


    public void close()
    {
        closeWindow();
    }



    private void showWindowBasics()
    {
        base.showWindow();

        UICraftyTooltipEvent[] tooltips = mInst.questbook.GetComponentsInChildren<UICraftyTooltipEvent>();
        foreach (UICraftyTooltipEvent tooltip in tooltips)
        {
            UIButton btn = tooltip.GetComponent<UIButton>();
            // For buttons tagged oneLetterButton the label shows only the first letter of the
            // localized tooltip headline, uppercased, so that headline must localize to at least
            // one character.
            if (btn != null && btn.tag == "oneLetterButton")
            {
                btn.tweenTarget.GetComponent<UILabel>().text = mInst.Loca(tooltip.tipHeadline).ToUpper().Substring(0, 1);
            }
        }


        // The main quest map button is active only while MCP.cp.schickmap.started is true, and
        // this is rechecked on every open.
        NGUITools.SetActive(mainquestMap, MCP.cp.schickmap.started);


    }


    public override void showWindow()
    {
        showWindowBasics();
        // A normal open lands on the quests category; the name doubles as the headline's
        // localization key.
        selectAreaByname("questbook_cat_quests");
    }

    /// <summary>
    /// Same as show but lands on the help category instead; works only after Start has set mInst.
    /// </summary>
    public static void dontPanic()
    {
        mInst.showWindowBasics();
        mInst.selectAreaByname("questbook_cat_help");
    }


    public override void closeWindow()
    {
        hideWindow();
    }

    public void openMainquestMap()
    {
		MainquestMapDisplay.show();

    }

    public static void show()
    {
        mInst.showWindow();
    }



    private void clearCategoryContent()
    {

        // Returns the list to its top before the old rows go away.
        csList.panel.ResetPosition();

        // Destroying entries and then every remaining UILabel removes both entry rows and headline
        // rows, which are bare labels. Unity carries out Destroy at the end of the frame, so the
        // objects still exist until then.
        QuestbookEntry[] entries = listPanel.gameObject.GetComponentsInChildren<QuestbookEntry>();
        foreach (QuestbookEntry entry in entries)
        {
            Destroy(entry.gameObject);
        }
        UILabel[] labels = listPanel.gameObject.GetComponentsInChildren<UILabel>();
        foreach (UILabel label in labels)
        {
            Destroy(label.gameObject);
        }
        // The next row starts again at the top.
        pos = 0;
    }

    private void addHeadline(string text)
    {
        GameObject headline = (GameObject)Instantiate(prefabHeadline);
        // The prefab's local scale is saved and restored because assigning transform.parent keeps
        // the world scale and would otherwise change the local one.
        Vector3 locscale = headline.transform.localScale;
        headline.transform.parent = lst;
        headline.transform.localScale = locscale;
        headline.transform.localPosition = new Vector3(0, pos * -1, 0);
        headline.GetComponent<UILabel>().text = Loca(text);
        // Headlines and entries each take 28 units and a space 16: a headline, two entries and a
        // space place rows at 0, -28 and -56 and put the next headline at -100.
        pos += 28;
    }

    private void addSpace()
    {
        pos += 16;
    }

    private void addEntry(string text, string id) // id used for retrieving full text
    {
        GameObject entry = (GameObject)Instantiate(prefabEntry);
        Vector3 locscale = entry.transform.localScale;
        entry.transform.parent = lst;
        entry.transform.localScale = locscale;
        entry.transform.localPosition = new Vector3(0, pos * -1, 0);
        // The id is what OnClick later receives, and its meaning depends on the category in ccat.
        QuestbookEntry qbentry = entry.GetComponent<QuestbookEntry>();
        qbentry.lbl.text = Loca(text);
        qbentry.id = id;
        pos += 28;
    }



    public void fillQuestCategory()
    {
        Party p = MCP.cp;
        Dictionary<string, List<QuestDefinition>> activequestsDict = new Dictionary<string, List<QuestDefinition>>();
        foreach (string key in QuestDefinition.quest.Keys)
        {
            QuestDefinition qd = QuestDefinition.quest[key];
            // Only quests with a state in MCP.cp.queststate are listed, grouped by their category;
            // quests without a state never appear.
            if (p.queststate.ContainsKey(key))
            {
                if (!activequestsDict.ContainsKey(qd.category)) activequestsDict.Add(qd.category, new List<QuestDefinition>());
                activequestsDict[qd.category].Add(qd);
            }
        }


        foreach (string key in activequestsDict.Keys)
        {
            // The category headline key is quest_category_ followed by the quest's category
            // string.
            addHeadline("quest_category_" + key);
            foreach (QuestDefinition qd in activequestsDict[key])
            {
                addEntry(qd.caption, qd.id);
            }
            addSpace();
        }

        csList.panel.ResetPosition();
        // The list scroll is set again after two frames by scrollToTop, once the new rows are in
        // place.
        StartCoroutine(scrollToTop(false));
	}


	private void fillQuestContent(string id)
	{
		// Both lookups index directly, so the id must exist in QuestDefinition.quest and in
		// MCP.cp.queststate, which holds for every row fillQuestCategory lists.
		QuestDefinition qd = QuestDefinition.quest[id];
		QuestState qs = MCP.cp.queststate[id];

        string temp = string.Empty;
        // Each reached step adds the text of key caption_i. At step 3 the result is A\n then B\n\n
        // then C\n\n, and setContentForreal splits A off as the first paragraph. Step 0 leaves the
        // text empty.
        for (int i = 1; i <= qs.step; i++)
        {
            temp += Loca(string.Format("{0}_{1}", qd.caption, i));
            temp += "\n";
            if (i > 1) temp += "\n";
        }
        setContent(temp);
	}




    private void fillTips()
    {
        // Tips are sorted by their localized title; SortedDictionary.Add throws on a duplicate
        // key, so no two tip areas may share a title.
        SortedDictionary<string, string> tempsort = new SortedDictionary<string, string>();
        foreach (string key in MCP.cp.tips.Keys)
        {
            string title = Loca(key);
            // When Loca hands back the key unchanged, the key with _0 appended is tried as the
            // title instead.
            if (title == key) title = Loca(key + "_0");
            tempsort.Add(title, key);
        }

        bool isfirst = true;
        char lastletter = ' ';
        foreach (string key in tempsort.Keys)
        {
            // A new headline such as -A- starts whenever the first character of the sorted title
            // changes, with a space before every headline except the first; titles must not be
            // empty since key[0] is read.
            if (lastletter != key[0])
            {
                if (!isfirst) addSpace();
                else isfirst = false;
                lastletter = key[0];
                addHeadline("-" + lastletter + "-");
            }
            // The row label is the already localized title, which addEntry passes through Loca
            // once more; the row id is the tip key used by fillTipsContent.
            addEntry(key, tempsort[key]);
        }
    }

    private void fillHelp()
    {
        foreach (string key in GlobalSettings.help.entry)
        {
            // Each help key yields a row labeled by key_hl, with the plain key as id, whose
            // localization becomes the content.
            addEntry(key + "_hl", key);
        }

    }

    private void fillHelpContent(string id)
    {
        setContent(Loca(id));
    }






    private void fillTipsContent(string id)
    {
        // Indexing throws for an id missing from MCP.cp.tips; each tip of the area becomes one
        // line.
        QBTipArea qtb = MCP.cp.tips[id];
        string temp = string.Empty;
        foreach (QBTipEntry qte in qtb.tiplist)
        {
            temp += Loca(qte.locastring);
            temp += "\n";
        }
        setContent(temp);
    }

    public void setCategoryContent(string which)
    {
        clearCategoryContent();
        // Strips the fourteen-character questbook_cat_ prefix, so questbook_cat_tips gives tips; a
        // shorter name makes Substring throw.
        ccat = which.Substring(14);
        // Quests, tips and help return here, so the fixed list and the reset, refresh and scroll
        // below run only for any other category.
        switch (ccat)
        {
            case "quests":
                fillQuestCategory();
                return;
            case "tips":
                fillTips();
                return;
            case "help":
                fillHelp();
                return;
            default:
                break;
        }
        csList.panel.ResetPosition();
        addHeadline("-A-");
        addEntry("Angbodirtal", "angbodirtal");
        addEntry("Fähre Angbodirtal", "fangbodi");
        addEntry("Aryn", "aryn");
        addEntry("Auplog", "auplog");
        addSpace();
        addHeadline("-B-");
        addEntry("Bodon", "bodon");
        addEntry("Breida", "breida");
        addEntry("Brendhil", "brendhil");
        addSpace();
        addHeadline("-G-");
        addEntry("Groenvelden", "groenvel");
        addEntry("Guddasunden", "guddasun");
        addSpace();
        addHeadline("-T-");
        addEntry("Thorwal", "thorwal");
        addEntry("Thoss", "thoss");
        addEntry("Tjanset", "tjanset");
        addEntry("Tjoila", "tjoila");
        addEntry("Fähre Tjoila", "ftjoila");
        addEntry("Treban", "treban");
        addEntry("Tyldon", "tyldon");
        addSpace();

        csList.panel.ResetPosition();

        listPanel.Refresh();

        //only this helps to recalc the scrollbutton...
        csList.ScrollTo(1.0f);
    }

    public void OnClick(string id)
    {
        // The row whose id matches is selected and every other row is deselected;
        // QuestbookEntry.selectEntry ignores calls that do not change its state.
        QuestbookEntry[] entries = listPanel.gameObject.GetComponentsInChildren<QuestbookEntry>();
        foreach (QuestbookEntry entry in entries)
        {
            if (entry.id == id) entry.selectEntry(true);
            else entry.selectEntry(false);
        }

        switch (ccat)
        {
            case "quests":
                fillQuestContent(id);
                break;
            case "tips":
                fillTipsContent(id);
                break;
            case "help":
                fillHelpContent(id);
                break;
            default:
                // Any other category joins three keys built from the id, such as thorwal_10,
                // thorwal_11 and thorwal_12, with a blank line before the third.
                setContent(Loca(id + "_10") + "\n" + Loca(id + "_11") + "\n\n" + Loca(id + "_12"));
                break;
        }

    }

    private void setHeadline(string text)
    {
        // The localized text must be non-empty, because its first character becomes the large
        // letter.
        text = Loca(text);

        // display the first letter within bigger font
        areaFirstletter.text = text.Substring(0, 1).ToUpper();

        // calculate and adjust space to following headline text
        Vector2 size = MeasureTools.LabelPixelSize(this.areaFirstletter);
        float x = this.areaFirstletter.cachedTransform.localPosition.x;
        Vector3 textlocalpos = this.areaText.cachedTransform.localPosition;
        // The rest of the headline starts where the measured big letter ends: a letter at x 10
        // that is 24 pixels wide puts the text at x 34.
        textlocalpos.x = x + size.x;
        this.areaText.cachedTransform.localPosition = textlocalpos;

        // display text without first letter
        areaText.text = text.Substring(1).ToUpper();
    }



    private void setContentForreal(string completetext)
    {
        csContent.panel.ResetPosition();


         // divide first paragraph
        int pos = completetext.IndexOf("\n");
        // Splits at the first line break, failing that at the first period or comma, then at the
        // first space, else the whole text is the first paragraph. For Go north. Then east the
        // first paragraph is Go north and the rest keeps the separator as . Then east.
        if (pos == -1)
        {
            pos = completetext.IndexOfAny(new char[]{'.',','});
            if (pos == -1)
            {
              pos = completetext.IndexOf(" ");
              if (pos == -1) pos = completetext.Length;
            }
        }
        string firstPara = completetext.Substring(0, pos);
        string rest = completetext.Substring(pos);

        // display
        // An empty first paragraph (a quest at step 0, a tip area without tips) shows no letter.
        contentFirstletter.text = firstPara.Substring(0, Mathf.Min(1, firstPara.Length)).ToUpper();
        contentFirstpara.text = firstPara.Substring(Mathf.Min(1, firstPara.Length));
        Vector2 size = MeasureTools.LabelPixelSize(this.contentFirstletter);

        // adjust first paragraph so the other lines on the right start at same position
        this.contentFirstpara.cachedTransform.localPosition = new Vector3(size.x + 3, 0, 0);
        // The first paragraph starts 3 units right of the big letter and wraps within 317 minus
        // the letter width, so a 30-wide letter leaves 287.
        this.contentFirstpara.lineWidth = Mathf.RoundToInt((317 - size.x));

        contentText.text = rest;
        csContent.panel.ResetPosition();

        // The content scroll is set after the frame waits in scrollToTop, while both content
        // panels fade in over 0.2 seconds.
        StartCoroutine(scrollToTop(true));

        TweenAlpha.Begin(contentPanel.gameObject, 0.2f, 1.0f);
		TweenAlpha.Begin(this.contentParentPanel.gameObject, 0.2f, 1.0f);
    }

    IEnumerator scrollToTop(bool doContent)
    {

        // Waits until the end of the second frame so rows created or destroyed this frame are
        // settled before the scroll position and range are recalculated.
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        if (doContent)
        {
            csContent.ScrollTo(1.0f);
            contentPanel.Refresh();
            csContent.updateScrollContent();
        }
        else
        {
            csList.ScrollTo(1.0f);
            listPanel.Refresh();
            csList.updateScrollContent();
        }
    }



    private void setContent(string completetext)
    {
        // When the panel is already invisible the text is swapped at once; otherwise it fades out
        // over 0.2 seconds first, and the swap, which fades back in, runs from the tween's
        // onFinished with the captured text.
        if (contentPanel.alpha == 0)
        {
            setContentForreal(completetext);
        }
        else
        {
            TweenAlpha ta = TweenAlpha.Begin(contentPanel.gameObject, 0.2f, 0f);
		    TweenAlpha.Begin(this.contentParentPanel.gameObject, 0.2f, 0f);
            ta.onFinished = delegate(UITweener tween)
            {
                this.setContentForreal(completetext);
            };
        }
    }

    private void selectAreaByname(string n){
		// set headline area
		this.setHeadline(n);
		this.setCategoryContent(n);

		// clear content
		TweenAlpha.Begin(contentPanel.gameObject, 0.2f, 0f);
		// Fading the content out hides the previous entry's text while the freshly built list has
		// no row selected.
		TweenAlpha.Begin(this.contentParentPanel.gameObject, 0.2f, 0f);
	}

    public void selectArea(GameObject sender)
    {
        // get header for label
        UICraftyTooltipEvent tooltip = sender.GetComponent <UICraftyTooltipEvent> ();
        if (tooltip != null)
        {
            this.selectAreaByname(tooltip.tipHeadline);
        }
        else
        {
            // Without a tooltip the area name is the sender's object name minus its first seven
            // characters.
            this.selectAreaByname(sender.name.Substring(7));
        }
    }
}
