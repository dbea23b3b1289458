/*
 * Holds a building's data on an object with a box collider and drives its map icon, tooltip and
 * click handling. Start works out the collider's centre in world space and, when ut1 is empty,
 * builds ut1 from that centre. OnClick and OnTooltip act only when the party is close enough to
 * that centre. UpdateMapIcon and SetQuestMapIcon share the icon and origColor fields: the quest
 * call saves the icon's colour before tinting it, and UpdateMapIcon restores a saved colour. The
 * tooltip text comes from getTooltip, which subclasses override.
 */
using UnityEngine;
using PRIVIVAN;
using PRIVIVAN.Model;
using System.Collections.Generic;


[RequireComponent(typeof(BoxCollider))]
public class BuildingData : MonoBehaviour {

    public string typ;
    public string ut1;
    public string ut2;
    public string ut3;
    public string trigger;
    public string comment;
    public PRIVIVAN.TriggerType triggertyp;

    /// <summary>
    /// World-space centre of the box collider, computed once in Start; moving the object afterwards
    /// does not update it.
    /// </summary>
    private Vector3 absCollCenter;
    private KGFMapIcon icon;
    /// <summary>
    /// Black means no colour has been saved; Start sets it to black and SetQuestMapIcon overwrites
    /// it.
    /// </summary>
    private Color origColor;

    public void UpdateMapIcon()
    {
        icon = GetComponentInChildren<KGFMapIcon>();
        // The icon gets normal setup when trigger is neither empty nor "quest", or when the type
        // is not a plain or empty house. For example, trigger "quest" with type haus makes both
        // halves false, so the icon is disabled; type taverne makes the second half true.
        if ((trigger != "quest" && trigger != string.Empty) || (triggertyp != PRIVIVAN.TriggerType.haus && triggertyp != PRIVIVAN.TriggerType.leereshaus))
        {
            if (icon != null)
            {
                // With no trigger, the category is the enum name of the type. Any other trigger,
                // including "quest" on a non-house type, gets the "special" category.
                if (trigger == string.Empty)
                {
                    icon.SetCategory(triggertyp.ToString());
                }
                else
                {
                    icon.SetCategory("special");
                }
                icon.SetToolTipText(getTooltip());
                icon.SetArrowUsage(false);
                // Restores the colour that SetQuestMapIcon saved before tinting; while origColor
                // is still black, the icon keeps its current colour.
                if (origColor != Color.black)
                {
                    icon.SetColor(origColor);
                }
                icon.itsDataMapIcon.itsRotate = false;
            }
            else
            {
                Debug.LogWarning(string.Format("Building {0}/{1}/{2}/{3} is missing an Icon component!", ut1, ut2, trigger, triggertyp));
            }
        }
        else if (icon != null)
        {
            icon.enabled = false;
        }
    }

    /// <summary>
    /// Activating sets the quest category and arrow, and an empty tooltip keeps the existing text.
    /// Deactivating disables the icon only when the child icon object is named "MIQuest".
    /// </summary>
    public void SetQuestMapIcon(bool activate, string tooltip = "")
    {
        icon = GetComponentInChildren<KGFMapIcon>();
        if (activate)
        {
            if (icon != null)
            {
                icon.SetCategory("quest");
                if (tooltip != string.Empty)
                {
                    icon.SetToolTipText(tooltip);
                }
                icon.SetArrowUsage(true);
                // Saves the color before tinting with the quest color so UpdateMapIcon can restore
                // it; an icon that already shows the quest color keeps the color saved before.
                if (icon.GetColor() != MCP.mInst.questColor)
                {
                    origColor = icon.GetColor();
                    icon.SetColor(MCP.mInst.questColor);
                }
                icon.itsDataMapIcon.itsRotate = false;
            }
            else
            {
                Debug.LogWarning(string.Format("Building {0}/{1}/{2}/{3} is missing an Icon component!", ut1, ut2, trigger, triggertyp));
            }
        }
        else if(icon != null && icon.name == "MIQuest")
        {
            icon.enabled = false;
        }
    }
    
    // Use this for initialization
	void Start () {
        origColor = Color.black;
        absCollCenter = this.transform.position;
        // The collider's local centre is turned by the object's rotation and added to its
        // position.
        absCollCenter += this.transform.rotation * (this.collider as BoxCollider).center;
        if (ut1 == string.Empty)
        {
            // Builds the id from the floored x and z of the centre, with no separator. For
            // example, a centre at (12.7, 0, -3.2) gives "12-4".
            ut1 = string.Format("{0}{1}", Mathf.FloorToInt(absCollCenter.x), Mathf.FloorToInt(absCollCenter.z));
        }
        
	}
	
