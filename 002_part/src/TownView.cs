/*
 * Town view that loads per-town data and sends building entries to inside scenes, dialogs or
 * scripts. Start caches the child Water components and creates the trader table, which readTraders
 * then fills from XML, so readTraders relies on Start having run first. When a building trigger is
 * entered, enteredTrigger tries a dialog partner first, then building events and quest house
 * triggers through executeEvents, and falls back to the scene mapping in startByTrigger only when
 * neither handled it. Town tips come from quest tip triggers or from a cached range of
 * localization keys computed by minTipsId and maxTipsId.
 */
using UnityEngine;
using PRIVIVAN;
using PRIVIVAN.Model;
using System.Xml;
using System;
using System.Collections.Generic;

/// <summary>
/// Lokalansicht der Stadt: Laden der spezifischen Stadtwerte
/// </summary>
public class TownView : LocationView
{
	public UniStormWeatherSystem usws;

	public Transform sunShaftsSun;

	public GameObject weathersys;

	/// <summary>
	/// While waterFallback is on, LateUpdate switches water farther than this from the player
	/// location to simple mode.
	/// </summary>
	public float waterFallbackDistance = 25f;

	public bool waterFallback = false;

	/// <summary>
	/// Allgemeiner Zustand dieser Stadt
	/// </summary>
	public TownState ts;

	/// <summary>
	/// Handelsdaten fuer alle Haendler in dieser Stadt
	/// </summary>
	public Dictionary<int, TraderData> trader;

	Water[] waterlist;

	/// <summary>
	/// 0 means not yet computed and -1 means this town has no localized tips; maxtipsid uses the
	/// same codes.
	/// </summary>
	int mintipsid;

	int maxtipsid;

	void Start() {
		mintipsid = 0; maxtipsid = 0;
		trader = new Dictionary<int, TraderData>();
		// Passing true includes inactive children, so water that is switched off now is still
		// handled by LateUpdate.
		waterlist = GetComponentsInChildren<Water>(true);
	}

	public void initTemples() {
		Temple[] temples=GetComponentsInChildren<Temple>(true);
		foreach(Temple t in temples) {
			t.setTempleGod();
		}
	}

	/// <summary>
	/// Traderdaten einlesen
	/// </summary>
	/// <param name="trdata">Knoten mit Traderdaten</param>
	public void readTraders(XmlNode trdata) {
		// Only the town element whose name attribute equals intname is read; traders of other
		// towns are ignored.
		XmlNode townNode=trdata.SelectSingleNode("town[@name='"+intname+"']");
		if(townNode!=null) {
			XmlNodeList traderNodes=townNode.SelectNodes("trader");
			foreach(XmlNode tn in traderNodes) {
				int tid=XmlTools.tryGetAttributeInt(tn.Attributes["id"],0,true);
				// An id of 0 is skipped, and for a repeated id the first trader entry is kept.
				if(tid!=0) {
					TraderData td=new TraderData(tn,intname,tid);
					if(!trader.ContainsKey(tid))
						trader.Add(tid,td);
				}
			}
		}
	}

	public void initState(TownState state) {
		ts=state;
		InitEngine();
	}

	void LateUpdate() {
		if(waterFallback && MCP.cp!=null) {
			Vector3 camPosition=MCP.cp.ap.loc.coords;
			foreach(Water w in waterlist) {
				// Example: with the default distance 25, water 30 units away becomes Simple and
				// water 10 units away becomes Refractive, checked again every frame.
				if((w.transform.position-camPosition).magnitude > waterFallbackDistance) {
					w.m_WaterMode=Water.WaterMode.Simple;
				} else {
					w.m_WaterMode=Water.WaterMode.Refractive;
				}
			}
		}
	}

	public override void setMenu() {
		base.setMenu();
	}

	/// <summary>
	/// Call for NoCo-Loadings
	/// </summary>
	/// <param name="s">Menu name</param>
	 void loadHouse(string s, GameObject o) {
		MCP.ActivateInsideSceneNoco(s,o,null);
	}

