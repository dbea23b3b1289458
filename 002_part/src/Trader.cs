/*
 * Runs a shop scene for a town trader and, through TraderMarketplace, for market stalls. Menu
 * commands open a buy window with the trader's stock or a sell window with party items, the player
 * fills a cart, and a barter prompt uses a persuasion skill check to adjust the cart price before
 * money and items change hands. The trader's mood is stored in val1 of a building state from
 * MCP.cp.getBuildingState, clamped to 1..10, and feeds both TraderTools and the skill check
 * penalty. The house setter must resolve td and initController must build tt before a window
 * opens. gotweentest moves its transform along a named spline in an endless loop.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using PRIVIVAN;
using PRIVIVAN.Model;

public class Trader : InsideSceneController,ITrader {
	protected int currentPage = 1;
	protected int pageCnt = 1;
	
	public UIPanel tradeWindow;
	public GameObject itemPrefab;

	public List<Transform> pages;
	
	public UILabel labelAction, labelType, labelTradername, labelItem;
	public UILabel labelPrice, labelWeight;
	public UILabel cartWeight, cartPrice, cartCount;
	public UILabel labelWealth;
	
	public UICraftyImageButton btStartBarter;
	public UIInput numOfItems;
	
	public UITexture textureCurrentItem;
	public UITexture textureBarterer;
	
	public UIPanel panelCount;
	public CraftyDraggablePanel itemParent;
	
	protected PRIVIVAN.Model.ItemSet cart;
	protected PRIVIVAN.Model.ItemSet salesset;
	protected int traderid;
	protected PRIVIVAN.Model.TraderData td;
	protected ItemTradeView citem;
	
	/// <summary>
	/// The cart total, computed by updateCart as unit price times count, and the base price for
	/// barter.
	/// </summary>
	protected int storedCartPrice;
	
	/// <summary>
	/// tradewindowOpen decides whether leave closes the window or leaves the scene, and
	/// tradewindowBuy picks the buy or sell direction everywhere else.
	/// </summary>
	protected bool tradewindowOpen;
	protected bool tradewindowBuy;
	
	protected TraderTools tt;
	protected PRIVIVAN.Model.BuildingState bs;
	protected GlobalSettings.TraderSettings ts;

	void Start() {
		if (tradeWindow.gameObject.activeSelf) tradeWindow.gameObject.SetActive(false);
	}
	
	public override GameObject house {
		set {
			base.house = value;
			// bd.ut2 is parsed as an index into the trader list of the current location, which
			// must be a TownView.
			traderid = Convert.ToInt32(bd.ut2);
			td = (MCP.mInst.currentLocation as TownView).trader[traderid];
		}
	}
	
	public override string getLocationCap() {
		CraftyLocalization cl = CraftyLocalization.instance;
		string format = cl.Get("text_insidelocation");
		string trname = td.name;
		string cur = MCP.mInst.currentLocation.displayname;
		return String.Format(format,trname,cur);
	}
	
	public override bool handles(string which) {
		if (which == "trader1") return true;
		if (which == "trader_gen") return true;
		if (which == "trader_weap") return true;
		if (which == "trader_herbs") return true;
		return false;
	}
	
	public override void setMenu() {
		MCP.setMenu(
			new int[] {
				(int)CmdBasic.talk,
				(int)CmdBasic.traderbuy,
				(int)CmdBasic.tradersell,
				(int)CmdBasic.leave
			}, 
			new string[] {
				"text_speak",
				"text_buygoods",
				"text_sellgoods",
				"text_leavestore"
			}
		);
	}

	private void setMenuBuySell() {
		btStartBarter.targetLabel.text = CraftyLocalization.Loca(tradewindowBuy? "text_buygoods" : "text_sellgoods").ToUpper();
		MCP.setMenu(
			new int[] {
				(int)CmdBasic.startbarter,
				(int)CmdBasic.leave
			}, 
			new string[] {
				tradewindowBuy? "text_buygoods" : "text_sellgoods",
				"text_cancel"
			}
		);
	}
		
	public override void initController() {
		base.initController();
		ts = GlobalSettings.trader;
		string curloc = MCP.mInst.currentLocation.intname;
		bs = MCP.cp.getBuildingState(curloc, "trader_" + bd.ut1);
		// A val1 of 0 means no mood exists yet, so one is rolled on the first visit and stamped
		// with the current time.
		if (bs.val1 == 0) {
			bs.val1 = Dice.roll(6,0,1);
			bs.time = MCP.cTime;
		}
		tt = new TraderTools(itemParent, itemPrefab, pages);
		tt.traderMood = bs.val1;
		(tradeWindow.GetComponent<TraderWindow>()).ctgt = this;
		
		debugInfo = "Trader mood "+bs.val1;
	}
	
	private void modifyTraderMood(int delta) {
		bs.val1 += delta;
		// For example, mood 9 with delta +3 becomes 10, and mood 2 with delta -5 becomes 1.
		bs.val1 = Mathf.Clamp(bs.val1, 1, 10);
		tt.traderMood = bs.val1;
		
		debugInfo = "Trader mood "+bs.val1;
	}
	
	public void initiateBarter() {
		// barterCount restarts for each new barter; startBarter raises it on every attempt,
		// retries included, and barterCallback compares it with maxBarterRetry.
		tt.barterCount = 0;
		startBarter();	
	}
	
	public override void handleMenuClick(int clickid) {
		switch(clickid) {
		case (int)CmdBasic.talk:
			StartDialog();
			break;
		case (int)CmdBasic.traderbuy:
			OpenBuy();
			break;
		case (int)CmdBasic.tradersell:
			OpenSell();
			break;
		case (int)CmdBasic.leave:
			if (tradewindowOpen) CloseTrade(); else Leave();
			break;
		case (int)CmdBasic.startbarter:
			initiateBarter();
			break;
		}
	}
			
	public void CloseTrade() {
		// Clears the same kind of highlight that ItemClicked set for the current direction.
		if (tradewindowBuy) {
			MCP.HighlightMultiCharacter(null);
		} else {
			MCP.HighlightCharacter(null);
		}
		NGUITools.SetActive(tradeWindow.gameObject, false);
		setMenu();
		tradewindowOpen = false;
	}
	
	public void fillTraderItems() {
		td.items.sort();
		tt.fillItems(td.items, this);
	}
	
	public override void Open(GameObject scene) {
		music = "trade";
		base.Open(scene);
	}
	
	public void fillPartyItems() {
		salesset = MCP.cp.ap.getInventoryForSale(0.5f);
		tt.fillItems(salesset, this);
	}	
	
	public void OpenBuy() {
		// Each opening resets the suggested percentage and sets the cap to 50; every rejected
		// offer then lowers the cap.
		tt.lastBarter = 0;
		tt.maxBarter = 50;
		tradewindowBuy = true;
		tradewindowOpen = true;
		setMenuBuySell();
		NGUITools.SetActive(tradeWindow.gameObject, true);
		fillTraderItems();
		updateBartererImage();
		resetCart();
	}
	
	public void OpenSell() {
		tt.lastBarter = 0;
		tt.maxBarter = 50;
		tradewindowBuy = false;
		tradewindowOpen = true;
		setMenuBuySell();
		NGUITools.SetActive(tradeWindow.gameObject, true);
		fillPartyItems();
		updateBartererImage();		
		resetCart();
	}
	
	public void updateBartererImage() {
		textureBarterer.mainTexture = MCP.cp.ap.character[tt.currentBarterer].charpicTex;
	}
	
	public void resetCart() {
		cart = new PRIVIVAN.Model.ItemSet();
		CraftyLocalization cl = CraftyLocalization.instance;
		labelAction.text = cl.Get(tradewindowBuy? "text_traderbuyfrom" : "text_tradersellto");
		string ty = "text_tradermix";
		if (td.type == "kraeuter") ty = "text_traderherb";
		if (td.type == "waffen") ty = "text_traderweap";
		labelType.text = cl.Get(ty).ToUpper();
		labelTradername.text = td.name;
		labelItem.text = string.Empty;
		labelPrice.text = string.Empty;
		labelWeight.text = string.Empty;
		
		labelWealth.text = CraftyLocalization.LocaPrice(MCP.cp.ap.totalWealth, true);
		textureCurrentItem.gameObject.SetActive(false);
		NGUITools.SetActive(panelCount.gameObject, false);
		updateCart();
		try {
			// The validator rejects any character after which the text no longer parses as an int,
			// by returning (char)0. For example "12" plus '3' is accepted, while "12" plus 'a' or
			// a digit that overflows int is refused.
			numOfItems.validator = (currentText, nextChar)=>{
				try {
					Convert.ToInt32(currentText + nextChar);
				} catch(Exception) {
					return (char)0;
				}
				return nextChar;
			};
		} catch (Exception) {}
		
	}
	
	public void ItemClicked(ItemTradeView itv) {
		CraftyLocalization cl = CraftyLocalization.instance;

		citem = itv;
		if (!textureCurrentItem.gameObject.activeSelf) {
			NGUITools.SetActive(panelCount.gameObject, true);
			textureCurrentItem.gameObject.SetActive(true);
		}
		textureCurrentItem.mainTexture = itv.item.image;
		labelItem.text = cl.Get("item_"+itv.item.baseitem.id.ToString()+"_sin");
		labelPrice.text = cl.GetPrice(itv.price, false);
		labelWeight.text = cl.GetWeight(itv.item.baseitem.weight, false);
		numOfItems.text = itv.count.ToString();
		
		//Highlight and click to know who is using
		PRIVIVAN.Model.ItemSet.ItemEntry ie = itv.origitem;
		// When buying, party characters whose class can use the item are highlighted, and items
		// with no use restriction clear the highlight. When selling, the character listed as
		// originpc owns the item.
		if (tradewindowBuy) {
			if (!ie.item.baseitem.hascanuse) {
				MCP.HighlightMultiCharacter(null);
			} else {
				List<PlayerCharacter> choice = new List<PlayerCharacter>();
				foreach (PlayerCharacter pc in MCP.cp.active().character) {
					if (ie.item.baseitem.canuse(pc.klasse)) choice.Add(pc);
				}
				MCP.HighlightMultiCharacter(choice.ToArray());
			}
		} else {
			MCP.HighlightCharacter(MCP.cp.active().character[ie.originpc]);
		}
	}
	
	/// <summary>
	/// An entry whose count reaches zero is removed from the cart so that it no longer counts in
	/// the totals.
	/// </summary>
	public void itemSetCount(int count) {
		citem.count = count;
		cart.SetItemEntry(citem.origitem, citem.count, citem.origitem.price);
		if (count == 0) cart.entry.Remove(cart.GetItemEntry(citem.origitem));
		numOfItems.text = citem.count.ToString();
		updateCart();
	}
	
	/// <summary>
	/// Empty or unparseable text is treated as 0, which removes the item from the cart.
	/// </summary>
	public void itemSetCountStr(string inputtext) {
		try {
			itemSetCount(Convert.ToInt32(inputtext));
		} catch(Exception) {
			itemSetCount(0);
		}
	}
	
	/// <summary>
	/// Buying has no upper limit, and "less" does nothing when the item is not in the cart. Selling
	/// is capped at the owned count, so with 3 owned and 3 in the cart "more" stays at 3; neither
	/// direction goes below 0.
	/// </summary>
	public void changeItemCount(GameObject sender) {
		if (tradewindowBuy) {
			PRIVIVAN.Model.ItemSet.ItemEntry ie = cart.GetItem(citem.item);
			if (sender.name == "BtMore") {
				if (ie.item != null) itemSetCount(ie.item.count+1);
				else itemSetCount(1);
			} else {
				if (ie.item != null && ie.item.count > 0) itemSetCount(ie.item.count-1);
			}
		} else {
			PRIVIVAN.Model.ItemSet.ItemEntry ie = cart.GetItemEntry(citem.origitem);
			if (sender.name == "BtMore") {
				int newc = 1;
				if (ie.item != null) {
					if (ie.item.count < citem.item.count) {
						newc = ie.item.count+1;
					} else {
						newc = ie.item.count;
					}
				}				
				itemSetCount(newc);
			} else {
				int newc = 0;
				if (ie.item != null && ie.item.count > 0) newc = ie.item.count -1;
				itemSetCount(newc);
			}
		}
	}
	
	public void flipPage(GameObject sender) {
		tt.flipPage(sender.name == "BtNextPage", pageCnt, ref currentPage);
	}

	public void changeBarterer(GameObject sender) {
		tt.changeBarterer(sender.name == "BtNext");
		updateBartererImage();
	}

	/// <summary>
	/// For example, entries priced 15 with count 3 and 10 with count 1 total 55. A total of 0
	/// disables the barter button and the first menu entry.
	/// </summary>
	public void updateCart() {
		CraftyLocalization cl = CraftyLocalization.instance;
		int weight = 0;
		int slots = 0;
		storedCartPrice = 0;
		foreach(PRIVIVAN.Model.ItemSet.ItemEntry ie in cart.entry) {
			weight += ie.item.weight;
			slots += ie.item.slots;
			storedCartPrice += ie.price * ie.item.count;

		}
		cartWeight.text = cl.GetWeight(weight, false);
		cartPrice.text = cl.GetPrice(storedCartPrice, true);
		cartCount.text = String.Format(cl.Get("text_tradercartamount"),slots.ToString());
		MCP.disableMenuButton(0,storedCartPrice == 0);
		btStartBarter.isEnabled = (storedCartPrice != 0);
	}
	
	public void startBarter() {
		tt.barterCount++;
		CraftyLocalization cl = CraftyLocalization.instance;
		string barSuffix = tradewindowBuy? "_buy" : "_sell";
		string barterText = String.Format(cl.Get("text_askbarter"+barSuffix), cl.GetPrice(storedCartPrice, true));
		// The cap of 50 allows at most half off, so a party with less than half the cart price,
		// for example under 50 for a cart of 100, cannot buy at all.
		if (tradewindowBuy && MCP.cp.active().totalWealth < storedCartPrice*0.5f) {
			Messagebox.show("text_notenoughmoney_short");
		} else {
			CraftyInputBox.Show(barterText, 50, tt.lastBarter, barterCallback);
		}
	}
	
	/// <summary>
	/// An offer of 0 accepts the full price and may change mood once the price reaches noBarterMin.
	/// An offer above the cap ends the trade. Any other offer lowers the cap to val-1 and makes an
	/// "ueberreden" check at floor(val/-2.5) minus mood; for example val 20 and mood 3 give -8-3 =
	/// -11.
	/// </summary>
	public void barterCallback(bool success, int val) {
		Debug.Log("barterCallback: ts = "+ts);
		int storedprice = storedCartPrice;
		string txadd = tradewindowBuy? "_buy" : "_sell";
		if (success) {
			tt.lastBarter = val;
			bool finish = false;
			if (val == 0) {
				Messagebox.show("text_nobarter");
				finish = true;
				if (storedprice >= ts.noBarterMin) modifyTraderMood(ts.noBarterMod);
			} else if (val > tt.maxBarter) {
				Messagebox.show("text_failbarterend"+txadd);
				modifyTraderMood(ts.maxBarterMod);
				CloseTrade();
			} else {
				tt.maxBarter = val - 1;
				PRIVIVAN.Model.PlayerCharacter pc = MCP.cp.active().character[tt.currentBarterer];
				int modifier = Mathf.FloorToInt(val/-2.5f) - bs.val1;
				PRIVIVAN.Dice.SkillRoll sr = pc.checkSkill("ueberreden", modifier);
				if (sr.isSuccess) {
					if (tradewindowBuy) {
						// For example, 20 percent turns a price of 200 into 160 when buying and
						// into 240 when selling.
						storedprice = Mathf.RoundToInt(storedprice * ((100f-val)/100f));
					} else {
						storedprice = Mathf.RoundToInt(storedprice * ((100f+val)/100f));
					}
					finish = true;
					Messagebox.show("text_okbarter"+txadd);
					// Only a plain success changes the mood, and any other successful result
					// leaves it as it is.
					if (sr.res == PRIVIVAN.Dice.RollResult.success) modifyTraderMood(ts.succBarterMod);
				} else {
					// A critical failure or reaching maxBarterRetry ends the trade; any other
					// failure shows a message and then calls startBarter again.
					if (sr.res == PRIVIVAN.Dice.RollResult.criticalfailure || tt.barterCount >= ts.maxBarterRetry) {
						Messagebox.show("text_failbarterend"+txadd);
						if (sr.res == PRIVIVAN.Dice.RollResult.criticalfailure) modifyTraderMood(ts.critfailBarterMod);
						else modifyTraderMood(ts.maxBarterRetryMod);
						CloseTrade();
					} else {
						Messagebox.show("text_failbarter"+txadd, startBarter);
					}
				}
			}
			if (finish) {
				// Buying passes a negative amount. If changeWealth throws RPGException, the window
				// and the cart stay as they were.
				if (payTrade(storedprice * (tradewindowBuy? -1 : 1))) {
					CloseTrade();
					modifyInventory();
				}
			}
		}
	}

	/// <summary>
	/// Bought goods go to LootController for distribution, and sold entries are taken from the
	/// character at each entry's originpc.
	/// </summary>
	private void modifyInventory() {
		if (tradewindowBuy) { //Buy, trader sells
			LootController.show(cart, true);
		} else { //Sell, trader buys
			PartyPart pp = MCP.cp.active();
			foreach (PRIVIVAN.Model.ItemSet.ItemEntry ie in cart.entry) {
				PlayerCharacter pc = pp.character[ie.originpc];
				pc.removeItemFromInventory(ie);
			}
		}
	}
	
	private bool payTrade(int amount) {
		try {
			MCP.cp.active().changeWealth(amount);
			return true;
		} catch (RPGException e) {
			Messagebox.show(e.Message);
			return false;
		}
	}

	private void StartDialog() {
		// "bonusbuy" raises the mood before the buy window opens.
		RandomDialog dia = new RandomDialog(td.type, MCP.cp, delegate(string act) {
			if (act == "bonusbuy") modifyTraderMood(ts.bonusBuyMod);
			if (act == "buy" || act == "bonusbuy") OpenBuy();
		});
		
		string section;
		switch(td.type) {
		case "kraeuter": section = "tipskraeuter"; break;
		case "waffen": section = "tipswaffen"; break;
		default: section = "tipsgemischt"; break;
		}
		dia.start(myname, section);
	}
	
	public void setPageCount(int cnt) {
		pageCnt = cnt;
		currentPage = 1;
	}
	
	public void OnInputChanged(UIInput sender) {
		if (sender == numOfItems) {
			itemSetCountStr(sender.text);
		}
	}
}

public class TraderMarketplace : Trader {
	public override bool needsSubscene {
		get { return false; }
	}
	
	/// <summary>
	/// Leaves at once and returns no coroutine.
	/// </summary>
	public override System.Collections.IEnumerator Leave() {
		LeaveNow();
		return null;
	}
	
	protected override string myname {
		get {
			CraftyLocalization cl = CraftyLocalization.instance;
			switch(bd.triggertyp) {
			case TriggerType.marktplatz_kraeuter: return cl.Get("text_marketherb");
			case TriggerType.marktplatz_waffen: return cl.Get("text_marketweap");
			default: return cl.Get("text_marketmix");
			}
		}
	}
	public override bool handles(string which) {
		if (which == TriggerType.marktplatz_gemischt.ToString()) return true;
		if (which == TriggerType.marktplatz_waffen.ToString()) return true;
		if (which == TriggerType.marktplatz_kraeuter.ToString()) return true;
		return false;
	}
	public override string getLocationCap() {
		CraftyLocalization cl = CraftyLocalization.instance;
		string format = cl.Get("text_insidelocation");
		string trname = myname;
		string cur = MCP.mInst.currentLocation.displayname;
		return String.Format(format,trname,cur);
	}

	/// <summary>
	/// Does not call the base setter; it loads BuildingData itself and takes td from the trigger
	/// type.
	/// </summary>
	public override GameObject house {
		set {
			bd = value.GetComponent<BuildingData>();
			if (bd == null) {
				throw new MissingComponentException("HouseController needs Component BuildingData attached");
			}
			td = TraderData.getMarket(bd.triggertyp);
		}
	}
	
	public override void leaveFinalize() {
		base.leaveFinalize();
		DepthOfFieldScatter dof = MCP.mInst.partycam.GetComponent<DepthOfFieldScatter>();
		dof.enabled = false;
	}
	
	public override void LeaveNow() {
		leaveFinalize();
	}
	
	/// <summary>
	/// Skips base.Open and turns on depth of field, which leaveFinalize turns off again.
	/// </summary>
	public override void Open(GameObject scene) {
		MCP.lockMovementScene = true;
		MusicControl.PlayAmbient("trade");
		DepthOfFieldScatter dof = MCP.mInst.partycam.GetComponent<DepthOfFieldScatter>();
		dof.enabled = true;
		enterPrepare();
	}
	
	public override void initController() {
		base.initController();
		Debug.Log("Initializing Marketplace Controller");
		ts = GlobalSettings.trader;
		Debug.Log("Initializing Marketplace Controller: ts = "+ts);
		string curloc = MCP.mInst.currentLocation.intname;
		Vector3 pos = bd.transform.position;
		// Overrides the state from the base call with a key built from the floored position, so
		// (12.7, 3.2) gives marketplace_12_3.
		string bstr = String.Format("{0}_{1}", Mathf.FloorToInt(pos.x), Mathf.FloorToInt(pos.y));
		bs = MCP.cp.getBuildingState(curloc, "marketplace_"+bstr);
		if (bs.val1 == 0) {
			bs.val1 = Dice.roll(6,0,1);
		}
		tt = new TraderTools(itemParent, itemPrefab, pages);
		tt.traderMood = bs.val1;
		
		// Stock is rerolled when none is stored or it has expired, and the new expiry is
		// floor(currentTime + 1), for example 4.3 gives 5; otherwise the stored stock is reused.
		if (bs.items == null || bs.expires == null || bs.expires < MCP.cTime) {
			td.items.rollChanceAndPrice(ts.marketPriceMin, ts.marketPriceMax);
			bs.items = td.items;
			bs.expires = new PRIVIVANTime(Mathf.Floor(MCP.currentTime + 1));
		} else {
			td.items = bs.items;
		}
		// A sold-out stall shows a message and leaves, and the return skips connecting the trade
		// window.
		if (td.items.entry.Count == 0) {
			Messagebox.show("text_marketsoldout");
			Leave();
			return;
		}
		
		(tradeWindow.GetComponent<TraderWindow>()).ctgt = this;
	}
}

public class gotweentest : MonoBehaviour {
	public GoTween _tween;
	
	void Start () {
		GoSpline spline = new GoSpline("dragonboatroute");
		// Follows the "dragonboatroute" spline for a duration of 800, facing the next node, and an
		// iteration count of -1 makes it restart from the beginning forever.
		_tween = Go.to (transform, 800, new GoTweenConfig().positionPath(spline,false,GoLookAtType.NextPathNode).setIterations(-1, GoLoopType.RestartFromBeginning));
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
