/*
 * Runs the character window. It holds the shown PlayerCharacter, passes it to the header and every
 * page, builds an item icon for each inventory slot, and handles tab switching, cycling through
 * the party, drag-and-drop moves, transfers to other characters and item deletion. Slot containers
 * are found by GameObject name with any "et_" prefix dropped, and that name is the key shared by
 * the inventory, iconts and the move calls. Changes go through the character model first;
 * syncInventory and updateCharData then redraw from it. While a levelup runs, the shown character
 * cannot change.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using PRIVIVAN.Model;


public class CharacterScreen : WindowControl {

    /// <summary>
    /// Returned to the dragged item to say how it should treat its icon after a drop.
    /// </summary>
    public enum UpdateItemReturn
    {
        movenormal,
        moveback,
        delete,
        noaction
    }
    public UIPanel[] tabs;

    public UIPanel seltab;
    public UILabel seltabCaption;
    public CharScreenHeader header;
    public CharScreenBasevals basevals;
    public CharScreenFightvals fightvals;
    public CharScreenSkills skills;
    public CharScreenSpells spells;
    public CharScreenStatusvals stats;

    public GameObject ItemPrefab;

    /// <summary>
    /// Built on the first ShowCharacter; index is tab number minus one: basevals, fightvals, stats,
    /// skills, spells.
    /// </summary>
    protected CharScreenPage[] tabpage;

    public UISlider pbLoad;
    public UIFilledSprite fgLoad;

    public UISlider pbBP;

    public UIPanel tabspanel;

    public UILabel lblWeight;
    public UILabel lblMovement;

    public GameObject closeButton;

    public static CharacterScreen mInst;

    private PlayerCharacter pc;
	/// <summary>
	/// Maps slot name, without the "et_" prefix, to its container. Built in Start, or by
	/// syncInventory if Start has not run yet.
	/// </summary>
	private Dictionary<string, CraftyDDContainer> iconts;
    private int activeTab;

    private CharScreenLevelup levelup;

    void Start()
    {
        mInst = this;
        levelup = GetComponent<CharScreenLevelup>();
        if (iconts == null)
        {
            CraftyDDContainer[] cdds = this.window.GetComponentsInChildren<CraftyDDContainer>(true);
            iconts = new Dictionary<string, CraftyDDContainer>(cdds.Length);
            foreach (CraftyDDContainer ict in cdds)
            {
                // Containers named "et_X" are stored under "X", so inventory keys match either
                // naming.
                if (ict.gameObject.name.Substring(0, 3) == "et_") {
                    iconts.Add(ict.gameObject.name.Substring(3), ict); 
                } else
                    iconts.Add(ict.gameObject.name, ict); 
            }
        }
    }

    public bool inLevelupMode {
        get { return levelup != null && levelup.executing; }
    }

    public CharScreenPage[] pubTabpage
    {
        get
        {
            return tabpage;
        }
    }

    public PlayerCharacter playerChar
    {
        get
        {
            return pc;
        }
        set
        {
            SetPlayerCharacter(value);
        }
    }

    /// <summary>
    /// Valid tab numbers run from 1 to tabs.Length - 1. tabs[0] is the inventory panel, shown
    /// alongside tabs 1 to 3 only. Tab 5 is refused when the character cannot use magic. The
    /// selection marker moves to the sender's x minus 12 and takes the sender's caption.
    /// </summary>
    public void activateTab(int which, GameObject sender=null)
    {

        if (which < 1 || which >= tabs.Length)
            return;

        if (pc != null) {
            if (!pc.canDoMagic && which == 5)
                return;

        }

        activeTab = which;
        NGUITools.SetActive(header.gameObject, true);

        if (tabs[0].gameObject.activeSelf != (which <= 3 ? true : false))
            NGUITools.SetActive(tabs[0].gameObject, (which <= 3 ? true : false));

        for (int i = 1; i < tabs.Length; i++)
            NGUITools.SetActive(tabs[i].gameObject, which == i ? true : false);
        // The page for the tab is refreshed from the character on every switch.
        tabpage[which - 1].updatePC();
        if (sender == null)
            sender = tabspanel.transform.FindChild("chartab_" + which).gameObject;

        var st = seltab.cachedTransform;
        var p = st.localPosition;
        p.x = sender.transform.localPosition.x-12;
        st.localPosition = p;

        UILabel sl = sender.GetComponent<UILabel>();
        seltabCaption.text = sl.text;
    }

    /// <summary>
    /// The first opening builds tabpage, opens tab 1 and clears the spell details; the character is
    /// set on every call.
    /// </summary>
    public void ShowCharacter(PlayerCharacter playerchar)
    {
        if (!visible)
        {
            if (tabpage == null)
            {
                tabpage = new CharScreenPage[] { basevals, fightvals, stats, skills, spells };
            }
            showWindow();
            activateTab(1);
            spells.setCurrentSpell(null);
        }
        SetPlayerCharacter(playerchar);
    }

    public void SetPlayerCharacter(PlayerCharacter playerchar)
    {
        // During a levelup, a different character is refused; the same one may still be refreshed.
        if (inLevelupMode && playerchar != pc)
            return;

        this.pc = playerchar;
        this.updateCharData();
        this.syncInventory();
        // If magic is lost while the spell tab is open, the skill tab is shown instead.
        enableTab("chartab_5", pc.canDoMagic);
        if (pc.canDoMagic == false)
        {
            if (activeTab == 5)
            {
                activateTab(4);
            }
        }
    }

    public void enableTab(string name, bool enabled)
    {
        GameObject tab = MCP.findInChildren(tabspanel.gameObject, name);
        if (tab != null)
        {
            if (!enabled)
            {
                tab.GetComponent<UILabel>().color = new Color(0.39215687f, 0.39215687f, 0.39215687f);
                // Turning off the collider stops clicks on a greyed tab; enabling restores both.
                tab.collider.enabled = false;
            }
            else
            {
                tab.GetComponent<UILabel>().color = new Color(0.72941179f, 0.72941179f, 0.72941179f);
                tab.collider.enabled = true;
            }
        }
    }

    /// <summary>
    /// Rebuilds all item icons: every CraftyDDItem in the window is destroyed, then one icon is
    /// made per non-null inventory entry and parented to the container with the same key.
    /// </summary>
    public void syncInventory()
    {
        if (iconts == null)
            Start();

        UIPanel goPanel = tabs[0];
        foreach (CraftyDDItem CDDI in this.window.GetComponentsInChildren<CraftyDDItem>(true))
        {
            GameObject.Destroy(CDDI.gameObject);
        }

        foreach (string idx in pc.inventory.Keys)
        {
            if (pc.inventory[idx] != null)
            {
                GameObject gobj = null;
                try
                {
                // gobj is set before the lookup in iconts, so the catch below can destroy it.
                gobj = (GameObject)GameObject.Instantiate(ItemPrefab);
                    gobj.name = "item_"+pc.inventory[idx].itemid;
                CraftyDDItem DDI;
                DDI = gobj.GetComponent<CraftyDDItem>();
                gobj.transform.parent = iconts[idx].gameObject.transform;
                gobj.transform.localPosition = new Vector3(0f, 0f, -3f);
                gobj.transform.localScale = new Vector3(1f, 1f, 1f);
                DDI.cs = this;
                DDI.itm = pc.inventory[idx];
                DDI.ddReceiverparent = goPanel.gameObject;
                DDI.updateItem();
                }
                catch (KeyNotFoundException)
                {
                    // An inventory key with no matching container is logged and skipped so the
                    // other items still show; its icon goes again.
                    Debug.LogError("Slot " + idx + " not found in iconts array");   
                    GameObject.Destroy(gobj);
                }
            }
        }

        syncLoadBars();
    }

    /// <summary>
    /// BP picks the load bar colour: 7 or more is green, 5 to 6 gold, lower red. The BP bar is BP /
    /// 8, so BP 6 gives 0.75 with a gold bar.
    /// </summary>
    private void syncLoadBars()
    {
        
        // Weight is recomputed first so the label and bar read the current load.
        pc.updateInventoryWeight();
        lblMovement.text = pc.attr("BP").ToString();
        lblWeight.text = CraftyLocalization.instance.GetWeight(pc.invweight, true);

        if (pc.attr("BP") >= 7)
            fgLoad.spriteName = "progressbar_bar_green";
        else if (pc.attr("BP") >= 5)
            fgLoad.spriteName = "progressbar_bar_gold";
        else
            fgLoad.spriteName = "progressbar_bar_red";

        // The cast to float keeps the load ratio from being an integer division.
        pbLoad.sliderValue = (float)pc.invweight / pc.maxCarryWeight;
        pbBP.sliderValue = pc.attr("BP") / 8f;
    }
    public void updateCharData()
    {
        header.setChara(pc);
        basevals.setChara(pc);
        fightvals.setChara(pc);
        skills.setChara(pc);
        spells.setChara(pc);
        stats.setChara(pc);
		levelup.setChara(pc);
    }

    // sometimes global UpdateAll() can be fired after the own UpdateAll(). so a delay is necessary for them to get into effect nevertheless
    public void UpdateAll(float delay = 0f)
    {
        if (delay == 0f)
            UpdateAllNow();
        else
            StartCoroutine(UpdateAllDelayed(delay));
    }

    IEnumerator UpdateAllDelayed(float delay)
    {
        yield return new WaitForSeconds(delay);
        UpdateAllNow();
    }

    /// <summary>
    /// Inventory icons are rebuilt before pages and bars are redrawn, then the party view is
    /// refreshed.
    /// </summary>
    void UpdateAllNow()
    {
        this.syncInventory();
        this.updateCharData();
        this.syncLoadBars();
        DDCharacters.updateCharacterView(false);
    }

    /// <summary>
    /// A drop onto a character portrait gives the item to that character; any other drop moves it
    /// within the shown character's own slots. Transfers are refused in battle, to a missing
    /// target, to a target with no free slots, or across different party parts, each returning
    /// moveback with a message.
    /// </summary>
    public UpdateItemReturn UpdateItemPosition(CraftyDDContainer oldcont, CraftyDDContainer newcont, CraftyDDItem obj)
    {
        UpdateItemReturn retval = UpdateItemReturn.noaction;
        if (newcont is CraftyDDCharacter)
        {
            string origin = oldcont.name;
            if (origin.Substring(0, 3) == "et_") {
                origin = origin.Substring(3);
            }
            Item itm = (pc.inventory)[origin];
            if (MCP.cp.inBattle) {
                Messagebox.show(CraftyLocalization.Loca("text_notransferinbattle"), false);
                return UpdateItemReturn.moveback;
            }
            if (itm != null)
            {
                PlayerCharacter pcTarget = (newcont as CraftyDDCharacter).cv.basechar;
                if (pcTarget == null)
                    return UpdateItemReturn.moveback;
                if (pcTarget.freeInvSlots == 0) {
                    Messagebox.show(CraftyLocalization.Loca("text_inventoryfull", pcTarget.shortname), false);
                    return UpdateItemReturn.moveback;
                }

                if (MCP.cp.getPartypartForCharacter(this.pc) != MCP.cp.getPartypartForCharacter(pcTarget)) {
                    Messagebox.show(CraftyLocalization.Loca("text_differentparties", pc.shortname, pcTarget.shortname), false);
                    return UpdateItemReturn.moveback;
                }

                ItemSet.ItemEntry ie = new ItemSet.ItemEntry();
                ie.originslot = origin;
                // The entry holds a copy, so later count changes on it do not touch the inventory
                // item itself.
                ie.item = new Item(itm);
                if (itm.count == 1)
                {
                    pcTarget.addToInventory(new Item(itm));
                    pc.removeItemFromInventory(ie);
                    retval = UpdateItemReturn.delete;
                    UpdateAll();
                } else {
                    // For a stack, the amount is asked for and the move ends in the callback, so
                    // noaction is returned at once.
                    CraftyInputBox.Show("text_askstackable", 0, itm.count, 1, 
                        (bool success, int val) => {
                            // Cancel or zero sends the icon back to its slot.
                            if (!success || val == 0) {
                                obj.moveItem();
                            } else
                            if (success) {
                                if (val == itm.count)
                                {
                                    pcTarget.addToInventory(new Item(ie.item));
                                    pc.removeItemFromInventory(ie);
                                    GameObject.Destroy(obj.gameObject);
                                    UpdateAll();
                                } else {
                                    Item newItem = new Item(ie.item);
                                    newItem.count = val;
                                    // The new item and the removal entry both carry val, so only
                                    // that many leave. For example, from 10, val 4 gives 4 to the
                                    // target and leaves 6 in place.
                                    ie.item.count = val;
                                    pcTarget.addToInventory(newItem);
                                    pc.removeItemFromInventory(ie);
                                    // drop restzahl in das Originalfeld
                                    obj.moveItem();
                                    obj.updateItem();
                                    UpdateAll();
                                }
                            }
                        }
                    );
                    return UpdateItemReturn.noaction;
                }
            }
            else
            {
                return UpdateItemReturn.noaction;
            }
        } else {
            // In battle, the battle system may veto a move by returning a localization key as the
            // reason.
            retval = UpdateItemReturn.movenormal;
            string origin = oldcont.name;
            string target = newcont.name;

            string originshort = origin;
            string targetshort = target;

            if (origin.Substring(0, 3) == "et_") {
                originshort = origin.Substring(3);
            }

            if (target.Substring(0, 3) == "et_") {
                targetshort = target.Substring(3);
            }

            bool moveOk = true;
            if (MCP.cp.inBattle) {
                var reason = MCP.cp.bs.checkInventoryMove(pc, originshort, targetshort);
                if (!string.IsNullOrEmpty(reason)) {
                    Messagebox.show(CraftyLocalization.Loca(reason, pc.shortname), false);
                    moveOk = false;
                    retval = UpdateItemReturn.moveback;
                }
            }


            // When stackable, items merge into the target. A remainder keeps the origin icon with
            // its new count; otherwise the origin icon is deleted.
            if (moveOk && pc.checkStack(targetshort, originshort)) {
                int leftInStack = pc.stackItems(targetshort, originshort);
                if (leftInStack > 0) {
                    retval = UpdateItemReturn.moveback;
                    CraftyDDItem cdd = (this.iconts[originshort].GetComponentInChildren<CraftyDDItem>());
                    cdd.updateItem();
                } else {
                    retval = UpdateItemReturn.delete;
                }
            } else {           
                if (moveOk && pc.moveInventoryItem(originshort, targetshort)) {
                    // The icon already in the target slot moves to the origin container, so the
                    // two items trade places.
                    CraftyDDItem cdd = (this.iconts[targetshort].GetComponentInChildren<CraftyDDItem>());
                    cdd.switchParent(this.iconts[originshort].transform);
                }
            }
        }
        // Every path that gets here redraws the pages and, in battle, updates the character's
        // equipment in the battle view.
        updateCharData();
        if (MCP.cp.inBattle) {
            MCP.mInst.battle.bav.UpdateCharacterEquip(pc.bc);
            MCP.mInst.battle.VisualMoveDone();
        }
        return retval;
    }

    /// <summary>
    /// For a stack, asks how many to remove, from 0 to the full count; a single item asks for
    /// confirmation. The inventory changes only on confirm.
    /// </summary>
    public void DeleteItem(string pos) {
        if (pos.Substring(0, 3) == "et_") {
            pos = pos.Substring(3);
        }
        ItemSet.ItemEntry ie = new ItemSet.ItemEntry();
        ie.originslot = pos;
        ie.item = new Item(pc.inventory[pos]);
        if (ie.item != null) {
            if (ie.item.count > 1) {
                CraftyInputBox.Show(
                    CraftyLocalization.Loca("inv_confirmdeleteitemcount", ie.item.plname), 
                    0, ie.item.count, 1,
                    (bool success, int val) => {
                        if (success && val > 0)
                        {   
                            ie.item.count = val;
                            pc.removeItemFromInventory(ie);
                            syncInventory();
                            updateCharData();
                        }
                    }
                );
            } else {
                Confirmbox.askNormal(
                    CraftyLocalization.Loca("inv_confirmdeleteitem",  ie.item.name), 
                    (bool ok) => { if (ok) { pc.removeItemFromInventory(ie); syncInventory(); updateCharData(); } }
                    );
            }
        }
    }
    /// <summary>
    /// Expects "chartab_N" with a single-digit N at index 8.
    /// </summary>
    public void tabClick(GameObject sender)
    {
        if (sender.name.Substring(0, 7) == "chartab")
        {
            activateTab(Convert.ToInt32(sender.name.Substring(8, 1)), sender);
        }
    }

    public override void closeWindow()
    {
        if (visible && canHideWindow())
        {
            hideWindow();
            // Tells MCP that no character is shown any more.
            MCP.ShowCharacter(null);
        }
    }

    public void closeCharScreen()
    {
        closeWindow();
    }

    public void startLevelup() {
        levelup.Execute();
    }

    /// <summary>
    /// Finds the shown character by id, steps by delta and wraps around. For example, with 4
    /// characters, -1 from index 0 gives 3 and +1 from 3 gives 0.
    /// </summary>
    private void switchCharacter(int delta) {
        if (inLevelupMode)
            return;
        int i;
        int index = -1;
        List<PlayerCharacter> clist = MCP.cp.ap.character;
        for (i = 0; i < clist.Count; i++) {
            if (pc.id == clist[i].id) {
                index = i;
                break;
            }
        }
        index+=delta;
        if (index < 0)
            index = clist.Count-1;
        if (index >= clist.Count)
            index = 0;

        MCP.ShowCharacter(clist[index]);
    }

    public void showNextCharacter(GameObject sender)
    {
        switchCharacter(sender.name == "BtNext" ? 1 : -1);
    }

	public CraftyDDContainer getContainer(string cname) {
		// includeInactive is not set, so only active containers are searched.
		CraftyDDContainer[] cdds = tabs[0].GetComponentsInChildren<CraftyDDContainer>();
		foreach(CraftyDDContainer cdd in cdds) {
			if (cdd.name == cname)
				return cdd;
		}
		return null;
	}

	/// <summary>
	/// Candidates are containers whose type equals the item's slot. With exactly one candidate it
	/// is returned, and with none null is returned. With several, a drop name containing "left"
	/// prefers a container named with "left", otherwise the first one without it. The
	/// empty-container and first-candidate fallbacks are reached only if no name matches.
	/// </summary>
	public CraftyDDContainer findAutoequipContainer(Item itm, string dropname) {
		CraftyDDContainer[] cdds = tabs[0].GetComponentsInChildren<CraftyDDContainer>();
		List<CraftyDDContainer> possible = new List<CraftyDDContainer>();
        foreach (CraftyDDContainer cdd in cdds) {
			if (cdd.type == itm.slot)
				possible.Add(cdd);
		}
        if (possible.Count == 1)
            return possible[0];

		if (possible.Count == 0)
			return null;


        if (dropname.ToLower().Contains("left"))
        {
            foreach (CraftyDDContainer cdd in possible)
            {
                if (cdd.name.ToLower().Contains("left"))
                    return cdd;
            }
        } else {
            foreach (CraftyDDContainer cdd in possible)
            {
                if (!cdd.name.ToLower().Contains("left"))
                    return cdd;
            }
        }
			
		foreach (CraftyDDContainer cdd in possible) {
			if (cdd.GetComponentInChildren<CraftyDDItem>() == null)
				return cdd;
		}


		return possible[0];
	}




    void Update()
    {        
        if (visible)
        {
            // Arrow keys or A/D cycle the party only while the window is shown and no input field
            // has focus.
            if (!UICamera.inputHasFocus) {
                if (Input.GetKeyDown(KeyCode.LeftArrow) || Input.GetKeyDown(KeyCode.A)) {
                    switchCharacter(-1);
                }
                if (Input.GetKeyDown(KeyCode.RightArrow) || Input.GetKeyDown(KeyCode.D)) {
                    switchCharacter(1);
                }
            }
        }
    }
}