	void OnClick()
	{
        if(UICamera.currentTouchID == -1) //not using UI, because touch ID is -1 for KeyboardMouse
        {
		    // Clicks count only when MCP.cp.ap.loc.coords is within 5 units of the collider centre
		    // (a squared distance of 25).
		    if((MCP.cp.ap.loc.coords - absCollCenter).sqrMagnitude < 25f)
            {
			    (MCP.mInst.currentLocation as TownView).enteredTrigger(this);
            }
        }
	}
	
	// Update is called once per frame
	void Update () {
	
	}

    private string getTranslationName()
    {
        // The localisation key is the town's internal name, an underscore, and ut2.
        string townname = MCP.mInst.currentLocation.intname;
        return CraftyLocalization.Loca(townname+"_"+ut2);
    } 

    private string getTranslationType() {

        CraftyLocalization loc = CraftyLocalization.instance;
	switch (triggertyp) {
	    case TriggerType.herberge:
		return loc.Get("text_bldtype_hostel");
	    case TriggerType.taverne:
		return loc.Get("text_bldtype_tavern");
	    case TriggerType.heiler:
		return loc.Get("text_bldtype_healer");
	    case TriggerType.schmied:
		return loc.Get("text_bldtype_blacksmith");
	    case TriggerType.taverneundherberge:
		return loc.Get("text_bldtype_hosteltavern");
	    case TriggerType.handel_gemischt:
		return loc.Get("text_bldtype_tradermixed");
        case TriggerType.handel_waffen:
		return loc.Get("text_bldtype_traderweapons");
        case TriggerType.handel_kraeuter:
		return loc.Get("text_bldtype_traderherbs");
        case TriggerType.marktplatz_gemischt:
		return loc.Get("text_bldtype_marketmixed");
        case TriggerType.marktplatz_waffen:
		return loc.Get("text_bldtype_marketweapons");    
        case TriggerType.marktplatz_kraeuter:
		return loc.Get("text_bldtype_marketherbs");
        case TriggerType.tempel:
		return loc.Get("text_bldtype_temple");
	    case TriggerType.hafen:
		return loc.Get("text_bldtype_harbor");
	    case TriggerType.wegweiser:
		return loc.Get("text_bldtype_signpost");
        case TriggerType.haus:
	    case TriggerType.leereshaus:
		// Both house types share one label, which receives the location's display name as an
		// argument.
		return loc.Get("text_bldtype_house", MCP.mInst.currentLocation.displayname);
	    default:
		// Types without their own label fall back to the raw enum name.
		return triggertyp.ToString();
        }
    }

    protected virtual string getTooltip()
    {
        CraftyLocalization loc = CraftyLocalization.instance;
        // A dialog event names the house after its partner, overriding every type label.
        List<BuildingEvent> evlist = BuildingEvent.getEvents(MCP.mInst.currentLocation.intname, ut1);
        // The first dialog event in the list decides the name; other event types are skipped.
        if (evlist.Count > 0)
        {
            foreach (BuildingEvent evx in evlist)
            {
                if (evx.type == BuildingEvent.Type.dialog)
                {
                    return loc.Get("text_houseof_tooltip", GeneralDialog.getName(evx.data));
                }
            }
        }
        // Shops, inns, the healer and the smith show their type and their name together. Markets,
        // the signpost and the harbour show only their type. Every other type shows its name when
        // ut2 is set, and otherwise its type.
        switch (triggertyp)
        {
            case TriggerType.taverne:
            case TriggerType.heiler:
            case TriggerType.handel_gemischt:
            case TriggerType.handel_waffen:
            case TriggerType.handel_kraeuter:
            case TriggerType.herberge:
            case TriggerType.schmied:
            case TriggerType.taverneundherberge:
                return loc.Get("text_namedbld_tooltip", getTranslationType(), getTranslationName());
            case TriggerType.marktplatz_gemischt:
            case TriggerType.wegweiser:
            case TriggerType.marktplatz_waffen:
            case TriggerType.marktplatz_kraeuter:
            case TriggerType.hafen:
                return getTranslationType();
            default:
                if (ut2 != string.Empty)
                {
                    return getTranslationName();
                }
                else
                {
                    return getTranslationType();
                }
        }
    }

	void OnTooltip(bool over){
		if (over){
			Vector3 dist = MCP.cp.active().loc.coords - absCollCenter;
			// Tooltips reach 9 units (a squared distance of 81), further than the 5-unit click
			// range in OnClick.
			if (dist.sqrMagnitude < 81f){
				UICraftyTooltip.ShowText (getTooltip(), string.Empty);
                MCP.Log("Tooltip Building-ID '" + ut1 + "'");
			}
            else
            {
                MCP.Log("Tooltip Building-ID '" + ut1 + "' distance for tooltip too big: " + dist.sqrMagnitude.ToString());
            }
		}else{
			// Passing null hides the tooltip when the pointer leaves.
			UICraftyTooltip.ShowText (null, string.Empty);
		}
	}
}
