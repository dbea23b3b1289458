using UnityEngine;
using PRIVIVAN.Model;

/*
 * Die einzelnen Eintraege des Questbooks. Jeder Eintrag fuehrt eine eindeutige id. Ist ein Eintrag selektiert,
 * dann ist der Hintergrund eingeblendet.
 * 
 */

public class QuestbookEntry : MonoBehaviour
{
    public UILabel lbl;             // label attached
    public UISprite selBg;          // hintergrund 
    public Color selected;          // farbe wenn selektiert
    Color def;                      // farbe beim "erstellen"
    bool isSelected;                // selektiert, auch waehrend der Hintergrund noch ausblendet

    public string id;

    // Use this for initialization
    void Start()
    {
        NGUITools.SetActive(selBg.gameObject, false);
        def = lbl.color;
    }


    public void setEntry(string val)
    {
        lbl.text = val;
    }


    public void selectEntry(bool doit)
    {
        // Only acts when the state changes. The background is enabled for both tweens so it can
        // fade out, and it is disabled again only after a deselect finishes; a select within that
        // fade starts a new tween, which drops the pending disable.
        if (isSelected != doit)
        {
            isSelected = doit;
            Vector2 size = MeasureTools.LabelPixelSize(this.lbl);
            this.selBg.transform.localScale = new Vector3(size.x, size.y, 1);
            NGUITools.SetActive(selBg.gameObject, true);
            selBg.alpha = doit ? 0f : 1f;
            // Sets the starting colour before tweening, so the label fades from the opposite state
            // toward the target colour.
            lbl.color = doit ? def : selected;
            TweenAlpha ta = TweenAlpha.Begin(selBg.gameObject, 0.2f, doit ? 1f : 0f);
            TweenColor.Begin(lbl.gameObject, 0.2f, doit ? selected : def);
            ta.onFinished = delegate(UITweener tween)
            {
                if (!doit) NGUITools.SetActive(selBg.gameObject, false);
            };
        }
    }


    public void OnClick()
    {
		QuestbookControl.mInst.OnClick(id);
    }

    public void OnScroll(float delta)
    {
		// Sends wheel input to the list's scroll view, so scrolling over an entry moves the whole
		// list.
		QuestbookControl.mInst.csList.OnScroll(delta);
    }
}