	bool executeEvents(string bldid, TriggerType tt) {
		List<BuildingEvent> evs=BuildingEvent.getEvents(intname,bldid);
		// Building events take precedence; each event either opens a dialog or runs its data as a
		// script, and the building counts as handled.
		if(evs.Count>0) {
			foreach(BuildingEvent be in evs) {
				if(be.type == BuildingEvent.Type.dialog) {
					currentDlg=new GeneralDialog(be.data,MCP.cp.ap,delegate(string act) {
						Debug.Log("Result of call to "+be.data+" as BuildingEvent of Bld "+bldid+": "+act);
						currentDlg=null;
					},MCP.mInst.currentLocation);
					currentDlg.start("1");
				} else
					engine.Execute(be.data);
			}
			return true;
		} else {
			// Without building events, only the first quest house trigger for this trigger type is
			// used: its quest moves to the step after atstep and its script is run.
			QuestDefinition.HouseTrigger[] ets=QuestDefinition.getHouseTriggers(tt.ToString(),MCP.mInst.currentLocation.intname);
			if(ets.Length>0) {
				MCP.cp.setQuestState(ets[0].triggers, ets[0].atstep+1);
				MCP.mInst.currentLocation.engine.Execute(ets[0].script);
				return true;
			}
		}
		return false;
	}

	void startByTrigger(TriggerType tt,GameObject obj) {
		switch(tt) {
		case TriggerType.taverne:
			loadHouse("tavern",obj);
		break;
		case TriggerType.tempel:
			loadHouse("temple",obj);
		break;
		case TriggerType.wegweiser:
			MCP.mInst.LoadMap(intname,"landroutes");
		break;
		case TriggerType.hafen:
			MCP.mInst.LoadMap(intname,"searoutes");
		break;
		case TriggerType.schmied:
			loadHouse("blacksmith",obj);
		break;
		case TriggerType.herberge:
		case TriggerType.taverneundherberge:
			loadHouse("hostel",obj);
		break;
		case TriggerType.heiler:
			loadHouse("healer",obj);
		break;
		case TriggerType.quest:
			loadHouse("simple_house",obj);
		break;
		case TriggerType.handel_gemischt:
			loadHouse("trader_gen",obj);
		break;
		case TriggerType.handel_waffen:
			loadHouse("trader_weap",obj);
		break;
		case TriggerType.handel_kraeuter:
			loadHouse("trader_herbs",obj);
		break;
		case TriggerType.haus:
		case TriggerType.wachtreffen:
		case TriggerType.wache:
		case TriggerType.marktplatz_gemischt:
		case TriggerType.marktplatz_waffen:
		case TriggerType.marktplatz_kraeuter:
			// Standardhaeuser, die aber in jeder Stadt speziell liegen und deshalb in der Stadtszene liegen
			loadHouse(tt.ToString(),obj);
		break;
		default:
			Debug.LogWarning("Unhandled Standard Trigger "+tt.ToString(),obj);
		break;
		}
	}

	public void enteredTrigger(BuildingData building) {
		if(building.trigger!=string.Empty && GeneralDialog.hasPartner(building.trigger)) {
			// A dialog result starting with lh_ loads the house named by the rest, so lh_tavern
			// loads tavern.
			currentDlg=new GeneralDialog(building.trigger,cp.ap,delegate(string act) {
				if(act.StartsWith("lh_", StringComparison.Ordinal)) {
					loadHouse(act.Substring(3),building.gameObject);
				}
				currentDlg=null;
			},this);
			currentDlg.start("1");
		} else {
			bool handled=false;
			if(building!=null) {
				handled=executeEvents(building.ut1,building.triggertyp);
			}
			// The standard scene mapping is used only when no event or quest trigger handled the
			// building.
			if(!handled)
				startByTrigger(building.triggertyp,building.gameObject);
		}
	}

	public override void handleMenuClick(int id) {
		bool passedOn=false;
		switch(id) {
		case (int)MenuControl.MenuButtons.TOWN_REST:
			loadHouse("rest_town",null);
		break;
		default:
			// Buttons not handled here go to the base class, and passedOn is set so that only
			// TOWN_REST gets logged.
			passedOn=true;
			base.handleMenuClick(id);
		break;
		}
		if(!passedOn)
			Debug.Log("TownView Menu Button "+id.ToString()+" clicked");
	}

	public override void setSpecialState(string valname, string val) {
		// Overwrites an existing value or adds a new one, so each name has one value per town.
		if(ts.specialstate.ContainsKey(valname))
			ts.specialstate[valname]=val;
		else
			ts.specialstate.Add(valname,val);
	}

	public override string getSpecialState(string valname) {
		// Names containing a dot are looked up in the global state instead of this town's, unless
		// this town stored them itself (setSpecialState stores every name here); unknown names
		// yield an empty string.
		if(valname.Contains(".") && !ts.specialstate.ContainsKey(valname))
			return getGlobalSpecialState(valname);
		else if(ts.specialstate.ContainsKey(valname))
			return ts.specialstate[valname];
		return String.Empty;
	}

