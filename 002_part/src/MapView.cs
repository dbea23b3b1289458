/*
 * Runs the travel map: a camera that pans and zooms over a clamped area, flies in to a clicked
 * town, and shows a journey figure moving along the current route spline. Without a game in
 * MCP.mInst, Start builds its own controller, UI root and localization so the map works alone;
 * otherwise it takes the campaign and map state from MCP. Most behaviour branches on mapmode: in
 * "directfly", selectTown starts a two-phase camera flight that Update drives until the controller
 * takes over, while other modes hand the selection straight to the controller.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using PRIVIVAN.Model;

using System.Xml.Serialization;

public class MapView : LocationView {

	public Camera mapCam;
    public string currentLocation;
    public MapController mc;

  /// <summary>
  /// Empty means no town is picked. selectTownDirectfly sets it, which switches Update to the
  /// flight handler while mapmode is "directfly"; open clears it again.
  /// </summary>
  public string seltown { get; private set; }
  /// <summary>
  /// Falls back to "directfly" when there is no controller. The standalone setup in Start creates
  /// one with an empty mode, which highlightRoads treats like "directfly".
  /// </summary>
  public string mapmode
  {
    get {
      if (mc != null)
        return mc.mapmode;

      return "directfly";
    }
  }

  public Vector3 lastmovement { get; private set; }

	/// <summary>
	/// OnScroll keeps this in 0..1: 0 gives camera height 700 and a zero-size clamp area, 1 gives
	/// minHeight and the full clampRectangle; it also scales drag speed.
	/// </summary>
	public float zoomLevel=0;
    public Vector3 camOrigin=new Vector3(22,700,311);
    public Vector3 camTarget;

    public float dragZoomFactor = 5;
    public float minHeight = 250;

    public MapPathView[] mappaths;

    public Rect clampRectangle = new Rect(-326, 51, 649, 509);
    public MapState ms;

    public GameObject landChar;
    public GameObject seaChar;

    Transform camt;
    Quaternion lookdown;
    Vector3 offTownPosition;
    float moveDelay;

    /// <summary>
    /// timetoreach holds an absolute realtimeSinceStartup deadline and is reset to 0 when a flight
    /// ends, so this is true only during a direct flight.
    /// </summary>
    public bool animating { get { return timetoreach > 0; } }

    Vector3 waypoint;
    Vector3 targetwp;
    Vector3 target;
    bool tgtWaypoint;

    float timetoreach;
    float startedat;
    Transform dispChar;

    public Rect clampCurrent;

    Journey journey;
    GUIText dbgtext;
    public GameObject dbgTooltip;

    /// <summary>
    /// Shrinks clampRectangle around its centre by zoomLevel. Example at 0.5: centre (-1.5, 305.5),
    /// size 324.5 by 254.5, so x runs from -163.75 to 160.75. At zoom 0 the rect collapses onto
    /// camOrigin's x and z, which pins the camera there.
    /// </summary>
    Rect getClampRect() {
      if (zoomLevel > 0)
        return new Rect(
            clampRectangle.center.x - clampRectangle.width * zoomLevel * 0.5f, 
            clampRectangle.center.y - clampRectangle.height * zoomLevel * 0.5f,
            clampRectangle.width * zoomLevel, 
            clampRectangle.height * zoomLevel);
      else
        return new Rect(camOrigin.x, camOrigin.z, 0, 0);
    }

	// Use this for initialization
	void Start () {
        intname = "map";
        seltown = string.Empty;

        camt = mapCam.transform;
        clampCurrent = getClampRect();

        camTarget = new Vector3(camOrigin.x, camOrigin.y, camOrigin.z);

        lookdown = Quaternion.identity;
        lookdown.eulerAngles = new Vector3(90, 0, 0); 

        offTownPosition = new Vector3(-40, 20, -40);

        // With no running game, Start builds a standalone map: its own MapController in empty
        // mode, a UI root under the map camera, the "data/de" localization, a debug text and the
        // loaded travel routes.
        if (MCP.mInst == null)
        {
            mc = gameObject.AddComponent<MapController>();
            mc.mv = this;
            mc.mapmode = string.Empty;
            
            GameObject nuiRoot = NGUITools.AddChild(mapCam.gameObject, new GameObject());
            nuiRoot.AddComponent<UIRoot>();
            nuiRoot.AddComponent<UIPanel>();

            CraftyLocalization l = nuiRoot.AddComponent<CraftyLocalization>();
            l.Load("data/de");

            mapCam.GetComponent<UICamera>().tooltipDelay = 0.1f;
            // The UI root sits 4 units in front of the camera on the "User Interface" layer, and
            // the tooltip prefab is added under it.
            nuiRoot.transform.localPosition = new Vector3(0, 0, 4);
            nuiRoot.layer = LayerMask.NameToLayer("User Interface");

            NGUITools.AddChild(nuiRoot, dbgTooltip);

            // Created only here; highlightRoads writes to it when mapmode is empty, which is the
            // mode this branch sets.
            dbgtext = mapCam.gameObject.AddComponent<GUIText>();
            TravelRoute.load();
        } else
        {
            // probably INSIDE GAME
            InitEngine();
            cp = MCP.cp;
            ms = cp.mapstate;
        }
	}

    void OnEnable()
    {
        // Coroutines stop when the object is disabled, so the one-second description refresh is
        // restarted here whenever a journey exists.
        if (journey != null)
            StartCoroutine(updateSituation());
    }

    /// <summary>
    /// Plans a two-phase flight using the horizontal direction from camera to town. Example: camera
    /// at (0,700,0) and town at (100,0,0) give direction (1,0,0), waypoint (-50,-15,0) on the
    /// camera's side, end point (70,5,0) and look point (100,8,0). Phase one has a 5 second budget.
    /// </summary>
    void selectTownDirectfly(MapTownView mtv) {
        // Direction
        Vector3 towncenter = mtv.transform.localPosition - camt.localPosition;
        towncenter.y = 0;

        waypoint = mtv.transform.localPosition + towncenter.normalized * -150 + Vector3.up * -15;
        targetwp = mtv.transform.localPosition + towncenter.normalized * -30 + Vector3.up * 5;
        tgtWaypoint = true;
        startedat = Time.realtimeSinceStartup;

        timetoreach = Time.realtimeSinceStartup + 5.0f;
        target = mtv.transform.localPosition + Vector3.up * 8f;

        mtv.flyText.transform.LookAt(waypoint);
        Vector3 rot = mtv.flyText.transform.localRotation.eulerAngles;
        rot.y += 180; //Because the text on the rear side is not seen
        Quaternion flytextquat = Quaternion.identity; flytextquat.eulerAngles = rot;
        mtv.flyText.transform.localRotation = flytextquat;
        mtv.flyText.text = mtv.townname;
        mtv.flyText.renderer.material.color = new Color(0,0.2f,0.2f, 0);

        TweenColor.Begin(mtv.flyText.gameObject, 2.0f, Color.white);

        seltown = mtv.intname;
    }

    public void selectTown(MapTownView mtv)
    {
        // Other modes skip the flight and pass the town name straight to the controller.
        if (mapmode == "directfly")
        {
            selectTownDirectfly(mtv);
        }
        else
        {
            mc.selectTown(mtv.intname, false);
        }
    }

    /// <summary>
    /// clearTrail runs before placeCharacter because StartCoroutine executes up to its first yield
    /// at once, so the trail is zeroed before the figure jumps to its route position.
    /// </summary>
    public void beginJourney(Journey j, bool land = true)
    {
        if (land)
        {
            this.landChar.SetActive(true);
            dispChar = this.landChar.transform;
        }
        else
        {
            this.seaChar.SetActive(true);
            dispChar = seaChar.transform;
        }

        journey = j;

        clearTrail();

        placeCharacter(dispChar);

        StartCoroutine(updateSituation());
    }

    public void clearTrail()
    {
        if (dispChar != null)
            StartCoroutine(clearTrailCo(dispChar));
    }

    /// <summary>
    /// Setting time to 0 drops the drawn trail. After two end-of-frame waits, 1e9 seconds lets new
    /// points stay in effect without expiring. A character without a TrailRenderer child is left
    /// alone.
    /// </summary>
    IEnumerator clearTrailCo(Transform character)
    {
        TrailRenderer tr = character.GetComponentInChildren<TrailRenderer>();
        if (tr == null)
            yield break;

        tr.time = 0.0f;
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        tr.time = 1e9f;
    }

    /// <summary>
    /// Builds the label from the localized movement type, an optional forced-march note, the
    /// weather and a temperature description for MCP.cTime.timeFraction, joined with commas. It
    /// needs journey and MCP.cp to be set.
    /// </summary>
    void updateDescriptionText()
    {
      CraftyLocalization l = CraftyLocalization.instance;
      WeatherForecast wf = MCP.cp.weather;
      List<string> desc = new List<string>();

      desc.Add(l.Get(journey.getMovementType()));
      if (journey.forcedmarch)
        desc.Add(l.Get("maptext_forcedmarch"));
      desc.Add(l.Get(wf.getWeatherDesc()));
      int temp = wf.getTemp(MCP.cTime.timeFraction);
      desc.Add(l.Get(wf.getTempDesc(temp)));

      MCP.mInst.locationLabel.text = KGFUtility.JoinToString(desc, ", ");
    }

    /// <summary>
    /// Never ends by itself; it runs until the object is disabled or its coroutines are stopped.
    /// </summary>
    IEnumerator updateSituation()
    {
      while (true)
      {
        updateDescriptionText();
        yield return new WaitForSeconds(1);
      }
      
    }

    public void updateJourneyPos()
    {
        placeCharacter(dispChar);
    }

    /// <summary>
    /// Places t at the clamped route fraction and aims it at a point 0.01 ahead in travelDir. Near
    /// an end that point would leave 0..1, so the direction of the route's last 0.01 toward that
    /// end is doubled and added instead. Example: travelDir 1 at 0.995 gives 1.005, so target is
    /// pos + 2*(point(1) - point(0.99)).
    /// </summary>
    private void placeCharacter(Transform t)
    {
        Vector3 pos = currentSpline.getPointOnPath(Mathf.Clamp01(journey.percOnRoute));
        float delta = 0.01f * journey.travelDir;

        Vector3 target;
        if (journey.percOnRoute + delta <= 0 || journey.percOnRoute + delta >= 1)
        {
            // the other way around, hard to tell the difference :]
            float routeEnd = (journey.travelDir == 1) ? 1 : 0;
            Vector3 p1 = currentSpline.getPointOnPath(routeEnd - delta);
            Vector3 p2 = currentSpline.getPointOnPath(routeEnd);
            target = pos + ((p2 - p1) * 2);
        } else
            target = currentSpline.getPointOnPath(journey.percOnRoute + delta);

        // Points from the look target back to the figure, that is, against the direction of
        // travel.
        lastmovement = pos - target;
        t.localPosition = pos;
        t.LookAt(target);
        Debug.DrawRay(pos, (target - pos) * 20, Color.green);
    }

    /// <summary>
    /// Read from the controller's current path, so placeCharacter needs mc.currentPath to be set.
    /// </summary>
    public MapPathSpline currentSpline { get { return mc.currentPath.spline; } } 
    public StrudeMeshCreate currentRoad { get { return mc.currentRoad; } }
    
    public void close()
    {
			mapCam.gameObject.SetActive(false);
    }

    /// <summary>
    /// Resets the view each time the map is shown: both travel figures are hidden, the ambient
    /// light is set and fog is turned off.
    /// </summary>
    public void open()
    {
        mapCam.gameObject.SetActive(true);
        this.landChar.SetActive(false);
        this.seaChar.SetActive(false);

        seltown = string.Empty;

        RenderSettings.ambientLight = new Color(0.22f, 0.22f, 0.22f);
        RenderSettings.fog = false;

        // If the current town's view object exists, the camera starts beside it looking at it and
        // waits one second before easing back toward camTarget.
        GameObject town = GameObject.Find("tv_" + currentLocation);
        if (town != null)
        {
            town.GetComponent<MapTownView>().selected = true;
            camt.localPosition = town.transform.localPosition + offTownPosition;
            camt.LookAt(town.transform.localPosition);
            moveDelay = 1.0f;
        } else
            moveDelay = 0;

        // Marks the current town's reachable destinations: sea targets in "searoutes" mode, land
        // targets otherwise.
        highlightDestinations(currentLocation, mapmode == "searoutes", true);
    }

    /// <summary>
    /// Phase one moves toward waypoint until within 50 units, then phase two gets 2 seconds to move
    /// toward targetwp while looking at target. The lerp factor grows with time: 3 s in,
    /// smoothening is 0.1, so at 60 fps each frame closes about 11.7% of the gap. If the 5 s run
    /// out first, the flight ends in phase one. Once timetoreach is 0, the selection is passed to
    /// the controller.
    /// </summary>
    void handleDirectFlyUpdate() {
        if (seltown != string.Empty)
        {
            if (timetoreach != 0)
            {
                float smoothening;
                Quaternion q; Vector3 tgtpos;
                Vector3 look;

                if (tgtWaypoint)
                {
                    tgtpos = waypoint;
                    look = waypoint - camt.localPosition;
                    q = Quaternion.identity;

                    if (look.magnitude < 50)
                    {
                        tgtWaypoint = false;

                        startedat = Time.realtimeSinceStartup;
                        timetoreach = Time.realtimeSinceStartup + 2.0f;
                    }
                }
                else
                {
                    tgtpos = targetwp;
                    look = target - camt.localPosition;
                    q = Quaternion.identity;
                }

                q.SetLookRotation(look);

                smoothening = (Time.realtimeSinceStartup - startedat) / 30.0f;

                camt.localRotation = Quaternion.Slerp(camt.localRotation, q, Time.deltaTime * 3);
                camt.localPosition = Vector3.Lerp(camt.localPosition, tgtpos, Time.deltaTime + smoothening);

                if (timetoreach < Time.realtimeSinceStartup)
                {
                    timetoreach = 0;
                }
            }
            else
                if (mc != null)
                    mc.selectTown(seltown, false);
        }
    }

    void handleStandardCamUpdate()
    {
        // moveDelay, set by open, holds the camera on the town view before it starts moving.
        if (moveDelay > 0) {
            moveDelay -= Time.deltaTime;
            return;
        }

        Vector3 pos = camt.localPosition;

        // Each axis closes a Time.deltaTime fraction of the gap per frame, so the camera slows as
        // it nears camTarget.
        pos.x = Mathf.Lerp(pos.x, camTarget.x, Time.deltaTime);
        pos.y = Mathf.Lerp(pos.y, camTarget.y, Time.deltaTime);
        pos.z = Mathf.Lerp(pos.z, camTarget.z, Time.deltaTime);

        camt.localPosition = pos;

        if (camt.localRotation != lookdown)
            camt.localRotation = Quaternion.Slerp(camt.localRotation, lookdown, Time.deltaTime);
    }

	// Update is called once per frame
	public void Update () {
        // just update
        if (seltown == string.Empty || mapmode != "directfly")
            handleStandardCamUpdate();
        else if (mapmode == "directfly")
            handleDirectFlyUpdate();
	}

    /// <summary>
    /// Ignored during a direct flight. Example: zoomLevel 0.5 with minHeight 250 gives a target
    /// height of 475; the new clamp area is then applied to the target's x and z.
    /// </summary>
    public void OnScroll(float delta)
    {
        if (seltown == string.Empty || mapmode != "directfly")
        {
            zoomLevel += delta;
            zoomLevel = Mathf.Clamp(zoomLevel, 0, 1);

            this.camTarget.y = Mathf.Lerp(700, minHeight, zoomLevel);

            clampCurrent = getClampRect();

            // make sure we are inside
            camTarget.x = Mathf.Clamp(camTarget.x, clampCurrent.x, clampCurrent.xMax);
            camTarget.z = Mathf.Clamp(camTarget.z, clampCurrent.y, clampCurrent.yMax);
        }
    }

    /// <summary>
    /// Moves the target against the drag, scaled by zoomLevel, so dragging does nothing at zoom 0.
    /// x and z go to the camera at once while height keeps easing in Update. The target is clamped
    /// to clampCurrent as last set by Start or OnScroll.
    /// </summary>
    public void OnDrag(Vector2 delta) {
        if (seltown == string.Empty || mapmode != "directfly")
        {
            camTarget.x += -delta.x * zoomLevel * dragZoomFactor;
            camTarget.z += -delta.y * zoomLevel * dragZoomFactor;

            camTarget.x = Mathf.Clamp(camTarget.x, clampCurrent.x, clampCurrent.xMax);
            camTarget.z = Mathf.Clamp(camTarget.z, clampCurrent.y, clampCurrent.yMax);

            Vector3 pos = camt.localPosition;
            pos.x = camTarget.x;
            pos.z = camTarget.z;

            camt.localPosition = pos;
        }
    }

    /// <summary>
    /// Special Submenu, not Common
    /// </summary>
    /// <param name="active"></param>
    override public void activateInsideScene(bool active)
    {
        // The map is hidden while an inside scene is active; when that scene is left, a "pause"
        // mode is ended through the controller.
        gameObject.SetActive(!active);

        if (!active && mc.mapmode == "pause")
            mc.endPause();
    }

    public override void setMenu() {
        MCP.mInst.setActiveUI(MCP.UIType.travelmap);
    }

    public void highlightRoads(string town, bool isIn) {
      // In "directfly" or empty mode every route from the town is shown, land in blue and sea in
      // red. In "landroutes" or "searoutes" only routes touching currentLocation are lit, in red.
      // Leaving the town hides all of them.
      if (mapmode == "directfly" || mapmode == string.Empty) {
        MapPathView[] land = mc.getDestinationsMPV(town, false);
        MapPathView[] sea = mc.getDestinationsMPV(town, true);

        if (isIn) {
          foreach (MapPathView mpv in land) {
            mpv.GetComponent<MeshRenderer>().enabled = true;
            mpv.GetComponent<HighlightableObject>().ConstantOn(Color.blue);
          }
          foreach (MapPathView mpv in sea) {
            mpv.GetComponent<MeshRenderer>().enabled = true;
            mpv.GetComponent<HighlightableObject>().ConstantOn(Color.red);
          } 
        } else {
          foreach (MapPathView mpv in land) {
            mpv.GetComponent<MeshRenderer>().enabled = false;
            mpv.GetComponent<HighlightableObject>().Off();
          }
          foreach (MapPathView mpv in sea) {
            mpv.GetComponent<MeshRenderer>().enabled = false;
            mpv.GetComponent<HighlightableObject>().Off();
          } 
        }

        if (mapmode == string.Empty)
          dbgtext.text = CraftyLocalization.Loca(town + "_0");
      } else if (mapmode == "landroutes") {
        // getDestinationsMPV is called with false here and with true in the sea branch, as above.
        MapPathView[] land = mc.getDestinationsMPV(town, false);

        if (isIn) {
          foreach (MapPathView mpv in land) {
            if (mpv.townFrom == currentLocation || mpv.townTo == currentLocation) {
              mpv.GetComponent<MeshRenderer>().enabled = true;
              mpv.GetComponent<HighlightableObject>().ConstantOn(Color.red);
            }
          } 
        } else {
          foreach (MapPathView mpv in land) {
            mpv.GetComponent<MeshRenderer>().enabled = false;
            mpv.GetComponent<HighlightableObject>().Off();
          }
        }
      } else if (mapmode == "searoutes") {
        MapPathView[] sea = mc.getDestinationsMPV(town, true);
        if (isIn) {
          foreach (MapPathView mpv in sea) {
            if (mpv.townFrom == currentLocation || mpv.townTo == currentLocation) {
              mpv.GetComponent<MeshRenderer>().enabled = true;
              mpv.GetComponent<HighlightableObject>().ConstantOn(Color.red);
            }
          }
        } else {
          foreach (MapPathView mpv in sea) {
            mpv.GetComponent<MeshRenderer>().enabled = false;
            mpv.GetComponent<HighlightableObject>().Off();
          }
        }
      }

    }

    /// <summary>
    /// The destination is whichever end of each route is not the given town, and only the first
    /// town view with that name is marked. With dohl false both setters clear the same flag.
    /// </summary>
    public void highlightDestinations(string town, bool searoutes = false, bool dohl = true) {
      MapPathView[] paths = mc.getDestinationsMPV(town, searoutes);
      MapTownView[] towns = GetComponentsInChildren<MapTownView>();

      foreach (MapPathView p in paths) {
        string destination = (p.townFrom == town ? p.townTo : p.townFrom);

        if (dohl) {
          foreach (MapTownView t in towns) {
            if (t.intname == destination) {
              if (searoutes)
                t.seatarget = true; 
              else
                t.landtarget = true;

              break;
            }
          }
        } else {
          foreach (MapTownView t in towns) {
            if (t.intname == destination) {
              t.seatarget = false;
              t.landtarget = false;
              break;
            }
          }
        }

      }
    }

    /// <summary>
    /// val is divided by 24 before advancing time, so 6 becomes 0.25. passName is not used, and the
    /// controller is told once advanceTime invokes the callback.
    /// </summary>
    override public void passTime(string passName, double val)
    {
      TimeController.advanceTime(((float)val) / 24f, delegate
      {
        mc.passTimeDone();
        return;
      });
    }

    /// <summary>
    /// Inserts or overwrites the entry; ms is assigned only in Start's in-game branch.
    /// </summary>
    override public void setSpecialState(string valname, string val)
    {
      if (ms.specialstate.ContainsKey(valname))
        ms.specialstate[valname] = val;
      else
        ms.specialstate.Add(valname, val);
    }

    public override void setJourneyState(Jurassic.Library.ObjectInstance param)
    {
        base.setJourneyState(param);
    }

    /// <summary>
    /// Names containing a dot go to getGlobalSpecialState; unknown local names return an empty
    /// string.
    /// </summary>
    public override string getSpecialState(string valname)
    {
        if (valname.Contains("."))  // if dot is included search global state too
            return getGlobalSpecialState(valname);

        if (ms.specialstate.ContainsKey(valname))
            return ms.specialstate[valname];

        return string.Empty;
    }

    /// <summary>
    /// Refreshes the label at once instead of waiting for the next one-second tick.
    /// </summary>
    public void setForcedMarch(bool doenable)
    {
      journey.forcedmarch = doenable;
      updateDescriptionText();
    }

    public void userBreak()
    {
      journey.userBreak();
    }

    public void turnAround()
    {
      journey.turnAround();
    }

    public void askPause()
    {
      CraftyLocalization l = CraftyLocalization.instance;

      // Response 0 (continue) goes on as before, 1 turns the party around and wipes the trail,
      // and 2 makes camp.
      Dialog.show(l.Get("maptext_pause_ask", l.Get(journey.from + "_0"), l.Get(journey.to + "_0")), "", "maptext_pause", new string[] 
      { 
        "maptext_resp_continue",
        "maptext_resp_turnaround",
        "maptext_resp_camp"
      }, 
      delegate(int resid)
      {
        if (resid == 1) {
          turnAround();
          clearTrail();
        }
        if (resid == 2)
          userBreak();
      });
    }

    #region overrides / dialogue
    /// <summary>
    /// cbname is not used; the dialogue is opened through the controller by name.
    /// </summary>
    public override void startDialogueCallback(string name, string cbname)
    {
      mc.showDialogue(name);
    }
    #endregion
}
