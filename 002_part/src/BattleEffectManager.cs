/*
 * Holds small battle helpers that work alone. BattleEffectManager loads an effect prefab by name
 * from Resources under battle/effect/ and returns a new instance of it. IniBattleCharView is one
 * card in the initiative bar: it shows a character's name, portrait and, for player characters,
 * health and astral bars, and it fades, turns and shifts according to its place in the queue. It
 * also forwards hover, tooltip and click to the character. EffectControl is a base for effects; it
 * keeps the caster and a state counter whose positive values count as active.
 */
using UnityEngine;
using System;
using PRIVIVAN.Model;

static public class BattleEffectManager
{
    /// <summary>
    /// Gets and clones the given depiction effect instance
    /// </summary>
    /// <returns>The effect - a properly attached instance of the resource named <paramref name="EffectName"/>battle/effect/.</returns>
    /// <param name="effectName">Effect name, no path.</param>
    static public GameObject getEffect(string effectName, GameObject par)
    {
        string fullname = "battle/effect/" + effectName;
        // A missing resource comes back as null and is turned into an RPGException naming the
        // effect.
        GameObject prefab = (GameObject) Resources.Load(fullname, typeof(GameObject));
        if (prefab == null)
        {
            throw new RPGException("Failed loading Effect " + effectName + " from resources, Effect unknown");
        }

        // seems to have problems with resources without instantiating first:
        return (GameObject) GameObject.Instantiate(prefab);
    }
}

public class IniBattleCharView : MonoBehaviour
{
    public BattleCharacter basechar = null;
    public BattleCharBehaviour visual = null;
    public int bcid;
    public UILabel cname;
    public UITexture charimg;
    public UIFilledSprite health;
    public UIFilledSprite magic;
    public UIPanel charfg;
    public UIPanel charbg;

    void Awake()
    {
    }

    /// <summary>
    /// A duration of 0 sets alpha, rotation and x at once; any other value tweens them over dur
    /// seconds.
    /// </summary>
    void setPosVal(float _alpha, float _rot, float _x, float dur)
    {
        if (dur == 0)
        {
            fixPos(_alpha, _rot, _x);
        }
        else
        {
            animatePos(_alpha, _rot, _x, dur);
        }
    }


    /// <summary>
    /// Only charfg is optional; charbg and charimg must be assigned. Only x and the y rotation
    /// change, and the rest of the current transform is kept.
    /// </summary>
    void animatePos(float _alpha, float _rot, float _x, float dur)
    {
        if (charfg != null)
        {
            TweenAlpha.Begin(charfg.gameObject, dur, _alpha);
        }
        TweenAlpha.Begin(charbg.gameObject, dur, _alpha);
        TweenAlpha.Begin(charimg.gameObject, dur, _alpha);

        Vector3 tmp = transform.localPosition;
        tmp.x = _x;
        TweenPosition.Begin(this.gameObject, dur, tmp);

        Quaternion rotn = transform.localRotation;
        tmp = rotn.eulerAngles;
        tmp.y = _rot;
        rotn.eulerAngles = tmp;
        TweenRotation.Begin(this.gameObject, dur, rotn);

        // Activation is set right away, not when the tween ends, so a card faded to 0 would be
        // hidden at once; none of the values used in setPosition is 0.
        NGUITools.SetActive(gameObject, _alpha > 0);
    }

    void fixPos(float _alpha, float _rot, float _x)
    {
        if (charfg != null)
        {
            charfg.alpha = _alpha;
        }
        charbg.alpha = _alpha;
        charimg.alpha = _alpha;

        Quaternion rotn = transform.localRotation;
        Vector3 tmp = rotn.eulerAngles;
        tmp.y = _rot;
        rotn.eulerAngles = tmp;

        transform.localRotation = rotn;
        tmp = transform.localPosition; tmp.x = _x;
        transform.localPosition = tmp;

        NGUITools.SetActive(gameObject, _alpha > 0);
    }

