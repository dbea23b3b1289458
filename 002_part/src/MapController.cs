/*
 * Runs travel on the world map through the string mapmode. landroutes, searoutes and directfly are
 * selection modes, movingLand and movingSea mean travelling, and pause, arrival and close halt it.
 * SetMapView opens a MapView, and selectTown picks a route from a town-to-paths index that is
 * built lazily from the view's paths and dropped on close. beginJourney or forceJourney stores a
 * Journey in the party and switches to a moving mode, after which Update advances it every frame
 * through travel. When the journey stops, its break reason leads to a camp, a dialog, a scripted
 * event or arrival, and startMoving resumes travel.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using PRIVIVAN;
using PRIVIVAN.Model;
using Jurassic;

public class MapController : MonoBehaviour {

    public string mapmode = "landroutes";
    public MapView mv;
    public UIToggleButton btForcedMarch;
    public UIToggleButton btPause;
    public UIImageButton btClose;

    public string location;
    public string target;
    public StrudeMeshCreate currentRoad;
    public MapPathView currentPath;
    /// <summary>
    /// Maps each town name to the paths that start or end there; it is null until first needed and
    /// again after resetMapController.
    /// </summary>
    private Dictionary<string, MapPathView[]> pathbyname;
    private float percRoute;
    private float moveSpeed;
    private float percPerSec;
    private float needPause;
    /// <summary>
    /// Game time at which travel last stopped; startMoving compares it with the current time.
    /// </summary>
    private float breakStart;
    private Journey journey;

    public Journey currentJourney { get { return journey; } }
    /// <summary>
    /// Created in SetMapView only in searoutes mode, and used for sea passage offers and booking.
    /// </summary>
    private Harbor h;

    public string[] getDestinations(bool useSea = false) {
        // Throws KeyNotFoundException when location has no path in the index. Any route type other
        // than land counts as sea. For each matching path, the end that is not location is
        // returned, and a path looping back to location yields location itself.
        if (pathbyname == null) initPathByName();
        MapPathView[] mpv = pathbyname[location];
        List<string> result = new List<string>();
        for (int i = 0; i < mpv.Length; i++) {
            if ((useSea && mpv[i].type != RouteType.land) || (!useSea && mpv[i].type == RouteType.land)) {
                if (mpv[i].townFrom == location)
                    result.Add(mpv[i].townTo);
                else
                    result.Add(mpv[i].townFrom);
            }
        }
        return result.ToArray();
    }

    public MapPathView[] getDestinationsMPV(string town, bool useSea = false) {
        if (pathbyname == null) initPathByName();
        // Unlike getDestinations, an unknown town is logged and gives null instead of throwing.
        if (pathbyname.ContainsKey(town)) {
            MapPathView[] mpv = pathbyname[town];
            List<MapPathView> result = new List<MapPathView>();
            for (int i = 0; i < mpv.Length; i++) {
                if ((useSea && mpv[i].type != RouteType.land) || (!useSea && mpv[i].type == RouteType.land)) {
                    result.Add(mpv[i]);
                }
            }
            return result.ToArray();
        } else {
            Debug.LogError("Town "+town+" not found in pathbyname");
            return null;
        }
        
    }

    private void initPathByName() {
        pathbyname = new Dictionary<string, MapPathView[]>();
        Dictionary<string, List<MapPathView>> pbn = new Dictionary<string, List<MapPathView>>();
        foreach (MapPathView mpv in mv.mappaths) {
            // A path with no entry in the route repository keeps whatever route it already had.
            if (TravelRoute.repo.ContainsKey(mpv.name)) {
                mpv.route = TravelRoute.repo[mpv.name];
            }
            
            // Each path is listed under both of its towns. A path whose two ends are the same town
            // is listed once under it.
            if (!pbn.ContainsKey(mpv.townFrom)) pbn.Add(mpv.townFrom, new List<MapPathView>());
            pbn[mpv.townFrom].Add(mpv);

            if (!pbn.ContainsKey(mpv.townTo)) pbn.Add(mpv.townTo, new List<MapPathView>());
            if (mpv.townTo != mpv.townFrom) pbn[mpv.townTo].Add(mpv);
        }
        foreach (string key in pbn.Keys) {
            pathbyname.Add(key, pbn[key].ToArray());
        }
    }

    /// <summary>
    /// Expects names of the form town-..., with the part before the first dash being a key in
    /// pathbyname. A name without a dash makes Substring throw. Builds pathbyname when it is not
    /// built yet.
    /// </summary>
    private MapPathView FindPathByname(string pathname) {
        if (pathbyname == null) initPathByName();
        string town = pathname.Substring(0,pathname.IndexOf("-"));
        // An unknown town prefix throws KeyNotFoundException. A known town with no path of that
        // exact name gives null, which forceJourney turns into an RPGException.
        MapPathView[] paths = pathbyname[town];
        foreach (MapPathView mpv in paths) {
            if (mpv.name == pathname) return mpv;
        }
        return null; 
    }
    
    public void SetMapView(MapView _mv) {
        mv = _mv;
        mv.mc = this;
        mv.currentLocation = location;
		// directfly is not kept when the map opens again; selection starts in land mode instead.
		if (mapmode == "directfly") mapmode = "landroutes";
		mv.open();
        // Forced march and pause stay disabled until a journey begins, and the close button is
        // shown only while selecting.
        btForcedMarch.buttonenabled = false;
        btForcedMarch.GetComponent<ForcedMarchButton>().map = mv;
        btPause.buttonenabled = false;
        btPause.GetComponent<MapPauseButton>().map = mv;
        Debug.Log("TimeController STOP SetMapView");
        MCP.lockMovementScene = true;
        NGUITools.SetActive(btClose.gameObject, true);
        if (mapmode == "searoutes") {
            h = new Harbor(location);
        }
    }

    /// <summary>
    /// This method is used to set mapmode to movingLand in order to travel in town
    /// </summary>
    public void forceJourney(Journey j, bool askPause = false) {
        // These checks run before the try block, so their exceptions reach the caller; failures
        // inside the try are only logged.
        if (j == null) throw new RPGException("ForceJourney j cannot be null!");
        currentPath = FindPathByname(j.routeName);
        if (currentPath == null) throw new RPGException("Path " + j.routeName + " not found!");

        currentRoad = currentPath.GetComponent<StrudeMeshCreate>();
        NGUITools.SetActive(btClose.gameObject,false);
		try
		{
			// Same steps as beginJourney, but with the caller's Journey instead of one built from
			// location and the chosen path.
			MCP.cp.journey = j;
			journey = MCP.cp.journey;
			Debug.Log("Travelling on Route " + currentPath.route.name + ", distance " + currentPath.route.distance + ", expected speed " + journey.travelSpeed + " MpH");
			MCP.mInst.startTravel();
			if (mapmode != "searoutes") {
				btForcedMarch.down = false;
				btForcedMarch.buttonenabled = true;
				btPause.buttonenabled = true;
			}
			journey.forcedmarch = false;
			journey.continueJourney(false);

			// searoutes becomes movingSea; every other mode becomes movingLand.
			mapmode = mapmode == "searoutes" ? "movingSea" : "movingLand";
			mv.beginJourney(journey, mapmode == "movingLand");

			if (mapmode == "movingLand")
				TimeController.timeMode = TimeController.Mode.landtravel;
			else
				TimeController.timeMode = TimeController.Mode.seatravel;

			Debug.Log("TimeController GO beginJourney");
			MCP.lockMovementScene = false;

			// With askPause, the view asks about pausing right after the journey starts.
			if (askPause) mv.askPause();
		} catch (Exception e) {
			Debug.LogError("failed forcing journey: "+e.ToString());
		}
    }

    public void closeMap() {
        // Only the selection modes close; while moving, paused or arriving, a call does nothing.
        switch (mapmode) {
            case "landroutes":
            case "searoutes":
			case "directfly":
                mapmode = "close";
                internalCloseMap();
                MCP.mInst.closeMap(true);
                break;
            default:
                break;
        }
    }

    public void selectTown(string intname, bool final = false) {
		// In directfly mode any town is reached at once: another town is loaded, the map closes,
		// and no route or journey is involved.
		if (mapmode == "directfly") {
			if (intname != location) {
				MCP.mInst.LoadLocation(intname);
			}
			MCP.mInst.closeMap(intname == location);
			closeMap();
			return;
		}
		if (mapmode != "landroutes" && mapmode != "searoutes") {
			return;
		}
        // Routes are looked up from the clicked town's side. For another town, paths linking it to
        // location are kept; for location itself, only paths that start and end there are kept.
        MapPathView[] targets = getDestinationsMPV(intname, mapmode == "searoutes");
        target = string.Empty;
        List<MapPathView> routes = new List<MapPathView>();
        foreach (MapPathView mpv in targets) {
            if (intname != location) {  // neighboured towns
                if (mpv.townFrom == location || mpv.townTo == location) routes.Add(mpv);
            } else {  // same town
                if (mpv.townFrom == location && mpv.townTo == location) routes.Add(mpv);
            }
        }
        // With no route, clicking the current town closes the map, while clicking a town that
        // cannot be reached does nothing.
        if (routes.Count == 0) {
            if (intname == location) {
                MCP.mInst.closeMap(intname == location);
                closeMap();
            }
            return;
        }
        // Sea routes first show the passage offer for the first matching route; on confirmation
        // selectTown runs again with final set, which starts the journey.
        if (mapmode == "searoutes" && !final) {
            target = intname;
            currentPath = routes[0];
            currentRoad = currentPath.GetComponent<StrudeMeshCreate>();
            askSearouteInfo();
            return;
        } else if (routes.Count == 1) {
            target = intname;
            currentPath = routes[0];
            currentRoad = currentPath.GetComponent<StrudeMeshCreate>();
            beginJourney();
            return;
        } else {
            List<string> routenames = new List<string>();
            foreach (MapPathView mpv in routes) {
                routenames.Add(CraftyLocalization.Loca(mpv.route.langtext));
            }
            // Several routes open a menu of their localized names; an index outside the list falls
            // back to the first route.
            ContextAction.show(routenames.ToArray(), null, delegate(int actionid) {
                target = intname;
                currentPath = (actionid >= 0 && actionid < routes.Count) ? routes[actionid] : routes[0];
                currentRoad = currentPath.GetComponent<StrudeMeshCreate>();
                beginJourney();
            });
        }
    }

    private void beginJourney() {
        NGUITools.SetActive(btClose.gameObject, false);
        Debug.Log("beginning Journey");
        // start on normal route selection
        try {
            // The first argument tells Journey whether location is the townFrom end of the chosen
            // path.
            MCP.cp.journey = new Journey(currentPath.townFrom == location, currentPath.route, location);
            journey = MCP.cp.journey;
            Debug.Log("Travelling on Route " + currentPath.route.name + ", distance " + currentPath.route.distance + ", expected speed " + journey.travelSpeed + " MpH");
            MCP.mInst.startTravel();
            if (mapmode != "searoutes") {
                btForcedMarch.down = false;
                btForcedMarch.buttonenabled = true;
                btPause.buttonenabled = true;
            }
            journey.forcedmarch = false;
            journey.continueJourney(false);

            mapmode = mapmode == "searoutes" ? "movingSea" : "movingLand";
            mv.beginJourney(journey, mapmode == "movingLand");

            if (mapmode == "movingLand")
                TimeController.timeMode = TimeController.Mode.landtravel;
            else
                TimeController.timeMode = TimeController.Mode.seatravel;

            Debug.Log("TimeController GO beginJourney");
            MCP.lockMovementScene = false;
        } catch (Exception e) {
            Debug.LogError("failed starting journey: " + e.ToString());
        }
    }

    void Update() {
        // travel runs once per frame only in the two moving modes.
        if (mapmode == "movingLand" || mapmode == "movingSea") {
            travel();
        }
    }

    private void makeNatureCamp() {
        // mapmode stays pause while the rest scene runs, so travel stays halted until something
        // resumes it.
        MCP.ActivateInsideSceneNoco("rest_nature", this.gameObject);
        MCP.mInst.setActiveUI(MCP.UIType.main);
    }

    public void passTimeDone() {
        // Moves the journey's last update time to now and releases TimeController.holdQueue;
        // without a journey, only the hold is released.
        if (journey != null)
        journey.lastUpdate = MCP.currentTime;
        TimeController.holdQueue = false;
    }

    private void travel() {
        try {
            // While time is advancing, the frame is skipped but lastUpdate is kept at the current
            // time.
            if (TimeController.advancingTime) { // fix for crash when trying to travel and time advancing at the same time
                journey.lastUpdate = MCP.currentTime;
                return;
            }
            bool travelstop = journey.updateJourney();
            mv.updateJourneyPos();
            // A stop sets mapmode to pause and locks scene movement. A break reason not handled
            // below leaves the journey paused with no dialog.
            if (travelstop) {
                breakStart = MCP.currentTime;
                Debug.Log("TimeController STOP travel stopped event");
                MCP.lockMovementScene = true;
                Debug.LogWarning("Journey stopped, " + journey.breakReason + ", perc " + journey.percOnRoute * 100 + ", cspeed " + journey.travelSpeed);
                mapmode = "pause";
                if (journey.breakReason == "camp_suggest") {
                    Dialog.show("maptext_rest_suggested", string.Empty, "maptext_rest_hl", new string[] { "text_yes", "text_no" },
                        handleChoiceCamp);
                } else if (journey.breakReason == "camp_force") {
                    // Any answer to the forced-rest dialog makes camp.
                    Dialog.show("maptext_rest_forced", string.Empty, "maptext_rest_hl", delegate(int resid) {
                        makeNatureCamp();
                    }); 
                } else if (journey.breakReason == "arrival") {
                    mapmode = "arrival";
                    arrival();
                } else if (journey.breakReason == "event") {
                    handleEvent(journey.currentevent);
                } else if (journey.breakReason == "userbreak") {
                    makeNatureCamp();
                }
            }
        } catch (Exception e) {
            Debug.LogError("Problem in travel(): " + e.ToString());
        }
    }

    public void endPause() {
        // Answer 1 turns the journey around and clears the drawn trail; either answer resumes
        // travel.
        Dialog.show("maptext_ask_continue", string.Empty, string.Empty, new string[] { "maptext_resp_continue", "maptext_resp_turnaround" }, 
        delegate(int resid) {
            if (resid == 1) {
                MCP.cp.journey.turnAround();
                mv.clearTrail();
            }
            startMoving( );
        }); 
    }

    private void startMoving(string type = null) {
        // Without a type, the mode follows the route: a land route gives movingLand, and any other
        // type gives movingSea.
        mapmode = "moving" + (type ?? (journey.route.type == RouteType.land ? "Land" : "Sea"));
        // The argument is true only when MCP.currentTime has moved past breakStart.
        journey.continueJourney(breakStart < MCP.currentTime); 
        Debug.Log("TimeController GO startMoving");
        MCP.lockMovementScene = false;
    }

    private void internalCloseMap() {
        // Dropping the path index makes the next map view build its own.
        resetMapController();
        if (mv != null)
            mv.close();
    }

    public void arrival() {
        Debug.Log("TimeController STOP arrival");
        MCP.lockMovementScene = true;
        mapmode = "close";
        // The map is closed before the destination named in journey.breakDetail is loaded.
        internalCloseMap();
        MCP.mInst.closeMap(false);
        MCP.mInst.LoadLocation(journey.breakDetail);
    }

    public void showDialogue(string name) {
        // The time queue is held while the dialog runs. Afterwards, travel resumes unless the
        // dialog ended with stopjourney, and the hold is released only if time is not advancing.
        TimeController.holdQueue = true;
        GeneralDialog gd = new GeneralDialog(name, MCP.cp.ap, delegate(string act) {
            if (act != "stopjourney")
                startMoving(journey.route.type == RouteType.land ? "Land" : "Sea");
            if (!TimeController.advancingTime) TimeController.holdQueue = false;
        }, MCP.mInst.currentLocation);
        gd.start("1");
    }

    private void askSearouteInfo() {
        string route = currentRoad.name;
        // dest is whichever end of the path is not location.
        string dest = currentPath.townFrom;
        if (currentPath.townFrom == location) dest = currentPath.townTo;
        CraftyLocalization cl = CraftyLocalization.instance;
        Confirmbox.askNormal(cl.Get("hafen_0", cl.Get(dest + "_0"), h.getShipType(route), h.getShipName(route), cl.GetPrice(h.getShipCost(route)), h.getShipTime(route)), 
          delegate(bool ok) {
              if (ok) {
                  try {
                      // If booking throws, its message is shown and no journey starts. On success,
                      // selectTown runs again with final set so the journey begins.
                      h.bookPassage(route);
                      selectTown(dest, true);
                  } catch (RPGException e) {
                      Messagebox.showWarn(e.Message);
                  }
              }
          });
    }

    private void handleChoiceCamp(int resid) {
        // Answer 0 camps, counting the break from now; any other answer resumes travel.
        if (resid == 0) {
            // try to camp
            breakStart = MCP.currentTime;
            makeNatureCamp();
        } else {
            startMoving();
        }
    }
    private List<string> getAdditionals(RouteEvent re, string exclude) {
        List<string> additionals = new List<string>();
        CraftyLocalization cl = CraftyLocalization.instance;
        // Each of rest, hunt and herb with a positive modifier adds its localized text, in that
        // order, unless excluded. For example, a herb event with rest 2 and hunt 0 gets only the
        // rest text.
        if (exclude != "rest" && re.modifiers.ContainsKey("rest") && re.modifiers["rest"]>0) {
            additionals.Add(cl.Get("feature_42"));
        }
        if (exclude != "hunt" && re.modifiers.ContainsKey("hunt") && re.modifiers["hunt"] > 0) {
            additionals.Add(cl.Get("feature_46"));
        }
        if (exclude != "herb" && re.modifiers.ContainsKey("herb") && re.modifiers["herb"] > 0) {
            additionals.Add(cl.Get("feature_45"));
        }
        return additionals;
    }

    private void handleEvent(RouteEvent ev) {
        // A missing event does not halt travel; the journey just resumes.
        if (ev == null) {
            Debug.LogWarning("MapController: journey says breakreason event, but event is null");
            startMoving();
            return;
        }
        Debug.Log("HandleEvent: " + ev.type+", "+ev.hint+", "+ev.route+", "+ev.script);
        Party cp = MCP.cp;
        CraftyLocalization cl = CraftyLocalization.instance;
        // The type checks are separate ifs; a type matching none of them shows nothing and leaves
        // travel paused.
        if (ev.type == "herb") {
            // The event id picks one of five texts, feature_3 to feature_7. For example, id 12
            // gives 12 % 5 + 3 = 5, so feature_5.
            string feature = cl.Get(String.Format("feature_{0}", (ev.id % 5) + 3));
            List<string> additionals = getAdditionals(ev, "herb");
            string additext = additionals.Count > 0 ? " " + KGFUtility.JoinToString(additionals, " ") : string.Empty;
            Dialog.show(cl.Get("feature_0", feature, cp.ap.character[0].shortname) + additext,
                                string.Empty, string.Empty, new string[] { "feature_1", "feature_2" },
                                handleChoiceCamp);
        }
        if (ev.type == "hunt") {
            Debug.Log("executing Hunt Dialog");
            // Hunt texts run from feature_16 to feature_20 and are formatted with the first
            // character's name directly, while herb and rest wrap their text in another template.
            string feature = String.Format("feature_{0}", (ev.id % 5) + 16);
            List<string> additionals = getAdditionals(ev, "hunt");
            string additext = additionals.Count > 0 ? " " + KGFUtility.JoinToString(additionals, " ") : string.Empty;
            Dialog.show(cl.Get(feature, cp.ap.character[0].shortname)+ additext,
                                string.Empty, string.Empty, new string[] { "feature_21", "feature_22" },
                                handleChoiceCamp);

        }
        if (ev.type == "rest") {
            // Rest texts run from feature_11 to feature_15.
            string feature = cl.Get(String.Format("feature_{0}", (ev.id % 5) + 11));
            List<string> additionals = getAdditionals(ev, "rest");
            string additext = additionals.Count > 0 ? " " + KGFUtility.JoinToString(additionals, " ") : string.Empty;
            Dialog.show(cl.Get("feature_8", feature, cp.ap.character[0].shortname) + additext,
                                string.Empty, string.Empty, new string[] { "feature_9", "feature_10" },
                                handleChoiceCamp);
        }
        if (ev.type == "hostel") {
            Dialog.show(cl.Get("feature_23"), string.Empty, string.Empty, new string[] { "feature_21", "feature_22" }, 
                    delegate(int resid) {
                        if (resid == 0) {
                            MCP.ActivateInsideSceneNoco("hostel", this.gameObject);
                            MCP.mInst.setActiveUI(MCP.UIType.main);
                        } else {
                            startMoving();
                        }
			    }); 
        }
        if (ev.type == "event") {
            try {
                // The script runs in the map view's JavaScript engine. A script error is logged
                // and travel stays paused, while other exceptions reach the catch in travel.
                mv.engine.Execute(ev.script);
                startMoving();
            } catch (JavaScriptException e) {
                MCP.LogError("Failed executing Event Javascript (" + e.Message + "):\n"+ev.script+" of "+ev.route+" ["+ev.posperc*100+"]");
            }
        }
    }

    public Dictionary<string,int> getModifiers() {
        // Without a journey or a current event, a new empty dictionary is returned, so callers
        // need no null check.
        if (journey != null && journey.currentevent != null)
            return journey.currentevent.modifiers;
        return new Dictionary<string, int>();
    }

    public string getHostelname() {
        // Needs a current journey with a current event, as there is while a hostel event is
        // handled.
        return journey.currentevent.script;
    }

    public void resetMapController() {
        pathbyname = null;
    }
}
