using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Start
{
	/// <summary>
	/// The scenes, built here as the engine builds them from its scene files: each object with its
	/// component, the serialized references filled by the stand-in's scene hook, and the wiring a
	/// scene file holds (message receivers, prefabs, clips) set below.
	/// </summary>
	public static class Scenes
	{
		public static void Register()
		{
			StandInHook.RegisterScene("menu", Menu);
			StandInHook.RegisterScene("game", Game);
		}

		static T Add<T>(string name, Transform parent = null) where T : Component
		{
			return StandInHook.AddSceneObject<T>(name, parent);
		}

		/// <summary>
		/// A button under parent that sends functionName with itself to target when clicked.
		/// </summary>
		static void Button(string name, Transform parent, GameObject target, string functionName, string captionKey)
		{
			GameObject button = Add<UILabel>(name, parent).gameObject;
			button.AddComponent<CraftyLocalize>().key = captionKey;
			Sends(button, target, functionName);
		}

		static void Sends(GameObject button, GameObject target, string functionName)
		{
			UIButtonMessage bm = button.AddComponent<UIButtonMessage>();
			bm.target = target;
			bm.functionName = functionName;
			button.AddComponent<BoxCollider>();
		}

		/// <summary>
		/// A slider is clicked and dragged on its collider and its thumb's; a scroll bar's slider
		/// reports to its scroll.
		/// </summary>
		static void Sliders()
		{
			foreach (UISlider slider in All<UISlider>()) {
				slider.gameObject.AddComponent<BoxCollider>();
				slider.thumb = new GameObject("thumb").transform;
				slider.thumb.parent = slider.transform;
				slider.thumb.gameObject.AddComponent<BoxCollider>();
			}
			foreach (CraftyScroll scroll in All<CraftyScroll>())
				scroll.slider.eventReceiver = scroll.gameObject;
		}

		/// <summary>
		/// A window's widgets lie in its window object, which is hidden until it is shown.
		/// </summary>
		static void Windows()
		{
			foreach (WindowControl w in All<WindowControl>()) {
				foreach (Transform t in w.transform.Cast<Transform>().ToList())
					if (t.gameObject != w.window)
						t.parent = w.window.transform;
				w.window.SetActive(false);
			}
		}

		/// <summary>
		/// The field of owner gets a template kept under an inactive holder, as a prefab lies
		/// outside the scene: its scripts do not run, and copies of it are live. What the scene hook
		/// put into the field goes.
		/// </summary>
		static T Prefab<T>(Component owner, string field) where T : Component
		{
			if (!prefabs) {
				prefabs = new GameObject("prefabs").transform;
				prefabs.gameObject.SetActive(false);
			}
			None(owner, field);
			T t = Add<T>(field, prefabs);
			FieldInfo f = owner.GetType().GetField(field);
			f.SetValue(owner, f.FieldType == typeof(GameObject) ? (object)t.gameObject : t);
			return t;
		}

		static Transform prefabs;

		/// <summary>
		/// Fields that the code sets while the game runs stay empty in a scene file: the object the
		/// scene hook made for each goes.
		/// </summary>
		static void None(Component owner, params string[] fields)
		{
			foreach (string field in fields) {
				FieldInfo f = owner.GetType().GetField(field);
				Object o = f.GetValue(owner) as Object;
				if (o)
					Object.DestroyImmediate(o is Component ? ((Component)o).gameObject : o);
				f.SetValue(owner, null);
			}
		}

		static void Music()
		{
			MusicControl music = Add<MusicControl>("Music");
			foreach (FieldInfo f in typeof(MusicControl).GetFields())
				if (f.FieldType == typeof(AudioClip[]))
					f.SetValue(music, new AudioClip[] { Resources.Load<AudioClip>("music/" + f.Name) });
		}

		static void Menu()
		{
			Add<CraftyLocalization>("Localization");
			Music();
			Add<Messagebox>("Messagebox");
			Add<Confirmbox>("Confirmbox");
			Add<LoadGameComm>("LoadGameComm").tag = "LoadGameComm";
			SaveLoadControl slc = Add<SaveLoadControl>("MainMenu");
			slc.gameObject.AddComponent<MainMenuControl>();
			Button("btNewGame", slc.transform, slc.gameObject, "OnButtonClick", "text_newgame");
			Button("btContinue", slc.transform, slc.gameObject, "OnButtonClick", "text_continue");
			Button("btLoad", slc.transform, slc.gameObject, "OnButtonClick", "text_loadgame");
			Button("btExit", slc.transform, slc.gameObject, "OnButtonClick", "text_exit");
			SaveLoad(slc);
			Sliders();
			Link();
		}

		/// <summary>
		/// The save and load window: one row per game, the chosen game's info, the action button.
		/// </summary>
		static void SaveLoad(SaveLoadControl slc)
		{
			slc.window.SetActive(false);
			Prefab<SaveGameEntry>(slc, "gamePrefab");
			Prefab<UISprite>(slc, "sepPrefab");
			slc.content.transform.parent = slc.window.transform;
			slc.selGameInfo.transform.parent = slc.window.transform;
			slc.saveGameName.transform.parent = slc.window.transform;
			slc.action.transform.parent = slc.window.transform;
			Sends(slc.action.gameObject, slc.gameObject, "OnActionClick");
			slc.scrollContent.transform.parent = slc.window.transform;
			None(slc.scrollContent, "panel");
			slc.scrollContent.panel = slc.content;
			Button("btClose", slc.window.transform, slc.gameObject, "CloseDialog", "text_close");
		}

		static void Game()
		{
			Add<CraftyLocalization>("Localization");
			Music();
			Add<VoiceoverSoundControl>("Voiceover");
			MCP mcp = Add<MCP>("MCP");
			mcp.uiMain.transform.parent = mcp.transform;
			mcp.menuBar.transform.parent = mcp.uiMain.transform;
			Prefab<CraftyMenuButton>(mcp, "menuButtonPrefab").textureSize = new Vector2(1024, 1024);
			Prefab<TownView>(mcp, "townPrefab");
			Prefab<BuildingData>(mcp, "buildingPrefab").gameObject.AddComponent<KGFMapIcon>();
			Prefab<Signpost>(mcp, "signpostPrefab").gameObject.AddComponent<KGFMapIcon>();
			Prefab<Temple>(mcp, "templePrefab").gameObject.AddComponent<KGFMapIcon>();
			None(mcp.map, "currentPath", "currentRoad");
			None(mcp.battle, "scene", "bav");
			Party(mcp);
			TravelMap(mcp);

			Add<Messagebox>("Messagebox");
			Confirmbox();
			Add<ContextAction>("ContextAction");
			Dialog();
			Add<CraftyInputBox>("InputBox");
			MultiChoiceBox();
			CharChoiceBox();
			CharacterGenerator cg = Add<CharacterGenerator>("CharacterGenerator");
			cg.positiveVals = Cells<oneEntry>(7, cg.window.transform);
			cg.negativeVals = Cells<oneEntry>(7, cg.window.transform);
			Add<CharLoadScreen>("CharLoadScreen");
			Add<CharacterScreen>("CharacterScreen");
			Add<ItemInfo>("ItemInfo");
			Add<LootController>("Loot");
			Add<QuestbookControl>("Questbook");
			SaveLoad(Add<SaveLoadControl>("SaveLoad"));
			foreach (CraftySlider slider in Add<SettingsScreen>("Settings").GetComponentsInChildren<CraftySlider>())
				slider.gameObject.AddComponent<UISlider>();
			PauseMenu pause = Add<PauseMenu>("PauseMenu");
			Sends(pause.btSave.gameObject, pause.gameObject, "OnButtonClick");
			Button("btSettings", pause.transform, pause.gameObject, "OnButtonClick", "text_settings");
			Button("btLoad", pause.transform, pause.gameObject, "OnButtonClick", "text_loadgame");
			Button("btExit", pause.transform, pause.gameObject, "OnButtonClick", "text_exit");
			Console();
			Add<TimeController>("Time");
			Clock(mcp);
			DDCharacters dd = Add<DDCharacters>("Partybar");
			for (int i = 0; i < 7; i++)
				Add<CharacterView>("char" + i, dd.transform);
			Add<MultiPartyHandling>("MultiParty");
			Add<UICraftyTooltip>("Tooltip");

			Add<TempleController>("TempleController");
			Add<HealerController>("HealerController");
			Add<TavernController>("TavernController");
			Add<HostelController>("HostelController");
			Add<SimpleHouseController>("SimpleHouseController");
			Add<MoodController>("MoodController");
			Add<CampController>("CampController");
			Add<Trader>("Trader");
			Add<TraderMarketplace>("Marketplace");
			Add<BlacksmithController>("Blacksmith");
			TempleScene ts = Add<TempleScene>("temple", mcp.insideScenes);
			ts.flagmat = Resources.Load<Material>("godflag");
			foreach (string scene in new string[] { "tavern", "hostel", "healer", "simple_house", "trader_gen", "trader_weap", "trader_herbs", "rest_town", "rest_nature", "rest_room1", "rest_room2", "rest_room3" })
				Add<InsideScene>(scene, mcp.insideScenes);
			// a controller's scene is the one it is opened with; the flights are left out
			foreach (InsideSceneController c in All<InsideSceneController>())
				None(c, "ins");
			foreach (InsideScene ins in mcp.insideScenes.GetComponentsInChildren<InsideScene>()) {
				None(ins, "pCam", "pCamTarget");
				ins.gameObject.SetActive(false);
			}
			Sliders();
			Link();
			Windows();
		}

		/// <summary>
		/// A reference to a kind of object the scene holds once, at its top, points at that object,
		/// as in the scene file; the copy the scene hook made for it goes.
		/// </summary>
		static void Link()
		{
			Dictionary<Type, Component> top = new Dictionary<Type, Component>();
			foreach (GameObject root in StandInHook.SceneRoots)
				foreach (MonoBehaviour c in root.GetComponents<MonoBehaviour>())
					if (!top.ContainsKey(c.GetType()))
						top[c.GetType()] = c;
			foreach (GameObject root in StandInHook.SceneRoots)
				foreach (MonoBehaviour m in root.GetComponentsInChildren<MonoBehaviour>(true))
					foreach (FieldInfo f in m.GetType().GetFields()) {
						Component one, made = f.GetValue(m) as Component;
						if (made && top.TryGetValue(f.FieldType, out one) && one != made && made.transform.parent == m.transform) {
							Object.DestroyImmediate(made.gameObject);
							f.SetValue(m, one);
						}
					}
		}

		static IEnumerable<T> All<T>() where T : class
		{
			return StandInHook.SceneRoots.SelectMany(root => root.GetComponentsInChildren<T>(true)).ToList();
		}

		static T[] Cells<T>(int n, Transform parent) where T : Component
		{
			T[] cells = new T[n];
			for (int i = 0; i < n; i++)
				cells[i] = Add<T>(typeof(T).Name + i, parent);
			return cells;
		}

		/// <summary>
		/// The walking party with its camera, kept across level loads.
		/// </summary>
		static void Party(MCP mcp)
		{
			GameObject party = mcp.currentParty;
			party.transform.parent = null;
			party.AddComponent<CharacterController>();
			party.AddComponent<CharacterMotor>();
			party.AddComponent<CraftyMouseLook>();
			party.AddComponent<CraftyInputController>();
			mcp.partycam.transform.SetParent(party.transform, false);
			mcp.partycam.tag = "MainCamera";
			mcp.partycam.AddComponent<Camera>();
			mcp.partycam.AddComponent<CraftyMouseLook>();
			mcp.partycam.AddComponent<MotionBlur>();
			mcp.partycam.AddComponent<Vignetting>();
			mcp.partycam.AddComponent<DepthOfFieldScatter>();
			mcp.partycam.AddComponent<BobCamera>();
		}

		/// <summary>
		/// The clock shows the time of day as a frame of its atlas (8 by 8 frames), and the time
		/// and date as its tooltip.
		/// </summary>
		static void Clock(MCP mcp)
		{
			TimeDisplaySprite clock = Add<TimeDisplaySprite>("Clock", mcp.transform);
			clock.width = clock.height = 512;
			clock.basewidth = clock.baseheight = 64;
			clock.gameObject.AddComponent<BoxCollider>();
		}

		/// <summary>
		/// The travel map: a lit marker per town (tv_&lt;town&gt;), a road per route of routes.xml
		/// named after it, with its way (iTweenPath) and outline glow, the avatars by land and by
		/// sea; its buttons (forced march, pause, close) lie in the travel map's interface.
		/// </summary>
		static void TravelMap(MCP mcp)
		{
			MapController mc = mcp.map;
			MapView mv = mc.mv;
			None(mv, "mc", "cp", "ms");
			// the towns are pointed at through the map's camera, which is on while the map is open
			mv.mapCam.gameObject.AddComponent<UICamera>();
			mv.mapCam.gameObject.SetActive(false);
			Vector3 thorwal = new Vector3(-120f, 0f, 420f), prem = new Vector3(150f, 0f, 250f);
			MapTown(mv, "thorwal", thorwal);
			MapTown(mv, "prem", prem);
			mv.mappaths = new MapPathView[] {
				MapPath(mv, "thorwal-prem", PRIVIVAN.RouteType.land, thorwal, new Vector3(10f, 0f, 360f), prem),
				MapPath(mv, "thorwal-prem-sea", PRIVIVAN.RouteType.sea, thorwal, new Vector3(-60f, 0f, 200f), new Vector3(80f, 0f, 150f), prem)
			};
			mv.landChar.AddComponent<TrailRenderer>();
			mv.seaChar.AddComponent<TrailRenderer>();
			MapButton(mc.btForcedMarch, mcp, "maptext_forcedmarch").AddComponent<ForcedMarchButton>();
			MapButton(mc.btPause, mcp, "maptext_pause").AddComponent<MapPauseButton>();
			UIButtonMessage close = MapButton(mc.btClose, mcp, "text_close").AddComponent<UIButtonMessage>();
			close.target = mc.gameObject;
			close.functionName = "closeMap";
		}

		static GameObject MapButton(Component bt, MCP mcp, string captionKey)
		{
			bt.transform.parent = mcp.uiTravelmap.transform;
			bt.gameObject.AddComponent<UILabel>();
			bt.gameObject.AddComponent<CraftyLocalize>().key = captionKey;
			bt.gameObject.AddComponent<BoxCollider>();
			return bt.gameObject;
		}

		static void MapTown(MapView mv, string town, Vector3 at)
		{
			MapTownView tv = Add<MapTownView>("tv_" + town, mv.transform);
			None(tv, "mv");
			tv.mv = mv;
			tv.intname = town;
			tv.isReady = true;
			tv.transform.localPosition = at;
			tv.selLight.AddComponent<Light>();
			tv.gameObject.AddComponent<BoxCollider>();
		}

		static MapPathView MapPath(MapView mv, string route, PRIVIVAN.RouteType type, params Vector3[] nodes)
		{
			MapPathView mpv = Add<MapPathView>(route, mv.transform);
			None(mpv, "route", "spline");
			mpv.townFrom = route.Split('-')[0];
			mpv.townTo = route.Split('-')[1];
			mpv.type = type;
			mpv.gameObject.AddComponent<iTweenPath>().nodes.AddRange(nodes);
			mpv.gameObject.AddComponent<MeshRenderer>().enabled = false;
			mpv.gameObject.AddComponent<HighlightableObject>();
			mpv.gameObject.AddComponent<StrudeMeshCreate>();
			return mpv;
		}

		/// <summary>
		/// The dialog's choice buttons (choice1..6) answer it with themselves; its text is anchored.
		/// </summary>
		static void Dialog()
		{
			Dialog d = Add<Dialog>("Dialog");
			d._text.gameObject.AddComponent<UIAnchor>();
			d.btChoice = new UIImageButton[6];
			d.btChoiceText = new UILabel[6];
			for (int i = 0; i < 6; i++) {
				d.btChoiceText[i] = Add<UILabel>("choice" + (i + 1), d.pnlChoice.transform);
				d.btChoice[i] = d.btChoiceText[i].gameObject.AddComponent<UIImageButton>();
				Sends(d.btChoice[i].gameObject, d.gameObject, "closeDialog");
			}
			// a dialog without buttons closes with a click on it
			Sends(d.pnlMain.gameObject, d.gameObject, "cancelDialog");
		}

		/// <summary>
		/// The choice box's rows are copies of a row template, each telling the box its index; the
		/// box is hidden until it asks.
		/// </summary>
		static void MultiChoiceBox()
		{
			MultiChoiceBox mcb = Add<MultiChoiceBox>("MultiChoiceBox");
			None(Prefab<MultiChoiceBoxChoice>(mcb, "prefabSinglechoice"), "mcb");
			foreach (Transform t in mcb.transform.Cast<Transform>().ToList())
				if (t != mcb.pnlBox.transform)
					t.parent = mcb.pnlBox.transform;
			mcb.pnlBox.gameObject.SetActive(false);
		}

		/// <summary>
		/// The choice box's question and its OK button lie in its panel, hidden until it asks; a
		/// portrait clicked meanwhile is the answer.
		/// </summary>
		static void CharChoiceBox()
		{
			CharChoiceBox ccb = Add<CharChoiceBox>("CharChoiceBox");
			ccb.choiceText.transform.parent = ccb.boxPanel.transform;
			ccb.choiceText.gameObject.AddComponent<UIAnchor>();
			ccb.okButton.transform.parent = ccb.boxPanel.transform;
			Sends(ccb.okButton.gameObject, ccb.gameObject, "confirmSelection");
			ccb.boxPanel.gameObject.SetActive(false);
		}

		/// <summary>
		/// The confirm box's text and its OK and cancel buttons lie in its window.
		/// </summary>
		static void Confirmbox()
		{
			Confirmbox cb = Add<Confirmbox>("Confirmbox");
			cb.text.transform.parent = cb.confirmWindow.transform;
			Button("btOk", cb.confirmWindow.transform, cb.gameObject, "confirmOk", "text_ok");
			Button("btCancel", cb.confirmWindow.transform, cb.gameObject, "confirmCancel", "text_cancel");
		}

		/// <summary>
		/// The console's output and input lie in its window; the input submits to the console.
		/// </summary>
		static void Console()
		{
			CraftyConsole con = Add<CraftyConsole>("Console");
			con.consoleout.transform.parent = con.igconsole.transform;
			con.consolein.transform.parent = con.igconsole.transform;
			con.consolein.eventReceiver = con.gameObject;
			con.consolein.functionName = "OnConsoleSubmit";
		}
	}
}
