using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using PRIVIVAN;
using PRIVIVAN.Model;

/// <summary>
/// a no scene controller for the blacksmith.
/// </summary>
public class BlacksmithController : NoSceneController, ITrader
{
  private const int MenuSpeak = (int)CmdBasic.talk;
  private const int MenuChooseRepair = 24;
  private const int MenuRepair = 28;
  private const int MenuLeave = (int)CmdBasic.leave;

  private static float moodmultiplier;
  private GlobalSettings.BlacksmithSettings bs;

  //ui definitions
  public UIPanel tradeWindow;

  public GameObject itemPrefab;

  public List<Transform> pages;
  public UILabel labelTradername;
  public UILabel labelItem;
  public UILabel labelPrice;
  public UILabel labelState;
  public UILabel labelAction;

  public UITexture textureCurrentItem;
  public UITexture textureBarterer;
  public UITexture textureBlacksmith;

  public CraftyDraggablePanel itemParent;

  private TraderTools tt;

  private ItemTradeView citem;                // reference to the selected item

  private int pageCnt;                        // number of pages
  private int currentPage;                    // current page


  private BuildingState bldstate;

  public override string getLocationCap()
  {
    var cl = CraftyLocalization.instance;
    string who = myname;
    string inWhat = cl.Get("text_insidelocation");
    string location = cl.Get(MCP.mInst.currentLocation.displayname);
    return String.Format(inWhat, who, location);
  }

  /// <summary>
  /// handles the given building type.
  /// </summary>
  /// <param name="which">building type</param>
  /// <returns></returns>
  public override bool handles(string which)
  {
    if (which == "blacksmith")
      return true;
    return false;
  }

  /// <summary>
  /// sets the default menu.
  /// </summary>
  public override void setMenu()
  {
    MCP.setMenu(new int[] { MenuSpeak, MenuChooseRepair, MenuLeave }, new string[] { "text_speak", "text_blacksmithrepair", "text_leaveblacksmith" });
  }

  /// <summary>
  /// sets the menu for repair.
  /// </summary>
  private void setMenuRepair()
  {
    MCP.setMenu(new int[] { MenuRepair, MenuLeave }, new string[] { "text_repair", "text_cancel" });
    // The repair button stays disabled until ItemClicked selects an item.
    MCP.disableMenuButton(0, true);
  }

  /// <summary>
  /// initializes the blacksmith controller
  /// </summary>
  public override void initController()
  {
    base.initController();
    defaultname = CraftyLocalization.Loca("text_bldtype_blacksmith");
    bs = GlobalSettings.blacksmith;
    BlacksmithController.moodmultiplier = 1f;
    tt = new TraderTools(itemParent, itemPrefab, pages);
  }

  /// <summary>
  /// opens the building and hands out a finished repair or asks to come back later.
  /// </summary>
  /// <param name="scene"></param>
  public override void Open(GameObject scene)
  {
    base.Open(scene);

    string locid = MCP.mInst.currentLocation.intname;
    // While a job is stored, every visit ends at once, either with the finished item or with a
    // come-later message.
    if (MCP.cp.hasBuildingState(locid, "blacksmith_" + bd.ut1))
    {
      bldstate = MCP.cp.getBuildingState(locid, "blacksmith_" + bd.ut1);
      // The job is finished once the current time reaches the stored due time.
      if (bldstate.time <= MCP.cp.ctime)
      {
        var repaired = new PRIVIVAN.Model.Item(bldstate.val1);
        Messagebox.show(CraftyLocalization.Loca("text_repairdone", repaired.name), () =>
        {
          // The state is removed only after the message is confirmed. The item is then handed out
          // through the loot screen.
          MCP.cp.removeBuildingState(locid, "blacksmith_" + bd.ut1);
          Leave();
          var il = new ItemSet();
          il.AddItem(repaired, 1);
          LootController.show(il, true);
        });
      }
      else
      {
        Messagebox.show("text_comelater");
        Leave();
      }
    }
  }

  protected override void enterPrepare()
  {
    base.enterPrepare();

    // Vignetting is switched on for the visit. leaveFinalize switches it off again.
    var vig = MCP.mInst.partycam.GetComponent<Vignetting>();
    vig.enabled = true;

  }

  /// <summary>
  /// cleanup stuff like decals and maps that get added to the party camera.
  /// </summary>
  public override void leaveFinalize()
  {
    base.leaveFinalize();

    var vig = MCP.mInst.partycam.GetComponent<Vignetting>();
    vig.enabled = false;
  }

  /// <summary>
  /// handles events from the menu.
  /// </summary>
  /// <param name="clickid">id of the item clicked</param>
  public override void handleMenuClick(int clickid)
  {
    switch (clickid)
    {
      // start dialog
      case MenuSpeak:
        StartDialog();
        break;
      // repair the selected item
      case MenuRepair:
        // This hides the item window and clears the highlight before the haggle prompt appears.
        CloseRepair();
        startBarter();
        break;
      // start repair
      case MenuChooseRepair:
        ChooseRepair();
        break;
      // close
      case MenuLeave:
        Leave();
        break;
    }
  }

