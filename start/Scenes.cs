using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using PRIVIVAN.Model;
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

			Add<Messagebox>("Messagebox");
			Confirmbox();
			Add<ContextAction>("ContextAction");
			Add<CraftyInputBox>("InputBox");
			Add<MultiChoiceBox>("MultiChoiceBox");
			CharChoiceBox();
			CharacterGenerator cg = Add<CharacterGenerator>("CharacterGenerator");
			cg.positiveVals = Cells<oneEntry>(7, cg.window.transform);
			cg.negativeVals = Cells<oneEntry>(7, cg.window.transform);
			Add<CharLoadScreen>("CharLoadScreen");
			CharacterScreen();
			ItemInfo();
			Dialog();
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
			DDCharacters dd = Add<DDCharacters>("Partybar");
			for (int i = 0; i < 7; i++)
				Add<CharacterView>("char" + i, dd.transform);
			PortraitDrops();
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
		/// The character screen: the inventory panel (tabs[0]) with a slot named after each inventory
		/// key, the five tab pages, their tab captions, the hero switch, the close and level-up buttons
		/// and the level-up's raise buttons; the item icon and the skill and spell rows as prefabs.
		/// </summary>
		static void CharacterScreen()
		{
			CharacterScreen cs = Add<CharacterScreen>("CharacterScreen");
			CharScreenLevelup lu = cs.gameObject.AddComponent<CharScreenLevelup>();
			StandInHook.Populate(lu);
			cs.tabs = new UIPanel[6];
			cs.tabs[0] = Add<UIPanel>("inventory", cs.transform);
			CharScreenPage[] pages = { cs.basevals, cs.fightvals, cs.stats, cs.skills, cs.spells };
			for (int i = 1; i <= 5; i++) {
				cs.tabs[i] = Add<UIPanel>("tab" + i, cs.transform);
				pages[i - 1].transform.parent = cs.tabs[i].transform;
				Button("chartab_" + i, cs.tabspanel.transform, cs.gameObject, "tabClick", "chartab_" + i);
			}
			for (int i = 1; i <= 21; i++)
				Slot(cs.tabs[0], string.Format("inventory{0:D2}", i), Item.EquipType.inventory);
			foreach (string key in PlayerCharacter.equipslots)
				Slot(cs.tabs[0], "et_" + key, (Item.EquipType)Enum.Parse(typeof(Item.EquipType), key.Replace("left", "").Replace("right", "")));
			CraftyDDItem item = Prefab<CraftyDDItem>(cs, "ItemPrefab");
			item.gameObject.AddComponent<BoxCollider>();
			None(item, "texImage");
			item.texImage = item.gameObject.AddComponent<UITexture>();
			Button("BtPrev", cs.header.switchButtons.transform, cs.gameObject, "showNextCharacter", "<");
			Button("BtNext", cs.header.switchButtons.transform, cs.gameObject, "showNextCharacter", ">");
			Caption(cs.closeButton, cs.gameObject, "closeCharScreen", "text_close");
			Caption(lu.levelupBT.gameObject, cs.gameObject, "startLevelup", "chartext_levelupbutton");
			cs.header.labelClass.gameObject.AddComponent<CraftyLocalize>();
			cs.header.labelState.gameObject.AddComponent<CraftyMultiLocalize>();
			lu.levelupBG.gameObject.AddComponent<UIAnchor>();
			lu.levelupText.transform.parent = lu.levelupHL.transform.parent = lu.levelupTextObject.transform;
			CharScreenBasevals bv = cs.basevals;
			bv.levelupPos.transform.parent = bv.levelupNeg.transform.parent = bv.levelupParent.transform;
			foreach (string a in new string[] { "MU", "KL", "CH", "FF", "GE", "IN", "KK" })
				Button("bt" + a, bv.levelupPos.transform, cs.gameObject, "levelupPosAttribute", "+");
			foreach (string a in new string[] { "AG", "HA", "RA", "GG", "TA", "NG", "JZ" })
				Button("bt" + a, bv.levelupNeg.transform, cs.gameObject, "levelupNegAttribute", "-");
			cs.fightvals.loc_skills.gameObject.AddComponent<UILabel>();
			cs.fightvals.loc_skills.key = new string[] { "text_waffenlos", "text_hiebwaffen", "text_stichwaffen", "text_schwerter", "text_aexte", "text_speere", "text_zweihaender" };
			cs.fightvals.loc_farskills.gameObject.AddComponent<UILabel>();
			cs.fightvals.loc_farskills.key = new string[] { "text_schusswaffen", "text_wurfwaffen" };
			CraftyListingGroup[] groups = new CraftyListingGroup[][] {
				cs.skills.group1 = Groups(cs.skills, 100, 101, 105), cs.skills.group2 = Groups(cs.skills, 102, 104, 103, 106),
				cs.spells.group1 = Groups(cs.spells, 192, 195, 198, 200), cs.spells.group2 = Groups(cs.spells, 193, 197, 202)
			}.SelectMany(g => g).ToArray();
			OneListingLine row = Prefab<OneListingLine>(groups[0], "oneLinePrefab");
			None(row, "slc");
			Caption(row.btLevelup.gameObject, row.gameObject, "doLevelup", "+");
			foreach (CraftyListingGroup g in groups)
				g.oneLinePrefab = row.gameObject;
		}

		static void Slot(UIPanel inventory, string name, Item.EquipType type)
		{
			CraftyDDContainer slot = Add<CraftyDDContainer>(name, inventory.transform);
			slot.type = type;
			slot.gameObject.AddComponent<BoxCollider>();
		}

		/// <summary>
		/// The listing groups of a tab, one per group id, each filled with rows of the row prefab.
		/// </summary>
		static CraftyListingGroup[] Groups(Component page, params int[] ids)
		{
			CraftyListingGroup[] groups = new CraftyListingGroup[ids.Length];
			for (int i = 0; i < ids.Length; i++) {
				groups[i] = Add<CraftyListingGroup>("group" + ids[i], page.transform);
				groups[i].headline.gameObject.AddComponent<CraftyLocalize>();
				None(groups[i], "oneLinePrefab", "slc");
				groups[i].slc = page.GetComponentInChildren<CraftyScroll>();
			}
			return groups;
		}

		/// <summary>
		/// A button object that shows the text of captionKey and sends functionName to target.
		/// </summary>
		static void Caption(GameObject button, GameObject target, string functionName, string captionKey)
		{
			button.AddComponent<UILabel>();
			button.AddComponent<CraftyLocalize>().key = captionKey;
			Sends(button, target, functionName);
		}

		/// <summary>
		/// The item popup: its widgets in its window, which is hidden until an item is clicked; the
		/// three buttons, named as ExecAction reads them, show their caption themselves.
		/// </summary>
		static void ItemInfo()
		{
			ItemInfo ii = Add<ItemInfo>("ItemInfo");
			foreach (Transform t in ii.transform.Cast<Transform>().ToList())
				if (t != ii.window.transform)
					t.parent = ii.window.transform;
			UICraftyImageButton[] bts = { ii.bt1, ii.bt2, ii.bt3 };
			for (int i = 0; i < 3; i++) {
				bts[i].name = "btAction" + (i + 1);
				None(bts[i], "targetLabel");
				bts[i].targetLabel = bts[i].gameObject.AddComponent<UILabel>();
				Sends(bts[i].gameObject, ii.gameObject, "ExecAction");
			}
			ii.window.gameObject.SetActive(false);
		}

		/// <summary>
		/// A portrait takes items dropped on it.
		/// </summary>
		static void PortraitDrops()
		{
			foreach (CharacterView cv in All<CharacterView>())
				cv.gameObject.AddComponent<CraftyDDCharacter>();
		}

		/// <summary>
		/// The choice box's panel is hidden until it is shown.
		/// </summary>
		static void CharChoiceBox()
		{
			Add<CharChoiceBox>("CharChoiceBox").boxPanel.gameObject.SetActive(false);
		}

		/// <summary>
		/// The confirm box: its question and its yes and no buttons lie in its window.
		/// </summary>
		static void Confirmbox()
		{
			Confirmbox cb = Add<Confirmbox>("Confirmbox");
			cb.text.transform.parent = cb.confirmWindow.transform;
			Button("btYes", cb.confirmWindow.transform, cb.gameObject, "confirmOk", "text_yes");
			Button("btNo", cb.confirmWindow.transform, cb.gameObject, "confirmCancel", "text_no");
		}

		/// <summary>
		/// The dialog: its text, and choice buttons (choice1..3) that show their caption and answer.
		/// </summary>
		static void Dialog()
		{
			Dialog dlg = Add<Dialog>("Dialog");
			dlg._text.gameObject.AddComponent<UIAnchor>();
			dlg.btChoice = new UIImageButton[3];
			dlg.btChoiceText = new UILabel[3];
			for (int i = 0; i < 3; i++) {
				dlg.btChoice[i] = Add<UIImageButton>("choice" + (i + 1), dlg.pnlChoice.transform);
				dlg.btChoiceText[i] = dlg.btChoice[i].gameObject.AddComponent<UILabel>();
				Sends(dlg.btChoice[i].gameObject, dlg.gameObject, "closeDialog");
			}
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
