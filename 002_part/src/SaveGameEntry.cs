/*
 * A single row of the save and load list: it shows a name and a time, keeps a numeric id, and
 * forwards clicks and scroll input to its SaveLoadControl, clicks carrying that id.
 */
using UnityEngine;

/* 
 * einzelner Eintrag im Saveloadscreen.
 * 
 */

public class SaveGameEntry : MonoBehaviour
{
    public UILabel entryname;
    public UILabel entrytime;
    public UISprite selBg;
    public Color selected;
    public SaveLoadControl slc;

    public int id;

    // Use this for initialization
    void Start()
    {
        NGUITools.SetActive(selBg.gameObject, false);
    }


    public void setEntry(string nameval, string timeval, int idval)
    {
        entryname.text = nameval;
        entrytime.text = timeval;
        this.id = idval;
    }

    public void selectEntry(bool doit)
    {
        // Whether the background object is active stands for the selection: selecting fades it in
        // from 0, while deselecting fades it out from 1 and deactivates it only after the 0.2
        // second tween ends.
        if (selBg.gameObject.activeSelf != doit)
        {
            NGUITools.SetActive(selBg.gameObject, true);
            selBg.alpha = doit ? 0f : 1f;
            TweenAlpha ta = TweenAlpha.Begin(selBg.gameObject, 0.2f, doit ? 1f : 0f);
            ta.onFinished = delegate(UITweener tween)
            {
                if (!doit) NGUITools.SetActive(selBg.gameObject, false);
            };
        }
    }


    public void OnClick()
    {
        slc.OnClick(id);
    }

    public void OnScroll(float delta)
    {
        slc.OnScroll(delta);
    }
}