  /// <summary>
  /// Starts the talk about the weapon
  /// </summary>
  private void StartDialog()
  {
    RandomDialog dlg = new RandomDialog("schmiede", MCP.cp, (act) =>
    {
      // A bonus purchase raises the shared multiplier, which applies to every later price until it
      // is reset.
      if (act == "bonusbuy")
        BlacksmithController.moodmultiplier = bs.moodmult;
      if (act == "buy" || act == "bonusbuy")
        ChooseRepair();
    });
    dlg.start(myname, "tipswaffen");
  }

  /// <summary>
  /// updates the barterer image.
  /// </summary>
  private void updateBartererImage()
  {
    textureBarterer.mainTexture = MCP.cp.ap.character[tt.currentBarterer].charpicTex;
  }

  /// <summary>
  /// loads all repairable items of players inventory.
  /// </summary>
  /// <returns></returns>
  private bool fillRepairItems()
  {
    var repairitems = MCP.cp.ap.getInventoryForRepair(bs.baseprice, bs.pricemod);
    // With nothing to repair, only a message is shown. The window stays closed and the menu is
    // unchanged.
    if (repairitems.entry.Count == 0)
    {
      Messagebox.show("text_nothingtorepair");
      return false;
    }

    NGUITools.SetActive(tradeWindow.gameObject, true);
    tradeWindow.gameObject.BroadcastMessage("OnLocalize", CraftyLocalization.instance, SendMessageOptions.DontRequireReceiver);

    tt.fillItems(repairitems, this);
    return true;
  }

  /// <summary>
  /// starts process of choosing an item to repair.
  /// </summary>
  private void ChooseRepair()
  {
    if (!fillRepairItems())
      return;
    labelTradername.text = myname;
    labelAction.text = CraftyLocalization.Loca("text_repairat");
    // Haggle counters reset for each new repair choice. A maxBarter of 50 matches the input limit
    // in startBarter.
    tt.barterCount = 0;
    tt.lastBarter = 0;
    tt.maxBarter = 50;

    setMenuRepair();
    updateBartererImage();

    labelItem.text = string.Empty;
    labelPrice.text = string.Empty;
    labelState.text = string.Empty;
    textureCurrentItem.gameObject.SetActive(false);
  }

  /// <summary>
  /// Calculates the final price for a repair.
  /// </summary>
  /// <param name="price">price of repair</param>
  /// <returns>price modifier depending on mood level</returns>
  public static int calcFinalPrice(int price)
  {
    // Rounds the mood-adjusted price up to a multiple of 10. For example, 47 at multiplier 1
    // becomes 50, and 47 at 1.2 gives 56.4, which becomes 60. The multiplier is static, so every
    // blacksmith shares it until initController resets it to 1.
    return Mathf.CeilToInt(price * moodmultiplier / 10) * 10;
  }

  /// <summary>
  /// selects the item for repair
  /// </summary>
  /// <param name="itv"></param>
  public void ItemClicked(ItemTradeView itv)
  {
    CraftyLocalization cl = CraftyLocalization.instance;
    // store reference to the selected item
    this.citem = itv;

    // show item image of item if its invisible
    if (!this.textureCurrentItem.gameObject.activeSelf)
    {
      textureCurrentItem.gameObject.SetActive(true);
    }

    // set all texts
    textureCurrentItem.mainTexture = itv.item.image;
    labelItem.text = cl.Get("item_" + itv.item.baseitem.id + "_sin");

    int price = calcFinalPrice(itv.price);

    labelPrice.text = cl.GetPrice(price, false);
    labelState.text = itv.item.bfcaption;

    PRIVIVAN.Model.ItemSet.ItemEntry entry = itv.origitem;
    // This highlights the party member who owns the selected item.
    MCP.HighlightCharacter(MCP.cp.ap.character[entry.originpc]);
    MCP.disableMenuButton(0, false);
  }

  /// <summary>
  /// sets page count
  /// </summary>
  /// <param name="cnt">number of pages</param>
  public void setPageCount(int cnt)
  {
    this.pageCnt = cnt;
    currentPage = 1;
  }

  /// <summary>
  /// barter clicked.
  /// </summary>
  public void startBarter()
  {
    tt.barterCount++;
    // message box about the barter
    CraftyLocalization cl = CraftyLocalization.instance;
    // This is the same rounding as calcFinalPrice, so the asked price matches the price label.
    var price = Mathf.CeilToInt(citem.price * moodmultiplier / 10) * 10;
    string message = cl.Get("text_askbarter_blacksmith", citem.item.name, cl.GetPrice(price, false));

    // The party is refused only when its total wealth is below half the price. The input box
    // limits the haggle value to 50.
    if (MCP.cp.ap.totalWealth < price * 0.5f)
      Messagebox.show("text_notenoughmoney_short");
    else
      CraftyInputBox.Show(message, 50, tt.lastBarter, barterCallback);
  }

