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

		/// <summary>
		/// The music: a clip per list, on two sources that repeat their song until the next.
		/// </summary>
		static void Music()
		{
			MusicControl music = Add<MusicControl>("Music");
			music.audio1.loop = music.audio2.loop = true;
			foreach (FieldInfo f in typeof(MusicControl).GetFields())
				if (f.FieldType == typeof(AudioClip[]))
					f.SetValue(music, new AudioClip[] { Resources.Load<AudioClip>("music/" + f.Name) });
		}

		/// <summary>
		/// The main menu's hidden click target, which stops the music and plays its own sound.
		/// </summary>
		static void Easteregg()
		{
			GameObject egg = Add<PlayEastereggSound>("Easteregg").gameObject;
			egg.AddComponent<BoxCollider>();
			egg.AddComponent<AudioSource>().clip = Resources.Load<AudioClip>("sound/easteregg");
		}

		/// <summary>
		/// The sounds of the game scene besides music and voice: the party's footsteps, a town's
		/// random sound (every 10 to 20 s), and one each signpost and harbour plays when the party
		/// comes within reach of it.
		/// </summary>
		static void Sounds(MCP mcp)
		{
			FootstepSoundControl steps = Add<FootstepSoundControl>("Footsteps");
			steps.walksteps = Resources.Load<AudioClip>("sound/walksteps");
			steps.runsteps = Resources.Load<AudioClip>("sound/runsteps");
			Add<RandomAudio>("RandomAudio", mcp.townPrefab.transform).choice = new AudioClip[] { Resources.Load<AudioClip>("sound/town") };
			SphereCollider reach = Add<SphereCollider>("TriggeredAudio", mcp.signpostPrefab.transform);
			reach.radius = 2f;
			reach.gameObject.AddComponent<TriggeredAudio>().audio.clip = Resources.Load<AudioClip>("sound/signpost");
		}

		static void Menu()
		{
			Add<CraftyLocalization>("Localization");
			Music();
			Easteregg();
			Messagebox();
			Confirmbox();
			Add<LoadGameComm>("LoadGameComm").tag = "LoadGameComm";
			SaveLoadControl slc = Add<SaveLoadControl>("MainMenu");
			MainMenuControl mmc = slc.gameObject.AddComponent<MainMenuControl>();
			Button("btNewGame", slc.transform, slc.gameObject, "OnButtonClick", "text_newgame");
			mmc.btContinue = Add<UICraftyImageButton>("btContinue", slc.transform);
			Caption(mmc.btContinue, slc.gameObject, "OnButtonClick");
			mmc.btContinue.gameObject.AddComponent<CraftyLocalize>().key = "text_continue";
			Button("btLoad", slc.transform, slc.gameObject, "OnButtonClick", "text_loadgame");
			Button("btExit", slc.transform, slc.gameObject, "OnButtonClick", "text_exit");
			SaveLoad(slc);
			Sliders();
			Link();
		}

		/// <summary>
		/// The save and load window: one row per game (its name on the row, which is clicked), the
		/// chosen game's info (hidden with its holder), the name input showing its text, the action
		/// button showing its caption.
		/// </summary>
		static void SaveLoad(SaveLoadControl slc)
		{
			slc.window.SetActive(false);
			SaveGameEntry row = Prefab<SaveGameEntry>(slc, "gamePrefab");
			None(row, "entryname");
			row.entryname = row.gameObject.AddComponent<UILabel>();
			row.gameObject.AddComponent<BoxCollider>();
			Prefab<UISprite>(slc, "sepPrefab");
			slc.content.transform.parent = slc.window.transform;
			slc.selGameInfo.transform.parent = slc.window.transform;
			SaveGameInfo info = slc.selGameInfo;
			foreach (UILabel l in new UILabel[] { info.sgName, info.sgTime, info.members, info.location, info.igTime })
				l.transform.parent = info.all.transform;
			slc.saveGameName.transform.parent = slc.window.transform;
			slc.saveGameName.label = slc.saveGameName.gameObject.AddComponent<UILabel>();
			slc.action.transform.parent = slc.window.transform;
			None(slc.action, "targetLabel");
			slc.action.targetLabel = slc.action.gameObject.AddComponent<UILabel>();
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
			Sounds(mcp);
			None(mcp.map, "currentPath", "currentRoad");
			None(mcp.battle, "scene", "bav");
			Battle(mcp);
			Party(mcp);
			TravelMap(mcp);

			Messagebox();
			Confirmbox();
			ContextAction();
			InputBox();
			MultiChoiceBox();
			CharChoice();
			Dialog();
			CharacterGenerator();
			CharLoadScreen();
			CharacterScreen();
			ItemInfo();
			Loot();
			Questbook();
			MainquestMap();
			SaveLoad(Add<SaveLoadControl>("SaveLoad"));
			Settings(mcp);
			PauseMenu();
			Console();
			Add<TimeController>("Time");
			Clock(mcp);
			Partybar();
			PortraitDrops();
			MultiParty();
			Add<UICraftyTooltip>("Tooltip");

			Add<TempleController>("TempleController");
			Add<HealerController>("HealerController");
			Add<TavernController>("TavernController");
			Add<HostelController>("HostelController");
			Add<SimpleHouseController>("SimpleHouseController");
			Add<MoodController>("MoodController");
			Add<CampController>("CampController");
			TraderWindow(Add<Trader>("Trader"));
			TraderWindow(Add<TraderMarketplace>("Marketplace"));
			Blacksmith();
			ChooseItem();
			TempleScene ts = Add<TempleScene>("temple", mcp.insideScenes);
			ts.flagmat = Resources.Load<Material>("godflag");
			foreach (string scene in new string[] { "tavern", "hostel", "healer", "simple_house", "trader_gen", "trader_weap", "trader_herbs", "rest_town", "rest_nature", "rest_dungeon", "rest_room1", "rest_room2", "rest_room3" })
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
		/// The battle's widgets lie in the combat interface: the initiative row of five portraits,
		/// the current hero's BP, the button that ends the turn and the HUD that gets a name label
		/// (prefabHUD) per fighter, placed through the UI camera (see ContextAction). The fight's
		/// camera comes with its arena.
		/// </summary>
		static void Battle(MCP mcp)
		{
			BattleController bc = mcp.battle;
			foreach (Component c in new Component[] { bc.iv, bc.bplabel, bc.btNextChar, bc.charHUD.transform })
				c.transform.parent = mcp.uiCombat.transform;
			bc.iv.iniview = Cells<IniBattleCharView>(bc.iv.transform, "ini1", "ini2", "ini3", "ini4", "ini5");
			foreach (IniBattleCharView v in bc.iv.iniview)
				None(v, "visual");
			Sends(bc.btNextChar.gameObject, bc.gameObject, "debugNextChar");
			BattleCharUI hud = Prefab<BattleCharUI>(bc, "prefabHUD");
			hud.AEmod.AddComponent<UILabel>();
			hud.LEmod.AddComponent<UILabel>();
			None(hud, "bcb", "target");
			None(bc, "fightcam");
		}

		/// <summary>
		/// The widgets of owner lie in its window, which is hidden until the code shows it.
		/// </summary>
		static void Into(Component owner, GameObject window)
		{
			foreach (Transform t in owner.transform.Cast<Transform>().ToList())
				if (t.gameObject != window)
					t.parent = window.transform;
			window.SetActive(false);
		}

		/// <summary>
		/// An item list: pages laid out as tables under the scrolling itemParent, and the row
		/// prefab (itemPrefab: a clickable T with its picture and count) that the code fills them with.
		/// </summary>
		static T ItemRows<T>(Component owner, CraftyDraggablePanel itemParent, out Transform[] pages) where T : Component
		{
			pages = new Transform[4];
			for (int i = 0; i < pages.Length; i++)
				pages[i] = Add<CSUITable>("page" + i, itemParent.transform).transform;
			T row = Prefab<T>(owner, "itemPrefab");
			row.gameObject.AddComponent<BoxCollider>();
			return row;
		}

		/// <summary>
		/// The item list of a trading window (ItemRows), its pages given to the owner, its row tinted
		/// when chosen; the owner's widgets lie in the window.
		/// </summary>
		static ItemTradeView TradeRows(Component owner, GameObject window, CraftyDraggablePanel itemParent, List<Transform> ownerPages)
		{
			Into(owner, window);
			Transform[] pages;
			ItemTradeView row = ItemRows<ItemTradeView>(owner, itemParent, out pages);
			ownerPages.AddRange(pages);
			row.gameObject.AddComponent<UICraftyColorTint>().target = row.tex;
			return row;
		}

		/// <summary>
		/// The buttons that page through an item list and choose the party member who deals.
		/// </summary>
		static void Paging(Transform window, GameObject target)
		{
			Button("BtPrevPage", window, target, "flipPage", "<");
			Button("BtNextPage", window, target, "flipPage", ">");
			Button("BtPrev", window, target, "changeBarterer", "<");
			Button("BtNext", window, target, "changeBarterer", ">");
		}

		/// <summary>
		/// An image button whose caption is its own label, sending functionName to target.
		/// </summary>
		static void Caption(UICraftyImageButton button, GameObject target, string functionName)
		{
			None(button, "targetLabel");
			button.targetLabel = button.gameObject.AddComponent<UILabel>();
			Sends(button.gameObject, target, functionName);
		}

		/// <summary>
		/// A trader's window: the goods or the party's items in pages, the count of the chosen
		/// item (typed, or one more or less), the cart, haggling; its buttons go through TraderWindow.
		/// </summary>
		static void TraderWindow(Trader t)
		{
			GameObject w = t.tradeWindow.gameObject;
			w.AddComponent<TraderWindow>();
			TradeRows(t, w, t.itemParent, t.pages);
			t.numOfItems.eventReceiver = t.gameObject;
			Caption(t.btStartBarter, w, "initiateBarter");
			Button("BtLess", t.panelCount.transform, w, "changeItemCount", "-");
			Button("BtMore", t.panelCount.transform, w, "changeItemCount", "+");
			Paging(w.transform, w);
			Button("BtClose", w.transform, w, "CloseTrade", "text_cancel");
		}

		/// <summary>
		/// The blacksmith's window: the party's damaged items in pages; the menu repairs the chosen one.
		/// </summary>
		static void Blacksmith()
		{
			BlacksmithController b = Add<BlacksmithController>("Blacksmith");
			TradeRows(b, b.tradeWindow.gameObject, b.itemParent, b.pages).isBlacksmith = true;
			Paging(b.tradeWindow.transform, b.gameObject);
		}

		/// <summary>
		/// The window in which a script lets the player choose one of the party's items.
		/// </summary>
		static void ChooseItem()
		{
			ChooseItem c = Add<ChooseItem>("ChooseItem");
			TradeRows(c, c.window.gameObject, c.itemParent, c.pages);
			Caption(c.buttonChoose, c.gameObject, "chooseItem");
			c.buttonChoose.gameObject.AddComponent<CraftyLocalize>().key = "text_choose";
			Button("BtCancel", c.window.transform, c.gameObject, "CancelChooseItem", "text_cancel");
			Paging(c.window.transform, c.gameObject);
		}

		/// <summary>
		/// The loot window: its item pages, the heroes to drop an item on, paging, take all, close.
		/// </summary>
		static void Loot()
		{
			LootController loot = Add<LootController>("Loot");
			Into(loot, loot.lootWindow.gameObject);
			ItemRows<ItemLootView>(loot, loot.itemParent, out loot.pages);
			loot.chars = Cells<DropCharView>(loot.lootWindow.transform, Enumerable.Range(1, 7).Select(i => "dropchar" + i).ToArray());
			foreach (DropCharView c in loot.chars)
				c.gameObject.AddComponent<BoxCollider>();
			Button("BtPrevPage", loot.lootWindow.transform, loot.gameObject, "flipPage", "<");
			Button("BtNextPage", loot.lootWindow.transform, loot.gameObject, "flipPage", ">");
			Button("BtAutoLoot", loot.lootWindow.transform, loot.gameObject, "autoLoot", "text_autoloot");
			Button("BtCloseLoot", loot.lootWindow.transform, loot.gameObject, "confirmCloseLoot", "text_close");
		}

		/// <summary>
		/// The pause menu: btSave (showing its caption), btSettings, btLoad and btExit tell the menu
		/// that they were clicked.
		/// </summary>
		static void PauseMenu()
		{
			PauseMenu pause = Add<PauseMenu>("PauseMenu");
			None(pause.btSave, "targetLabel");
			pause.btSave.targetLabel = pause.btSave.gameObject.AddComponent<UILabel>();
			pause.btSave.gameObject.AddComponent<CraftyLocalize>().key = "text_savegame";
			Sends(pause.btSave.gameObject, pause.gameObject, "OnButtonClick");
			Button("btSettings", pause.transform, pause.gameObject, "OnButtonClick", "text_settings");
			Button("btLoad", pause.transform, pause.gameObject, "OnButtonClick", "text_loadgame");
			Button("btExit", pause.transform, pause.gameObject, "OnButtonClick", "text_exit");
		}

		/// <summary>
		/// The settings in their hidden panel: the volumes 0..10, each a slider with its input (showing
		/// the value, reporting to the slider) and its buttons ButtonDown and ButtonUp (pressed and
		/// let go); the resolution and quality lists showing their choice; the checkboxes for full
		/// screen (telling the settings) and mouse look, each with its caption and check mark;
		/// btSettingsOk and btCloseSettings. The quality list holds its entries as set in the scene,
		/// and the town's weather its sun, which the quality switches with the shadows.
		/// </summary>
		static void Settings(MCP mcp)
		{
			SettingsScreen ss = Add<SettingsScreen>("Settings");
			Transform panel = ss.mainPanel.transform;
			foreach (CraftySlider slider in new CraftySlider[] { ss.volMaster, ss.volMusic, ss.volSound }) {
				slider.transform.parent = panel;
				slider.max = 10;
				slider.gameObject.AddComponent<UISlider>();
				slider.input.label = slider.input.gameObject.AddComponent<UILabel>();
				slider.input.eventReceiver = slider.gameObject;
				foreach (string bt in new string[] { "ButtonDown", "ButtonUp" }) {
					GameObject b = Add<UILabel>(bt, slider.transform).gameObject;
					b.GetComponent<UILabel>().text = bt == "ButtonDown" ? "-" : "+";
					Sends(b, slider.gameObject, "OnButtonPress");
					b.GetComponent<UIButtonMessage>().trigger = UIButtonMessage.Trigger.OnPress;
					UIButtonMessage release = b.AddComponent<UIButtonMessage>();
					release.target = slider.gameObject;
					release.functionName = "OnButtonRelease";
					release.trigger = UIButtonMessage.Trigger.OnRelease;
				}
			}
			foreach (UICraftyPopupList list in new UICraftyPopupList[] { ss.ddRes, ss.ddQuality }) {
				list.transform.parent = panel;
				list.textLabel = list.gameObject.AddComponent<UILabel>();
				list.gameObject.AddComponent<BoxCollider>();
			}
			foreach (UICheckbox cb in new UICheckbox[] { ss.cbFull, ss.cbAdsini }) {
				cb.transform.parent = panel;
				cb.gameObject.AddComponent<UILabel>();
				cb.gameObject.AddComponent<CraftyLocalize>().key = cb == ss.cbFull ? "text_fullscreen" : "text_mouselook";
				cb.gameObject.AddComponent<BoxCollider>();
				cb.checkSprite = Add<UISprite>("check", cb.transform);
				cb.checkSprite.spriteName = "check";
				cb.checkSprite.alpha = 0f;
			}
			ss.ddQuality.items = new List<string> { "text_qualityauto", "text_quality1", "text_quality2", "text_quality3", "text_quality4" };
			mcp.townPrefab.usws.sun = Add<Light>("sun", mcp.townPrefab.usws.transform);
			ss.cbFull.eventReceiver = ss.gameObject;
			ss.cbFull.functionName = "OnFullscreenSwitch";
			Button("btSettingsOk", panel, ss.gameObject, "OnButtonClick", "text_ok");
			Button("btCloseSettings", panel, ss.gameObject, "OnClose", "text_close");
		}

		/// <summary>
		/// The message box: its text and the button that closes it, in its hidden window.
		/// </summary>
		static void Messagebox()
		{
			Messagebox box = Add<Messagebox>("Messagebox");
			box.text.transform.parent = box.window.transform;
			Button("closeMessageBox", box.window.transform, box.gameObject, "closeMessageBox", "text_ok");
			box.window.SetActive(false);
		}

		/// <summary>
		/// The question box: its text and the buttons confirmOk and confirmCancel in its window.
		/// </summary>
		static void Confirmbox()
		{
			Confirmbox box = Add<Confirmbox>("Confirmbox");
			box.text.transform.parent = box.confirmWindow.transform;
			box.background.transform.parent = box.confirmWindow.transform;
			Button("confirmOk", box.confirmWindow.transform, box.gameObject, "confirmOk", "text_yes");
			Button("confirmCancel", box.confirmWindow.transform, box.gameObject, "confirmCancel", "text_no");
		}

		/// <summary>
		/// The choice at the pointer: buttons bt1..bt3 showing their caption, which forward a click
		/// and the tooltip to it; and the UI camera at whose pointer it opens.
		/// </summary>
		static void ContextAction()
		{
			Add<UICamera>("UICamera").gameObject.AddComponent<Camera>().orthographic = true;
			ContextAction ca = Add<ContextAction>("ContextAction");
			ca.bg.transform.parent = ca.win.transform;
			foreach (UICraftyImageButton bt in new UICraftyImageButton[] { ca.bt1, ca.bt2, ca.bt3 }) {
				bt.transform.parent = ca.win.transform;
				None(bt, "targetLabel");
				bt.targetLabel = bt.gameObject.AddComponent<UILabel>();
				ForwardEvent fe = bt.gameObject.AddComponent<ForwardEvent>();
				fe.target = ca.gameObject;
				fe.Click = "ExecAction";
				fe.Tooltip = "ExecTooltip";
				bt.gameObject.AddComponent<BoxCollider>();
			}
			ca.win.SetActive(false);
		}

		/// <summary>
		/// The number box: the question, the input (showing the number) that submits to the box,
		/// and the buttons inputOk, inputCancel, inputMore and inputLess.
		/// </summary>
		static void InputBox()
		{
			CraftyInputBox box = Add<CraftyInputBox>("InputBox");
			box.input.label = box.input.gameObject.AddComponent<UILabel>();
			foreach (string bt in new string[] { "inputOk", "inputCancel", "inputMore", "inputLess" })
				Button(bt, box.window.transform, box.gameObject, bt, bt == "inputMore" ? "+" : bt == "inputLess" ? "-" : "text_" + bt.Substring(5).ToLower());
		}

		/// <summary>
		/// The list of choices: headline, text, the row prefab (its caption on the row, which is
		/// clicked), the back button btBack and the close button onCloseClick, in its hidden panel.
		/// </summary>
		static void MultiChoiceBox()
		{
			MultiChoiceBox mcb = Add<MultiChoiceBox>("MultiChoiceBox");
			Transform box = mcb.pnlBox.transform;
			foreach (Component c in new Component[] { mcb.lblHeadline, mcb.lblText, mcb.spBackground, mcb.choiceGrid.transform, mcb.btBack.transform })
				c.transform.parent = box;
			mcb.btBack.AddComponent<UISprite>();
			mcb.btBack.AddComponent<UILabel>();
			mcb.btBack.AddComponent<CraftyLocalize>().key = "text_back";
			Sends(mcb.btBack, mcb.gameObject, "onBackClick");
			Button("onCloseClick", box, mcb.gameObject, "onCloseClick", "text_close");
			MultiChoiceBoxChoice row = Prefab<MultiChoiceBoxChoice>(mcb, "prefabSinglechoice");
			None(row, "mcb", "lblCaption");
			row.lblCaption = row.gameObject.AddComponent<UILabel>();
			row.gameObject.AddComponent<BoxCollider>();
			row.defaultColor = Color.white;
			row.highlightColor = Color.yellow;
			mcb.pnlBox.gameObject.SetActive(false);
		}

		/// <summary>
		/// The choice of heroes: its text and okButton in its hidden panel; the heroes are clicked
		/// in the portrait bar.
		/// </summary>
		static void CharChoice()
		{
			CharChoiceBox ccb = Add<CharChoiceBox>("CharChoiceBox");
			ccb.choiceText.gameObject.AddComponent<UIAnchor>();
			ccb.choiceText.transform.parent = ccb.boxPanel.transform;
			ccb.okButton.transform.parent = ccb.boxPanel.transform;
			None(ccb.okButton, "targetLabel");
			ccb.okButton.targetLabel = ccb.okButton.gameObject.AddComponent<UILabel>();
			ccb.okButton.gameObject.AddComponent<CraftyLocalize>().key = "text_ok";
			Sends(ccb.okButton.gameObject, ccb.gameObject, "confirmSelection");
			ccb.boxPanel.gameObject.SetActive(false);
		}

		/// <summary>
		/// The dialog: text, headline, picture, and the choice buttons choice1..choice6 under its
		/// choice panel, each showing its caption and telling the dialog that it was clicked.
		/// </summary>
		static void Dialog()
		{
			Dialog dlg = Add<Dialog>("Dialog");
			dlg._text.gameObject.AddComponent<UIAnchor>();
			dlg.btChoice = new UIImageButton[6];
			dlg.btChoiceText = new UILabel[6];
			for (int i = 0; i < 6; i++) {
				dlg.btChoiceText[i] = Add<UILabel>("choice" + (i + 1), dlg.pnlChoice.transform);
				dlg.btChoice[i] = dlg.btChoiceText[i].gameObject.AddComponent<UIImageButton>();
				Sends(dlg.btChoice[i].gameObject, dlg.gameObject, "closeDialog");
			}
			// a dialog without buttons closes with a click on it
			Sends(dlg.pnlMain.gameObject, dlg.gameObject, "cancelDialog");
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
			for (int i = 0; i < 21; i++)
				Slot(cs.tabs[0], string.Format("inventory{0:D2}", i + 1), Item.EquipType.inventory, new Vector3(i % 7 * 40, -100 - i / 7 * 40, 0));
			for (int i = 0; i < PlayerCharacter.equipslots.Length; i++) {
				string key = PlayerCharacter.equipslots[i];
				Slot(cs.tabs[0], "et_" + key, (Item.EquipType)Enum.Parse(typeof(Item.EquipType), key.Replace("left", "").Replace("right", "")), new Vector3(-300, -100 - i * 40, 0));
			}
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
				cs.skills.group1 = Groups(cs.skills, 0, 100, 101, 105), cs.skills.group2 = Groups(cs.skills, 300, 102, 104, 103, 106),
				cs.spells.group1 = Groups(cs.spells, 0, 192, 195, 198, 200), cs.spells.group2 = Groups(cs.spells, 300, 193, 197, 202)
			}.SelectMany(g => g).ToArray();
			OneListingLine row = Prefab<OneListingLine>(groups[0], "oneLinePrefab");
			None(row, "slc");
			row.btLevelup.transform.localPosition = new Vector3(180, 0, 0);
			row.atpa.transform.localPosition = new Vector3(260, 0, 0);
			Caption(row.btLevelup.gameObject, row.gameObject, "doLevelup", "+");
			foreach (CraftyListingGroup g in groups)
				g.oneLinePrefab = row.gameObject;
		}

		static void Slot(UIPanel inventory, string name, Item.EquipType type, Vector3 at)
		{
			CraftyDDContainer slot = Add<CraftyDDContainer>(name, inventory.transform);
			slot.type = type;
			slot.transform.localPosition = at;
			slot.gameObject.AddComponent<BoxCollider>();
		}

		/// <summary>
		/// A column (at x) of listing groups of a tab, one per group id, each filled with rows of the
		/// row prefab.
		/// </summary>
		static CraftyListingGroup[] Groups(Component page, float x, params int[] ids)
		{
			CraftyListingGroup[] groups = new CraftyListingGroup[ids.Length];
			for (int i = 0; i < ids.Length; i++) {
				groups[i] = Add<CraftyListingGroup>("group" + ids[i], page.transform);
				groups[i].transform.localPosition = new Vector3(x, 0, 0);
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
		/// The divided party: the marker of a group that stands apart, with the trigger that tells
		/// the location when the walking group comes within reach of it.
		/// </summary>
		static void MultiParty()
		{
			MultiPartyHandling mph = Add<MultiPartyHandling>("MultiParty");
			SphereCollider reach = Prefab<OtherPartyBehaviour>(mph, "otherPartyPrefab").gameObject.AddComponent<SphereCollider>();
			reach.isTrigger = true;
			reach.radius = 2f;
		}

		/// <summary>
		/// The questbook: its window holds the category buttons (named after their category, the
		/// caption its first letter), the list of headlines and entries (rows clicked by their
		/// name, their text on the row), the entry's text in the content panel that the code fades
		/// out when the category changes, the main quest map button and close.
		/// </summary>
		static void Questbook()
		{
			QuestbookControl qb = Add<QuestbookControl>("Questbook");
			None(qb, "questbook");
			qb.questbook = qb.window;
			foreach (string cat in new string[] { "quests", "tips", "help", "places" }) {
				GameObject bt = Add<UILabel>("questbook_cat_" + cat, qb.window.transform).gameObject;
				bt.AddComponent<UICraftyTooltipEvent>().tipHeadline = bt.name;
				bt.AddComponent<UIButton>().tweenTarget = bt;
				bt.tag = "oneLetterButton";
				Sends(bt, qb.gameObject, "selectArea");
			}
			None(qb.csList, "panel");
			qb.csList.panel = qb.listPanel.gameObject.AddComponent<CraftyDraggablePanel>();
			None(qb.csContent, "panel");
			qb.csContent.panel = qb.contentPanel.gameObject.AddComponent<CraftyDraggablePanel>();
			foreach (UILabel l in new UILabel[] { qb.contentFirstletter, qb.contentFirstpara, qb.contentText })
				l.transform.parent = qb.contentPanel.transform;
			Prefab<UILabel>(qb, "prefabHeadline");
			QuestbookEntry entry = Prefab<QuestbookEntry>(qb, "prefabEntry");
			None(entry, "lbl");
			entry.lbl = entry.gameObject.AddComponent<UILabel>();
			entry.gameObject.AddComponent<BoxCollider>();
			entry.selected = Color.yellow;
			qb.mainquestMap.AddComponent<UILabel>();
			qb.mainquestMap.AddComponent<CraftyLocalize>().key = "text_mainquestmap";
			Sends(qb.mainquestMap, qb.gameObject, "openMainquestMap");
			Button("closeQuestbook", qb.transform, qb.gameObject, "close", "text_close");
		}

		/// <summary>
		/// The main quest map: the nine pieces and the false one, each a sprite of its piece, and
		/// the close button closeMapdisp.
		/// </summary>
		static void MainquestMap()
		{
			MainquestMapDisplay map = Add<MainquestMapDisplay>("MainquestMap");
			map.realpiece = Cells<UISprite>(map.transform, "piece1", "piece2", "piece3", "piece4", "piece5", "piece6", "piece7", "piece8", "piece9");
			foreach (UISprite piece in map.realpiece)
				piece.spriteName = "mappiece" + piece.name.Substring(5);
			map.falsepiece.spriteName = "mappiece_false";
			Button("closeMapdisp", map.transform, map.gameObject, "closeMapdisp", "text_close");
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

		static T[] Cells<T>(Transform parent, params string[] names) where T : Component
		{
			return names.Select(name => Add<T>(name, parent)).ToArray();
		}

		/// <summary>
		/// The character generator: the fourteen cells named after their attributes, the base values,
		/// the buttons, the class list and the name inputs reporting to it, and the language's
		/// broadcast that names the cells.
		/// </summary>
		static void CharacterGenerator()
		{
			CharacterGenerator cg = Add<CharacterGenerator>("CharacterGenerator");
			Transform w = cg.window.transform;
			cg.positiveVals = Cells<oneEntry>(w, "MU", "KL", "CH", "FF", "GE", "IN", "KK");
			cg.negativeVals = Cells<oneEntry>(w, "AG", "HA", "RA", "GG", "TA", "NG", "JZ");
			foreach (oneEntry cell in cg.positiveVals.Concat(cg.negativeVals))
				cell.gameObject.AddComponent<BoxCollider>();
			cg.baseValues = Cells<UILabel>(w, "sizeWeight", "energies", "money", "birthdayGifts");
			cg.baseCaptions = Cells<UILabel>(w, "sizeCaption", "energyCaption", "moneyCaption", "godGifts");
			cg.classDD.textLabel = cg.classDD.gameObject.AddComponent<UILabel>();
			cg.classDD.gameObject.AddComponent<BoxCollider>();
			cg.classDD.eventReceiver = cg.gameObject;
			cg.classDD.functionName = "OnClassChange";
			foreach (UIInput name in new UIInput[] { cg.shortName, cg.longName }) {
				name.label = name.gameObject.AddComponent<UILabel>();
				name.eventReceiver = cg.gameObject;
				name.functionName = "OnNameTyped";
			}
			Sends(cg.btGender.gameObject, cg.gameObject, "OnToggleGender");
			Sends(cg.btRoll.gameObject, cg.gameObject, "OnRoll");
			Sends(cg.btExchange.gameObject, cg.gameObject, "OnExchange");
			Sends(cg.btSave.gameObject, cg.gameObject, "OnSave");
			// the gender button's caption is the gender, which the generator writes
			foreach (UICraftyImageButton b in new UICraftyImageButton[] { cg.btRoll, cg.btExchange, cg.btSave })
				b.targetLabel.gameObject.AddComponent<CraftyLocalize>().key = "chartext_" + b.name.Substring(2).ToLower();
			Button("BtPrevious", w, cg.gameObject, "changeImage", "chartext_previous");
			Button("BtNext", w, cg.gameObject, "changeImage", "chartext_next");
			Button("btName", w, cg.gameObject, "regenName", "chartext_newname");
			Button("btNew", w, cg.gameObject, "OnNew", "chartext_new");
			Button("btHeroes", w, cg.gameObject, "OnLoad", "chartext_load");
			Button("btCloseGenerator", w, cg.gameObject, "close", "text_close");
			Add<CraftyLocaBroadcast>("LocaBroadcast").additionalReceivers = new GameObject[] { cg.gameObject };
		}

		/// <summary>
		/// The list of saved heroes at the temple: its rows in a table inside the scrolled panel, the
		/// window's anchor, the close button.
		/// </summary>
		static void CharLoadScreen()
		{
			CharLoadScreen cls = Add<CharLoadScreen>("CharLoadScreen");
			cls.window.AddComponent<UIAnchor>();
			cls.tbl.transform.parent = cls.scroller.transform;
			None(cls.scrollbarControl, "panel");
			cls.scrollbarControl.panel = cls.scroller;
			Prefab<oneLoadableChar>(cls, "charPrefab").gameObject.AddComponent<BoxCollider>();
			Button("btCloseList", cls.transform, cls.gameObject, "closeLoadScreen", "text_close");
		}

		/// <summary>
		/// The portrait bar: seven portraits side by side as DDCharacters lays them out, each clicked
		/// and dragged on its collider, with its state icons (state1..) on its foreground, which an
		/// empty slot hides, its highlight (charhl, shown while the hero is chosen) and its remove
		/// button (remove0..) shown in party edit mode.
		/// </summary>
		static void Partybar()
		{
			DDCharacters dd = Add<DDCharacters>("Partybar");
			for (int i = 0; i < 7; i++) {
				CharacterView cv = Add<CharacterView>("char" + i, dd.transform);
				cv.transform.localPosition = new Vector3(i * (dd.width + dd.spacing), dd.fixedTop, 0f);
				cv.gameObject.AddComponent<BoxCollider>();
				cv.gameObject.AddComponent<UICraftyColorTint>();
				cv.charhl.gameObject.AddComponent<UISprite>().spriteName = "charhl";
				cv.charhl.gameObject.SetActive(false);
				cv.statDisplay = Cells<UISprite>(cv.charfg.transform, "state1", "state2", "state3", "state4");
				Button("remove" + i, cv.peMode.transform, cv.gameObject, "PartyRemove", "chartext_removebt");
				cv.peMode.SetActive(false);
			}
		}


		/// <summary>
		/// The walking party with its camera, kept across level loads: the party turns with the
		/// mouse and the Horizontal axis, its camera tilts.
		/// </summary>
		static void Party(MCP mcp)
		{
			GameObject party = mcp.currentParty;
			party.transform.parent = null;
			party.AddComponent<CharacterController>();
			party.AddComponent<CharacterMotor>();
			party.AddComponent<CraftyMouseLook>().axes = CraftyMouseLook.RotationAxes.MouseX;
			party.AddComponent<CraftyInputController>().rotationSpeed = 90f;
			mcp.partycam.transform.SetParent(party.transform, false);
			mcp.partycam.tag = "MainCamera";
			mcp.partycam.AddComponent<Camera>();
			mcp.partycam.AddComponent<CraftyMouseLook>().axes = CraftyMouseLook.RotationAxes.MouseY;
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
		/// The console's output and input (showing its text) lie in its window; the input submits to
		/// the console.
		/// </summary>
		static void Console()
		{
			CraftyConsole con = Add<CraftyConsole>("Console");
			con.consoleout.transform.parent = con.igconsole.transform;
			con.consolein.transform.parent = con.igconsole.transform;
			con.consolein.label = con.consolein.gameObject.AddComponent<UILabel>();
			con.consolein.eventReceiver = con.gameObject;
			con.consolein.functionName = "OnConsoleSubmit";
		}
	}
}