    /// <summary>
    /// Places the card by its queue position: 1 is in front and fully visible, and 4 or more share
    /// the faintest slot. For example, setPosition(2, 0.5) tweens to alpha 0.67, rotation -25 and x
    /// 75 over half a second. Positions below 1, and cards without a character, are left as they
    /// are.
    /// </summary>
    public void setPosition(int pos, float dur)
    {
        if (basechar != null)
        {
            if (pos >= 4)
            {
                setPosVal(0.1f, -75, 170, dur);
            }
            else if (pos == 3)
            {
                setPosVal(0.33f, -50, 135, dur);
            }
            else if (pos == 2)
            {
                setPosVal(0.67f, -25, 75, dur);
            }
            else if (pos == 1)
            {
                setPosVal(1, 0, 0, dur);
            }
        }
    }

    public void OnTooltip(bool isIn)
    {
        if (basechar != null)
        {
            // Only player characters get a tooltip, showing current and maximum LE and AE; for
            // NPCs or on leave, it is hidden.
            if (isIn && !basechar.isnpc)
            {
                string tooltip = String.Empty;
                tooltip += "LE: " + basechar.pc.attr("cLE") + " / " + basechar.pc.attr("LE") + "\n";
                tooltip += "AE: " + basechar.pc.attr("cAE") + " / " + basechar.pc.attr("AE") + "\n";

                Vector3 wspos = this.gameObject.transform.position;
                wspos.y += 0.03f;

                UICraftyTooltip.ShowText(basechar.pc.longname.ToUpper(), tooltip, wspos);
            }
            else
            {
                UICraftyTooltip.ShowText(null, String.Empty);
            }
        }
    }

    /// <summary>
    /// Hovering a card also highlights the character on the board and shows its HUD values; player
    /// characters are highlighted outside the battle view as well.
    /// </summary>
    public void OnHover(bool isIn)
    {
        if (basechar != null && visual != null)
        {
            this.visual.highlight = isIn;
            this.visual.ui.setFixeddataVisible(isIn);
            if (!basechar.isnpc)
            {
                if (isIn)
                {
                    MCP.HighlightCharacter(this.basechar.pc);
                }
                else
                {
                    MCP.HighlightCharacter(null);
                }
            }                
        }
    }

    public void OnClick()
    {
        MCP.ShowCharacter(this.basechar.pc);
    }        

    public void setBaseChar(BattleCharacter c, int id, BattleCharBehaviour bcb)
    {
        this.basechar = c;
        this.visual = bcb;
        this.bcid = id;
        UpdateDisplay();
    }



    /// <summary>
    /// A card without a character is hidden. NPC portraits are loaded from Resources through
    /// imageCharResource, while player characters use their own portrait texture.
    /// </summary>
    public void UpdateDisplay()
    {
        if (basechar != null)
        {
            if (charfg != null)
            {
                NGUITools.SetActive(charfg.gameObject, !basechar.isnpc);
            }
            NGUITools.SetActive(charbg.gameObject, true);
            cname.text = basechar.cname.ToUpper();

            Texture tx;
            if (basechar.isnpc) // should be safe to access
            {                    
                tx = Resources.Load(basechar.imageCharResource) as Texture;
            }
            else
            {
                tx = basechar.pc.charpicTex;
            }
            charimg.mainTexture = tx;
            

            if (charfg != null && !basechar.isnpc)
            {
                int maxLE = basechar.pc.attr("LE");
                int maxAE = basechar.pc.attr("AE");

                // A maximum of 0 gives an empty bar and avoids dividing by zero. For example, cLE
                // 15 with LE 30 fills the bar to 0.5.
                if (maxLE > 0)
                {
                    health.fillAmount = ((float)basechar.pc.attr("cLE")) / maxLE;
                }
                else
                {
                    health.fillAmount = 0;
                }

                if (maxAE > 0)
                {
                    magic.fillAmount = ((float)basechar.pc.attr("cAE")) / maxAE;
                }
                else
                {
                    magic.fillAmount = 0;
                }
            }
        }
        else
        {
            NGUITools.SetActive(gameObject, false);
        }
    }
}



public class EffectControl : MonoBehaviour
{
    protected BattleCharBehaviour origin;    
    protected int state;

    /// <summary>
    /// state starts at 0, so an effect only counts as active once a subclass raises it.
    /// </summary>
    public bool isActive { get { return state > 0; } }

    /// <summary>
    /// The base version only records the caster; overrides receive the destination for their own
    /// use.
    /// </summary>
    public virtual void StartEffect(Vector3 destination, BattleCharBehaviour caster)
    {
        origin = caster;
    }
}
