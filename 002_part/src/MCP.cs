using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using PRIVIVAN;
using PRIVIVAN.Model;

/// <summary>
/// Master control of the game scene: holds the party and the time, loads the data, towns, dungeons
/// and the travel map, hands buildings to their inside-scene controllers, builds the menu bar and
/// saves and loads games. The single instance is mInst, set in Awake.
/// </summary>
public class MCP : MonoBehaviour {

	public enum UIType {
		main,
		travelmap,
		combat
	}

	public delegate void Callback();

	public static MCP mInst;

	/// <summary>
	/// The current party; the model reaches it through MCPIF.cp.
	/// </summary>
	public static Party cp;

	/// <summary>
	/// Set once a party is loaded and standing in its location.
	/// </summary>
	public static bool partyReady;

	private static bool _lockMovement;

	/// <summary>
	/// Blocks walking while a dialog or box is open or a game loads; an open loot window holds it
	/// until the window is closed (LootController.closeLoot), whatever box closed meanwhile.
	/// </summary>
	public static bool lockMovement {
		get { return _lockMovement || LootController.isOpen; }
		set { _lockMovement = value; }
	}

	private static bool _lockScene;

	/// <summary>
	/// Blocks walking and stops the game time while a scene (inside scene, map choice, loading)
	/// is in front.
	/// </summary>
	public static bool lockMovementScene {
		get { return _lockScene; }
		set {
			_lockScene = value;
			TimeController.timePaused = value;
		}
	}

	/// <summary>
	/// Debug mode, on in the editor: the console's cheats, no battles, checks that succeed.
	/// </summary>
	public static bool isDebugMode = Application.isEditor;

	public static float currentTime { get { return cp.currentTime; } }

	public static PRIVIVANTime cTime { get { return cp.ctime; } }

	public static bool canMove { get { return partyReady && cp.ap.canMove; } }

	public BattleController battle;
	public MapController map;
	public KGFMapSystem mapsys;

	/// <summary>
	/// The walking party (CraftyInputController, CharacterMotor) and its camera.
	/// </summary>
	public GameObject currentParty;
	public GameObject partycam;

	public UILabel locationLabel;
	public UILabel devInfoLabel;

	/// <summary>
	/// The interface of the town or dungeon, of the travel map and of a battle; one is shown.
	/// </summary>
	public GameObject uiMain;
	public GameObject uiTravelmap;
	public GameObject uiCombat;

	/// <summary>
	/// The menu bar: setMenu puts one button made from menuButtonPrefab in it per entry.
	/// </summary>
	public GameObject menuBar;
	public CraftyMenuButton menuButtonPrefab;
	public float menuButtonSpacing = 70f;

	/// <summary>
	/// A town is a copy of townPrefab with one building per entry of its town file: signposts and
	/// harbours from signpostPrefab, temples from templePrefab, all others from buildingPrefab.
	/// </summary>
	public TownView townPrefab;
	public BuildingData buildingPrefab;
	public Signpost signpostPrefab;
	public Temple templePrefab;

	/// <summary>
	/// Holds the inside scenes (tavern, temple, rest_nature...), each a child named as the scene.
	/// </summary>
	public Transform insideScenes;

	public Color questColor = new Color(1f, 0.8f, 0f);

	public LocationView currentLocation;
	public InsideSceneController currentControl;

	/// <summary>
	/// The place has a minimap (town or dungeon); off on the travel map.
	/// </summary>
	public bool mapActive;
	public string loadGameName = string.Empty;

	private List<CraftyMenuButton> menuButtons = new List<CraftyMenuButton>();
	private LocationView townBeforeMap;
	private bool mapOpen;
	private string lastTown = string.Empty;
	private TriggerType arriveAt = TriggerType.wegweiser;
	private bool partyDeathShown;
	private bool boxWasOpen;
	private static float nextMoveWarning;

	public Transform currentPartyTrans { get { return currentParty.transform; } }