	int minTipsId() {
		// Computed once and cached: the first tip id is two above the highest numeric ut2 among
		// trader, healer, hostel, tavern and smith buildings, so a highest ut2 of 5 gives 7, which
		// is kept only if the key intname_7 exists.
		if(mintipsid==0) {
			BuildingData[] bld=GetComponentsInChildren<BuildingData>(true);
			foreach(BuildingData bd in bld) {
				if(bd is Signpost || bd is Temple)
					continue;
				if(bd.triggertyp==TriggerType.handel_gemischt ||
				   bd.triggertyp==TriggerType.handel_kraeuter ||
				   bd.triggertyp==TriggerType.handel_waffen ||
				   bd.triggertyp==TriggerType.heiler ||
				   bd.triggertyp==TriggerType.herberge ||
				   bd.triggertyp==TriggerType.taverne ||
				   bd.triggertyp==TriggerType.taverneundherberge ||
				  bd.triggertyp==TriggerType.schmied) {
					int utx=-1;
					try {
						utx=Convert.ToInt32(bd.ut2);
					} catch(Exception) {}
					if(utx>mintipsid)
						mintipsid=utx;
				}
			}
			mintipsid+=2;
			CraftyLocalization cl = CraftyLocalization.instance;
			if(!cl.KeyExists(intname+"_"+mintipsid.ToString())) {
				mintipsid=-1;
			}
		}
		return mintipsid;
	}

	int maxTipsId() {
		if(maxtipsid==0) {
			if(mintipsid==0)
				minTipsId();
			if(mintipsid==-1)
				maxtipsid=-1;
			else {
				maxtipsid=mintipsid;
				CraftyLocalization cl = CraftyLocalization.instance;
				// Counts up through consecutive existing keys, so maxtipsid ends on the first
				// missing id; with keys _7, _8 and _9 it becomes 10.
				while(cl.KeyExists(intname+"_"+maxtipsid.ToString())) {
					maxtipsid++;
				}
			}
		}
		return maxtipsid;
	}

	public string getTownTip() {
		QuestDefinition.TipTrigger[] ttl=QuestDefinition.getTipTriggers(intname);
		int result=-1;
		if(ttl.Length>0) {
			// Quest tip triggers take precedence over generic tips; one is picked at random and
			// its quest is set to step 1.
			QuestDefinition.TipTrigger tip=ttl[UnityEngine.Random.Range(0,ttl.Length)];
			cp.setQuestState(tip.triggers,1);
			result=tip.id;
		} else if(minTipsId()>-1 && maxTipsId()>-1)
			result=UnityEngine.Random.Range(mintipsid,maxtipsid);
		if(result>-1) {
			string key=String.Format("{0}_{1}",intname,result);
			// The chosen tip is recorded before its localized text is returned; when there is no
			// tip, an empty string is returned.
			cp.addTip(result,intname);
			return CraftyLocalization.Loca(key);
		}
		return String.Empty;
	}

	public bool hasHarbor() {
		// Without the includeInactive flag, only active signposts are checked.
		Signpost[] harbors=GetComponentsInChildren<Signpost>();
		foreach(Signpost s in harbors)
			if(s.triggertyp==TriggerType.hafen)
				return true;
		return false;
	}

    public void UpdateMapIcons()
    {
        QuestDefinition[] qds =  cp.getActiveQuestsByTown(intname,true);
        BuildingData[] buildings=GetComponentsInChildren<BuildingData>();
        foreach(BuildingData bld in buildings) {
			bld.UpdateMapIcon();
			bool found=false;
            foreach (QuestDefinition qd in qds)
            {
                // A building gets the quest marker when it is the building of any active quest's
                // current step; the marker is cleared on every other building.
                if (bld.ut1 == qd.currentstep.bld)
                {
                    bld.SetQuestMapIcon(true, string.Empty);
                    found=true;
                    break;
                }
            }
            if(!found)
                bld.SetQuestMapIcon(false, string.Empty);
        }
    }

	public override void updateQuality() {
        base.updateQuality();
        int curq=QualitySettings.GetQualityLevel();
        WaterBase[] waterbases=GetComponentsInChildren<WaterBase>();
        foreach(WaterBase b in waterbases) {
            // Quality level 3 and up gives high water, level 2 medium, and lower levels low.
            if(curq>=3)
                b.waterQuality=WaterQuality.High;
            else if(curq>=2)
                b.waterQuality=WaterQuality.Medium;
            else
                b.waterQuality=WaterQuality.Low;
        }
        // The sun object stays active only while the shadow distance is above zero.
        usws.sun.gameObject.SetActive(QualitySettings.shadowDistance>0);
	}
}