  /// <summary>
  /// the player wants to barter.
  /// </summary>
  public void barterCallback(bool success, int val)
  {
    int price = calcFinalPrice(this.citem.price);
    string textsuffix = "_blacksmith";
    bool leave = false;
    string resulttext = string.Empty;
    CraftyLocalization cl = CraftyLocalization.instance;
    if (success)
    {
      this.tt.lastBarter = val;
      bool dealDone = false;
      if (val == 0)
      {
        resulttext = cl.Get("text_nobarter" + textsuffix);
        dealDone = true;
        // automatically leave when no barter
        leave = true;
      }
      else if (val > this.tt.maxBarter)
      {
        Messagebox.show("text_failbarterend" + textsuffix);
        leave = true;
      }
      else
      {
        //update max barter value
        tt.maxBarter = val - 1;
        // get player character
        var pc = MCP.cp.ap.character[tt.currentBarterer];
        // A larger haggle value gives a harder roll. For example, 12 gives floor(-2.4), which is
        // -3.
        int modifier = Mathf.FloorToInt((float)val / -5);
        PRIVIVAN.Dice.SkillRoll skroll = pc.checkSkill("ueberreden", modifier);
        if (skroll.isSuccess)
        {
          // This scales the price by (100 - val) / 100. For example, 60 with val 20 gives 48.
          price = Mathf.RoundToInt(price * ((100f - val) / 100f));
          dealDone = true;
          resulttext = cl.Get("text_okbarter" + textsuffix);
          leave = true;
        }
        else if (skroll.res == PRIVIVAN.Dice.RollResult.criticalfailure || tt.barterCount >= bs.maxBarterRetry)
        {
          Messagebox.show("text_failbarterend" + textsuffix);
          leave = true;
        }
        else
        {
          // This reopens the input box, which is prefilled with the last value.
          Messagebox.show("text_failbarter" + textsuffix, () => { startBarter(); });
        }
      }
      if (dealDone)
      {
        // The amount is negative, so this deducts from the wealth. If the payment throws, the
        // message is shown and the party stays.
        if (payTrade(price * -1))
        {
          // calculate time and create date
          PRIVIVANTime newDate = new PRIVIVANTime(MCP.cp.currentTime);
          PRIVIVANTime newtime = new PRIVIVANTime(MCP.cp.currentTime);
          newtime.hour = bs.openToHour;
          newDate.AddHours(bs.standardtime);
          // If the standard repair time runs past today's closing hour, the job is due on the next
          // timestamp at opening hour instead.
          if (newDate.timestamp > newtime.timestamp)
          {
            resulttext += " " + cl.Get("text_takestomorrow");
            newtime.timestamp++;
            newtime.hour = bs.openFromHour;
            newDate.timestamp = newtime.timestamp;
          }
          else
          {
            resulttext += " " + cl.Get("text_takesxhours", bs.standardtime);
          }
          Messagebox.show(resulttext);

          var pc = MCP.cp.ap.character[citem.origitem.originpc];
          // The item leaves the inventory now. Only its id and due time are kept in the building
          // state, which Open reads on the next visit.
          pc.removeItemFromInventory(citem.origitem);
          var locid = MCP.mInst.currentLocation.intname;
          // The state key is the location plus "blacksmith_" and ut1. Open must use the same key.
          bldstate = MCP.cp.getBuildingState(locid, "blacksmith_" + bd.ut1);
          bldstate.val1 = citem.item.itemid;
          bldstate.time = newDate;
        }
        else
        {
          leave = false;
        }
      }
      if (leave)
        Leave();
    }
  }

  /// <summary>
  /// handles the costs of the trade.
  /// </summary>
  /// <param name="amount"></param>
  /// <returns></returns>
  private bool payTrade(int amount)
  {
    try
    {
      MCP.cp.ap.changeWealth(amount);
    }
    catch (RPGException rpgex)
    {
      Messagebox.show(rpgex.Message);
      return false;
    }
    return true;
  }

  /// <summary>
  /// flips the page
  /// </summary>
  /// <param name="sender"></param>
  public void flipPage(GameObject sender)
  {
    // The button's name decides the direction, so a renamed button flips backwards.
    tt.flipPage(sender.name == "BtNextPage", pageCnt, ref currentPage);
  }

  /// <summary>
  /// changes barterer.
  /// </summary>
  /// <param name="sender"></param>
  public void changeBarterer(GameObject sender)
  {
    // As with paging, only a button named "BtNext" moves forward.
    tt.changeBarterer(sender.name == "BtNext");
    updateBartererImage();
  }

  /// <summary>
  /// sets some texts etc - no item for repair.
  /// </summary>
  public void CloseRepair()
  {
    NGUITools.SetActive(tradeWindow.gameObject, false);
    MCP.HighlightCharacter(null);
  }
}