	void Awake() {
		mInst = this;
		cp = null;
		partyReady = false;
		// Nobody walks before the game is loaded.
		lockMovement = true;
		_lockScene = true;
		MCPIF.getCurrentTime = delegate { return currentTime; };
		MCPIF.getCurrentParty = delegate { return cp; };
		MCPIF.logMessageCB = Log;
		MCPIF.logWarningCB = LogWarning;
		MCPIF.logErrorCB = LogError;
		MCPIF.logDiceCB = LogDiceroll;
		MCPIF.loadCharpicTextureCB = loadCharpicTexture;
		MCPIF.checkPartyDeath = checkPartyDeath;
	}

	/// <summary>
	/// A save path left by the main menu in the LoadGameComm object is loaded; without one a new
	/// game starts from Data/start.privivan1save.
	/// </summary>
	void Start() {
		loadstuff();
		string path = string.Empty;
		GameObject comm = GameObject.FindGameObjectWithTag("LoadGameComm");
		if (comm != null) {
			path = comm.GetComponent<LoadGameComm>().gamepath;
			Destroy(comm);
		}
		if (!string.IsNullOrEmpty(path)) {
			loadGameName = Path.GetFileNameWithoutExtension(path);
			StartCoroutine(loadGame(readParty(path), false));
		} else {
			loadGameName = string.Empty;
			StartCoroutine(loadGame(readParty(GlobalSettings.DataFilePath("start.privivan1save")), true));
		}
	}

	/// <summary>
	/// Escape opens the pause menu unless a window or box was open; Escape closes that one.
	/// </summary>
	void Update() {
		if (Input.GetKeyDown(KeyCode.Escape) && partyReady && !boxWasOpen)
			PauseMenu.show();
	}

	void LateUpdate() {
		boxWasOpen = lockMovement || (WindowManager.current != null && WindowManager.current.topWindow != null);
	}

	void OnDestroy() {
		if (mInst == this)
			mInst = null;
	}

	#region Logging
	public static void Log(string text) {
		Debug.Log(text);
		toConsole(text);
	}

	public static void LogWarning(string text) {
		Debug.LogWarning(text);
		toConsole("[FFC000]" + text + "[-]");
	}

	public static void LogError(string text) {
		Debug.LogError(text);
		toConsole("[FF4040]" + text + "[-]");
	}

	public static void LogDiceroll(string text) {
		Debug.Log("Dice: " + text);
		toConsole("[A0A0FF]" + text + "[-]");
	}

	private static void toConsole(string text) {
		if (CraftyConsole.inst != null)
			CraftyConsole.inst.logConsole(text);
	}
	#endregion

	#region Data, save and load
	/// <summary>
	/// Reads every data file of the model and the dialogs; a file that fails is logged and the rest
	/// still load.
	/// </summary>
	public void loadstuff() {
		loadData("globalsettings", delegate { GlobalSettings.load(); });
		loadData("items", delegate { ItemDefinition.load(); });
		loadData("skills", delegate { SkillDefinition.load(); });
		loadData("effects", delegate { DurableEffect.load(); });
		loadData("classes", delegate { CharacterClass.load(); });
		loadData("monsters", delegate { NPCDefinition.load(); });
		loadData("fights", delegate { GlobalFight.load(); });
		loadData("sortiments", delegate { TraderData.load(); });
		loadData("wonders", delegate { WonderDefinition.load(); });
		loadData("buildingevents", delegate { BuildingEvent.load(); });
		loadData("quests", delegate { QuestDefinition.load(); });
		loadData("routes", delegate { TravelRoute.load(); });
		loadData("dialogs", delegate { GeneralDialog.load(); });
		loadData("random dialogs", delegate { RandomDialog.load(); });
	}

	private void loadData(string what, Callback load) {
		try {
			load();
		} catch (Exception e) {
			LogError("Failed loading " + what + ": " + e.Message);
		}
	}

	private Party readParty(string path) {
		using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read)) {
			XmlSerializer xs = new XmlSerializer(typeof(Party));
			return (Party)xs.Deserialize(fs);
		}
	}

	/// <summary>
	/// Saves the party to the savegame folder; an empty name saves under loadGameName, "auto" is
	/// the autosave.
	/// </summary>
	public void SaveGame(string name) {
		if (name == string.Empty)
			name = loadGameName;
		string path = GlobalSettings.SavegamePath + name + ".privivan1save";
		cp.doSave();
		XmlSerializer xs = new XmlSerializer(typeof(Party));
		using (FileStream fs = new FileStream(path, FileMode.Create, FileAccess.Write)) {
			xs.Serialize(fs, cp);
		}
		Log("Game saved to " + path);
	}

	public static void LoadGameStatic(Party p) {
		mInst.StartCoroutine(mInst.loadGame(p, false));
	}

	/// <summary>
	/// Replaces the running game by p: a saved party returns to its journey or to its location and
	/// position, a new one stands at the signpost of its town. An inside scene the party was in is
	/// entered again.
	/// </summary>
	private IEnumerator loadGame(Party p, bool newgame) {
		partyReady = false;
		lockMovement = true;
		lockMovementScene = true;
		if (cp != null && cp.bs != null)
			battle.endBattle(true);
		dropController();
		cp = p;
		cp.doLoad();
		cp.queststatechanged += questStateChanged;
		if (newgame)
			cp.loadingComplete();
		partyDeathShown = false;
		// The scene's own objects (time, party bar, party markers) start in this frame.
		yield return null;
		TimeController.initTime(cp);
		DDCharacters dd = FindObjectOfType(typeof(DDCharacters)) as DDCharacters;
		dd.connectPartyToUI(cp);
		setVolumes();
		if (cp.journey != null) {
			LoadMapJourney(cp.journey, true);
		} else if (newgame) {
			yield return StartCoroutine(loadLocation(cp.ap.loc.dungeon, null));
		} else {
			yield return StartCoroutine(loadLocation(cp.ap.loc.dungeon, cp.ap.loc));
		}
		if (cp.ISactive != string.Empty) {
			GameObject house = null;
			foreach (BuildingData bd in currentLocation.GetComponentsInChildren<BuildingData>(true)) {
				if (cp.ISid != string.Empty && bd.ut1 == cp.ISid)
					house = bd.gameObject;
			}
			if (house == null && currentLocation is MapView)
				house = map.gameObject;
			ActivateInsideSceneNoco(cp.ISactive, house);
		}
		cp.loadingComplete();
		partyReady = true;
		lockMovement = false;
	}

	public static void ExitGame() {
		// The party object is kept across level loads, so it goes explicitly.
		Destroy(mInst.currentParty.transform.root.gameObject);
		Application.LoadLevel("menu");
	}

	public static void setVolumes() {
		float master = PlayerPrefs.GetInt("volume_master", 10) / 10f;
		if (MusicControl.mInst != null)
			MusicControl.volume = master * PlayerPrefs.GetInt("volume_music", 6) / 10f;
		if (VoiceoverSoundControl.i != null)
			VoiceoverSoundControl.i.setVolume(master * PlayerPrefs.GetInt("volume_sound", 10) / 10f);
	}
	#endregion

	#region Locations
	public void LoadLocation(string name) {
		StartCoroutine(loadLocation(name, null));
	}

	public void LoadLocation(LocationState ls) {
		StartCoroutine(loadLocation(ls.dungeon, ls));
	}

	/// <summary>
	/// "map" is the travel map (the running journey, else a free flight from the last town). A
	/// name with a prefab dungeon/&lt;name&gt; in Resources is a dungeon, any other a town read
	/// from Data/&lt;name&gt;.xml. Without a position the party enters a town at its signpost (at
	/// the harbour after a sea journey) and a dungeon at its origin.
	/// </summary>
	private IEnumerator loadLocation(string name, LocationState at) {
		if (name == "map") {
			if (cp.journey != null)
				LoadMapJourney(cp.journey, true);
			else if (lastTown != string.Empty)
				LoadMap(lastTown, "directfly");
			else
				LogError("No town to open the travel map at");
			yield break;
		}
		GameObject dungeonPrefab = Resources.Load("dungeon/" + name, typeof(GameObject)) as GameObject;
		string townfile = GlobalSettings.DataFilePath(name + ".xml");
		if (dungeonPrefab == null && !File.Exists(townfile)) {
			LogError("Location " + name + " not found");
			yield break;
		}
		partyReady = false;
		lockMovementScene = true;
		// The party waits until the place is ready.
		currentParty.SetActive(false);
		dropController();
		leaveMap();
		if (townBeforeMap != null)
			Destroy(townBeforeMap.gameObject);
		townBeforeMap = null;
		if (currentLocation != null && !(currentLocation is MapView))
			Destroy(currentLocation.gameObject);
		if (!cp.isLoading)
			cp.ap.setLocation(cp.ap.loc.coords, cp.ap.loc.rotation, name);
		if (dungeonPrefab != null) {
			DungeonView dv = (Instantiate(dungeonPrefab) as GameObject).GetComponent<DungeonView>();
			enterLocation(dv, name);
			// The dungeon's scripts start first.
			yield return null;
			DungeonState ds = cp.dungeonstate.ContainsKey(name) ? cp.dungeonstate[name] : null;
			dv.initDungeon(ref ds);
			cp.dungeonstate[name] = ds;
			if (at == null)
				at = new LocationState();
			placePlayerAt(at, true);
			locationReady("dungeon");
		} else {
			Towndefinition td = new Towndefinition();
			td.load(townfile);
			TownView tv = Instantiate(townPrefab) as TownView;
			foreach (Building b in td.bld.Values)
				addBuilding(tv, b);
			enterLocation(tv, name);
			lastTown = name;
			yield return null;
			tv.initState(cp.getTownState(name));
			tv.readTraders(TraderData.sortiment.DocumentElement);
			tv.initTemples();
			tv.UpdateMapIcons();
			if (!string.IsNullOrEmpty(td.script))
				tv.engine.Execute(td.script);
			if (at != null) {
				placePlayerAt(at, true);
			} else {
				Signpost start = null;
				foreach (Signpost s in tv.GetComponentsInChildren<Signpost>(true)) {
					if (start == null || (s.triggertyp == arriveAt && start.triggertyp != arriveAt))
						start = s;
				}
				arriveAt = TriggerType.wegweiser;
				LocationState ls = new LocationState();
				if (start != null) {
					ls.coords = start.getStartPos(false);
					ls.rotation = start.getStartRot();
				}
				placePlayerAt(ls, true);
			}
			(FindObjectOfType(typeof(TimeController)) as TimeController).syncWeatherSystem(true);
			locationReady("town");
		}
	}

	private void addBuilding(TownView tv, Building b) {
		TriggerType tt = (TriggerType)Enum.Parse(typeof(TriggerType), b.type);
		BuildingData prefab = buildingPrefab;
		if (tt == TriggerType.wegweiser || tt == TriggerType.hafen)
			prefab = signpostPrefab;
		else if (tt == TriggerType.tempel)
			prefab = templePrefab;
		BuildingData bd = Instantiate(prefab) as BuildingData;
		bd.transform.parent = tv.transform;
		bd.transform.localPosition = new Vector3(b.loc.x, 0f, b.loc.y);
		bd.transform.localRotation = Quaternion.identity;
		bd.name = b.type + "_" + b.door;
		bd.typ = b.type;
		bd.triggertyp = tt;
		bd.trigger = b.trigger == null ? string.Empty : b.trigger;
		// The door number is the building's id; without one BuildingData makes it from the
		// position.
		bd.ut1 = b.door != 0 ? b.door.ToString() : string.Empty;
		bd.ut2 = b.langid.ToString();
		Temple t = bd as Temple;
		if (t != null)
			t.templeGod = (GodChoice)b.langid;
	}

	private void enterLocation(LocationView lv, string name) {
		lv.name = name;
		lv.tag = "TownDungeon";
		lv.intname = name;
		lv.cp = cp;
		currentLocation = lv;
		mapActive = true;
		setUIPartyCamActive(true);
	}

	private void locationReady(string music) {
		showParty();
		MultiPartyHandling mph = FindObjectOfType(typeof(MultiPartyHandling)) as MultiPartyHandling;
		currentLocation.setMPH(mph);
		currentLocation.setMenu();
		locationLabel.text = currentLocation.displayname;
		MusicControl.PlayAmbient(music);
		lockMovementScene = false;
		partyReady = true;
	}

	/// <summary>
	/// Puts the party at ls; in a dungeon on the floor ls.dlevel. With store the place is also
	/// written into the party.
	/// </summary>
	public void placePlayerAt(LocationState ls, bool store) {
		DungeonView dv = currentLocation as DungeonView;
		if (dv != null)
			dv.currentLevel = ls.dlevel;
		currentPartyTrans.position = ls.coords;
		currentPartyTrans.rotation = Quaternion.Euler(0f, ls.rotation, 0f);
		if (store && !cp.isLoading) {
			cp.ap.loc.dlevel = ls.dlevel;
			cp.setLocation(ls.coords, ls.rotation);
		}
	}
	#endregion

	#region Travel map
	/// <summary>
	/// Opens the travel map at town in mode landroutes, searoutes or directfly; the town waits
	/// hidden until the party sets off or comes back.
	/// </summary>
	public void LoadMap(string town, string mode) {
		dropController();
		if (currentLocation != null && !(currentLocation is MapView)) {
			townBeforeMap = currentLocation;
			townBeforeMap.gameObject.SetActive(false);
		}
		currentParty.SetActive(false);
		mapActive = false;
		setUIPartyCamActive(false);
		mapOpen = true;
		MapView mv = map.mv;
		mv.cp = cp;
		mv.ms = cp.mapstate;
		mv.gameObject.SetActive(true);
		currentLocation = mv;
		map.location = town;
		map.mapmode = mode;
		map.SetMapView(mv);
		// SetMapView falls back to land routes; a free flight is asked for afterwards.
		if (mode == "directfly")
			map.mapmode = mode;
		mv.setMenu();
		locationLabel.text = CraftyLocalization.Loca(town + "_0");
		MusicControl.PlayAmbient("map");
	}

	public void LoadMapJourney(Journey j, bool pause) {
		LoadMap(j.from, j.route.type == RouteType.land ? "landroutes" : "searoutes");
		map.forceJourney(j, pause);
	}

	/// <summary>
	/// The party sets off: the town it left is gone.
	/// </summary>
	public void startTravel() {
		if (townBeforeMap != null)
			Destroy(townBeforeMap.gameObject);
		townBeforeMap = null;
	}

	/// <summary>
	/// stayInTown: back into the town the map was opened in; else the journey is over and the
	/// arrival loads the next location. A second call for the same map does nothing.
	/// </summary>
	public void closeMap(bool stayInTown) {
		if (!mapOpen)
			return;
		leaveMap();
		if (!stayInTown) {
			// Who comes by ship starts at the harbour.
			if (cp.journey != null && cp.journey.route.type != RouteType.land)
				arriveAt = TriggerType.hafen;
			cp.journey = null;
		} else if (townBeforeMap != null) {
			currentLocation = townBeforeMap;
			townBeforeMap = null;
			currentLocation.gameObject.SetActive(true);
			showParty();
			mapActive = true;
			setUIPartyCamActive(true);
			currentLocation.setMenu();
			locationLabel.text = currentLocation.displayname;
			MusicControl.PlayAmbient("town");
			lockMovementScene = false;
		}
	}

	private void leaveMap() {
		if (mapOpen) {
			mapOpen = false;
			map.mv.close();
			// The map is put away as it was found: no status line, no lit town, no lit road.
			map.mv.StopAllCoroutines();
			foreach (MapTownView t in map.mv.GetComponentsInChildren<MapTownView>()) {
				t.hover = t.selected = t.seatarget = false;
			}
			foreach (HighlightableObject road in map.mv.GetComponentsInChildren<HighlightableObject>())
				road.Off();
			UICraftyTooltip.ShowText(null, string.Empty);
			TimeController.timeMode = TimeController.Mode.standard;
		}
	}
	#endregion

	#region Inside scenes
	/// <summary>
	/// Opens an inside scene with the controller that handles it, for the building house (may be
	/// null), then calls cb; currentControl stays null when no controller takes it.
	/// </summary>
	public static void ActivateInsideSceneNoco(string which, GameObject house = null, Callback cb = null) {
		mInst.activateInsideScene(which, house);
		if (cb != null)
			cb();
	}

	private void activateInsideScene(string which, GameObject house) {
		currentControl = null;
		InsideSceneController ctrl = null;
		foreach (InsideSceneController c in FindObjectsOfType(typeof(InsideSceneController))) {
			if (c.handles(which)) {
				ctrl = c;
				break;
			}
		}
		if (ctrl == null) {
			LogError("No controller handles the inside scene " + which);
			return;
		}
		GameObject scene = null;
		if (ctrl.needsSubscene) {
			Transform st = insideScenes.Find(which);
			if (st == null) {
				LogError("Inside scene " + which + " not found");
				return;
			}
			scene = st.gameObject;
		}
		try {
			ctrl.house = house;
		} catch (Exception e) {
			LogError("Inside scene " + which + ": " + e.Message);
			return;
		}
		currentControl = ctrl;
		BuildingData bd = house != null ? house.GetComponent<BuildingData>() : null;
		cp.ISactive = which;
		cp.ISid = bd != null ? bd.ut1 : string.Empty;
		// Without a scene of its own the place stays in view behind the controller's window.
		if (ctrl.needsSubscene)
			currentLocation.activateInsideScene(true);
		ctrl.Open(scene);
	}

	/// <summary>
	/// Back from an inside scene (or a battle) to the location: its view, menu and music.
	/// </summary>
	public void resetController() {
		currentControl = null;
		cp.ISactive = string.Empty;
		cp.ISid = string.Empty;
		currentLocation.activateInsideScene(false);
		if (!(currentLocation is MapView))
			showParty();
		setUIPartyCamActive(!(currentLocation is MapView));
		currentLocation.setMenu();
		MusicControl.PlayAmbient(currentLocation is MapView ? "map" : (currentLocation is DungeonView ? "dungeon" : "town"));
	}

	/// <summary>
	/// Drops an open inside scene without its leave actions, before the place changes.
	/// </summary>
	private void dropController() {
		if (currentControl != null) {
			if (currentControl.ins != null)
				NGUITools.SetActive(currentControl.ins.gameObject, false);
			currentControl = null;
			cp.ISactive = string.Empty;
			cp.ISid = string.Empty;
		}
	}

	/// <summary>
	/// The party walks once it has heroes; a new party first gathers them in the temple.
	/// </summary>
	private void showParty() {
		currentParty.SetActive(cp.ap.character.Count > 0);
	}

	public static void setUIPartyCamActive(bool active) {
		mInst.partycam.SetActive(active);
		mInst.mapsys.enabled = active && mInst.mapActive;
	}
	#endregion

	#region Interface
	public void setActiveUI(UIType which) {
		uiMain.SetActive(which == UIType.main);
		uiTravelmap.SetActive(which == UIType.travelmap);
		uiCombat.SetActive(which == UIType.combat);
	}

	/// <summary>
	/// One menu button per id, with the localization key of its tooltip; buttons left over from a
	/// longer menu are hidden.
	/// </summary>
	public static void setMenu(int[] ids, string[] locaKeys) {
		mInst.buildMenu(ids, locaKeys);
	}

	private void buildMenu(int[] ids, string[] locaKeys) {
		while (menuButtons.Count < ids.Length) {
			GameObject go = NGUITools.AddChild(menuBar, menuButtonPrefab.gameObject);
			menuButtons.Add(go.GetComponent<CraftyMenuButton>());
		}
		for (int i = 0; i < menuButtons.Count; i++) {
			CraftyMenuButton mb = menuButtons[i];
			mb.gameObject.SetActive(i < ids.Length);
			if (i < ids.Length) {
				mb.name = "menu_" + ids[i];
				mb.transform.localPosition = new Vector3(i * menuButtonSpacing, 0f, 0f);
				mb.target = gameObject;
				mb.buttonHelptext = locaKeys[i];
				mb.setButtonID(ids[i]);
				mb.setDisabled(false);
			}
		}
	}

	/// <summary>
	/// position counts in the current menu, from 0.
	/// </summary>
	public static void disableMenuButton(int position, bool disabled) {
		mInst.menuButtons[position].setDisabled(disabled);
	}

	/// <summary>
	/// Sent by the menu buttons: the open inside scene handles it, else the location.
	/// </summary>
	void menuButtonClick(int id) {
		if (currentControl != null)
			currentControl.handleMenuClick(id);
		else
			currentLocation.handleMenuClick(id);
	}

	public static void ShowCharacter(PlayerCharacter pc) {
		if (pc != null)
			CharacterScreen.mInst.ShowCharacter(pc);
		else if (CharacterScreen.mInst.visible)
			CharacterScreen.mInst.closeWindow();
	}

	public static void HighlightCharacter(PlayerCharacter pc) {
		foreach (CharacterView cv in DDCharacters.charViewList)
			cv.highlight = pc != null && cv.basechar == pc;
	}

	public static void HighlightMultiCharacter(PlayerCharacter[] pcs) {
		foreach (CharacterView cv in DDCharacters.charViewList)
			cv.highlight = pcs != null && cv.basechar != null && Array.IndexOf(pcs, cv.basechar) >= 0;
	}

	public static void HandleVoiceover(string code, bool logerr) {
		if (VoiceoverSoundControl.i != null) {
			VoiceoverSoundControl.Stop();
			VoiceoverSoundControl.i.HandleVoiceover(code, logerr);
		}
	}

	public static void toggleCursor(bool show) {
		Screen.showCursor = show;
		Screen.lockCursor = !show;
	}

	/// <summary>
	/// Tells why the party cannot walk, at most every five seconds.
	/// </summary>
	public static void warnCantMove() {
		if (!canMove && Time.time > nextMoveWarning) {
			nextMoveWarning = Time.time + 5f;
			Messagebox.showWarn("text_cantmove");
			if (partyReady)
				Log(cp.ap.whyCantMove());
		}
	}
	#endregion

	#region Battle
	/// <summary>
	/// The arena is the prefab battle/arena/&lt;arena&gt; in Resources. The battle screen takes
	/// over in the next frame, as a loaded arena would, after what called for the fight is done
	/// (a route's event goes on its way first, and the battle then holds it).
	/// </summary>
	public static void startBattle(string arena, FightDefinition fd) {
		GameObject prefab = Resources.Load("battle/arena/" + arena, typeof(GameObject)) as GameObject;
		if (prefab == null) {
			LogError("Battle arena " + arena + " not found");
			return;
		}
		BattleController bc = mInst.battle;
		bc.scene = Instantiate(prefab) as GameObject;
		bc.data = fd;
		bc.isNewBattle = true;
		MusicControl.PlayAmbient("battle");
		mInst.StartCoroutine(initBattleNextFrame(bc));
	}

	private static IEnumerator initBattleNextFrame(BattleController bc) {
		yield return null;
		bc.initBattleScreen();
	}
	#endregion

	#region Model callbacks
	/// <summary>
	/// The quest markers of the town follow the quests.
	/// </summary>
	private void questStateChanged(string questid) {
		if (currentLocation is TownView)
			(currentLocation as TownView).UpdateMapIcons();
	}

	private void loadCharpicTexture(string filepath, PlayerCharacter target) {
		StartCoroutine(loadCharpic(filepath, target));
	}

	private IEnumerator loadCharpic(string filepath, PlayerCharacter target) {
		WWW www = new WWW("file://" + filepath);
		yield return www;
		if (string.IsNullOrEmpty(www.error)) {
			target.charpicTex = www.texture;
			foreach (CharacterView cv in FindObjectsOfType(typeof(CharacterView))) {
				if (cv.basechar == target)
					cv.updateView(true);
			}
		} else {
			LogWarning("Portrait " + filepath + " not loaded: " + www.error);
		}
	}

	/// <summary>
	/// Once the whole party is dead the game is over: the pause menu offers load and exit.
	/// </summary>
	private void checkPartyDeath() {
		if (!partyDeathShown && cp.partyIsDead()) {
			partyDeathShown = true;
			Messagebox.showWarn("text_partydead", delegate { PauseMenu.show(); });
		}
	}
	#endregion

	#region Helpers
	public static GameObject findInChildren(GameObject go, string name) {
		foreach (Transform child in go.transform) {
			if (child.name == name)
				return child.gameObject;
			GameObject found = findInChildren(child.gameObject, name);
			if (found != null)
				return found;
		}
		return null;
	}

	public static GameObject findTagInChildren(Transform t, string tag) {
		foreach (Transform child in t) {
			if (child.tag == tag)
				return child.gameObject;
			GameObject found = findTagInChildren(child, tag);
			if (found != null)
				return found;
		}
		return null;
	}
	#endregion
}
