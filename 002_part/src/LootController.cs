/*
 * Shows a loot window for an item set, moves money entries into party wealth, and lets the player
 * take items one at a time or all at once. showLootWindow copies the incoming set into the private
 * loot list, one entry per unit of a non-stackable item. fillItems then rebuilds the slot views
 * across the page transforms, 14 per page, and flipPage and forcePage scroll between those pages.
 * removeItemFromLoot and autoLoot shrink the list. When the list ends up empty, the window closes,
 * unlocks movement and calls the callback given to show. The static members go through the
 * instance that ran Awake last, so one must exist before show or remainder is used.
 */
using UnityEngine;
using System;
using System.Collections;
using PRIVIVAN.Model;

public class LootController : MonoBehaviour {

    public delegate void lootCloseCallback();
	
	public UIPanel lootWindow;
    public GameObject itemPrefab;
    public Transform[] pages;
    public DropCharView[] chars;
    public CraftyDraggablePanel itemParent;

    private ItemSet  loot;
    private lootCloseCallback cb;
    private bool closeWarn;
    private static LootController mInst;   // always refers to the last opened loot window

    private int currentPage = 1;
    private int pageCnt = 1;

    /// <summary>
    /// Holds the entries not taken yet; reading it needs an instance to have run Awake.
    /// </summary>
    public static ItemSet remainder {
        get { return mInst.loot; }
    }
    /// <summary>
    /// True while the loot window is shown.
    /// </summary>
    public static bool isOpen {
        get { return mInst != null && mInst.lootWindow.gameObject.activeSelf; }
    }
    public void Awake() {
        mInst = this;
    }

	/// <summary>
	/// Forwards to the instance in mInst; with no instance awake yet this throws a
	/// NullReferenceException.
	/// </summary>
	public static void show(ItemSet what, bool closeWarning = true, lootCloseCallback lcb = null) {
        mInst.showLootWindow(what, closeWarning, lcb);
    }

    /// <summary>
    /// Changes what itself: money entries are removed from it, and the counts of non-stackable
    /// entries are counted down while they are split.
    /// </summary>
    public void showLootWindow(ItemSet what, bool closeWarning = true, lootCloseCallback lcb = null) {
        MCP.lockMovement = true;
        
        cb = lcb;
        NGUITools.SetActive(lootWindow.gameObject, true);
        closeWarn = closeWarning;
        loot = new ItemSet();

        for (int i = 0; i < chars.Length; i++) {
            // A character view is shown only when the party has a character at its index, e.g.
            // four views and two characters leave views 2 and 3 hidden.
            NGUITools.SetActive(chars[i].gameObject, MCP.cp.ap.character.Count > i);
            if (MCP.cp.ap.character.Count > i) chars[i].setPC(MCP.cp.ap.character[i]);
        }

        // remove cash from loot and add it to wealth
        int gotmoney = 0;
        int i2 = 0;
        while (i2 < what.entry.Count) {
            // Entries with item id 254 are summed into gotmoney and removed. i2 only advances when
            // nothing was removed, so the entry that shifts into place is not skipped.
            if (what.entry[i2].item.itemid == 254) {
                gotmoney += what.entry[i2].item.count;
                what.entry.RemoveAt(i2);
            } else {
                i2++;
            }
        }
        if (gotmoney > 0) {
            MCP.cp.ap.changeWealth(gotmoney);
            // When the message box closes and items are left, movement is locked again, as the
            // window stays open for them.
            Messagebox.show(CraftyLocalization.Loca("text_findmoney", CraftyLocalization.LocaPrice(gotmoney, false)), delegate() {
                if (what.entry.Count > 0) 
                    MCP.lockMovement = true;
            });
        }

        loot.entry = new System.Collections.Generic.List<ItemSet.ItemEntry>();
        // add remaining items to the physical loot and the loot variable, seperating into instances
        i2 = 0;
        // A non-stackable entry with count 3 is visited three times: twice it is counted down by
        // one and yields a count-1 copy, then it yields its last unit and i2 moves on, giving
        // three entries of count 1. A stackable entry of count 5 yields one entry of count 5.
        while (i2 < what.entry.Count) {
            ItemSet.ItemEntry entry = new ItemSet.ItemEntry();
            entry.item = new Item(what.entry[i2].item);
			if (!entry.item.isStackable && what.entry[i2].item.count > 1) {
				what.entry[i2].item.count -= 1;
				entry.item.count = 1;
			} else {
				entry.item.count = what.entry[i2].item.count;
				i2++;
			}
			
			loot.entry.Add(entry);
        }

        // If only money came in, the list is empty and fillItems closes the window at once, so the
        // callback runs right away.
        updateLootDisplay();
    }

    private void clearPages() {
        foreach (Transform t in pages) {
            // Passing true also collects slots on inactive objects, so hidden pages are cleared
            // too.
            ItemLootView[] slots = t.GetComponentsInChildren<ItemLootView>(true);
            for (int i = 0; i < slots.Length; i++) {
                Destroy(slots[i].gameObject);
            }
        }
    }

    public void fillItems(ItemSet theitems, bool resetPage = true) {
        clearPages();
        const int perPage = 14;

        if (theitems.entry.Count == 0) {
            closeLoot();
            return;
        }

        GameObject go;

        int cnt = 0;

        int page = 0;      // current group of pages
        Transform current = pages[page];

        ItemLootView il;
        
        foreach (ItemSet.ItemEntry ie in theitems.entry) {
            go = NGUITools.AddChild(current.gameObject, itemPrefab);
            il = go.GetComponent<ItemLootView>();

            il.SetItem(ie);
            il.tr = this;
            // itempos is the entry's index in theitems.entry, the same index removeItemFromLoot
            // takes.
            il.itempos = cnt;
            il.ddReceiverparent = lootWindow.gameObject;
            il.ddRoot = lootWindow.transform;
            
            cnt++;
            // After every 14th slot, when more items follow, output moves on to the next page
            // transform. More items than pages times 14 runs past the end of the pages array.
            if (cnt % perPage == 0 && cnt < theitems.entry.Count) {
                current.GetComponent<CSUITable>().Reposition();
                if (go.GetComponent<UIPanel>() != null) Debug.Log("Panel after Reposition");
				// switch to next page
                page++;
                current = pages[page];
            }
        }
        current.GetComponent<CSUITable>().Reposition();     // trailing entries
		itemParent.ResetPosition();

        StartCoroutine(reposTable());

        if (resetPage) {
            // With 30 items, page reaches 2 and pageCnt becomes 3. With exactly 28, the switch at
            // slot 28 is skipped because no item follows, so pageCnt is 2.
            pageCnt = page + 1;
            currentPage = 1;
        } else {
            // Without a reset, pageCnt keeps its old value and the view springs back to the page
            // shown before the rebuild.
            forcePage(currentPage);
        }
    }

    private IEnumerator reposTable() {
        // Destroy in clearPages takes effect only after the current frame's update, so the tables
        // are laid out again once the removed slots are gone.
        yield return new WaitForEndOfFrame();
        foreach (Transform t in pages) {
            t.GetComponent<CSUITable>().Reposition();
        }
    }

    public void removeItemFromLoot(int itempos) {
        bool replace = true;
        // Each removal rebuilds all slots, so every remaining slot's itempos matches its new
        // index; removing the last entry closes the window.
        loot.entry.RemoveAt(itempos);
        if (replace)
            fillItems(loot, false);
    }

    private void updateLootDisplay() {
        fillItems(loot, true);        
    }

    public void forcePage(int which) {
        // which is 1-based. The page position is converted into itemParent's local space, and the
        // panel springs to its negative to bring that page to the panel's origin. The strength
        // used here is far higher than the 12 used by flipPage.
        Vector3 target = itemParent.transform.worldToLocalMatrix.MultiplyPoint3x4(pages[which - 1].transform.position);
        SpringPanel.Begin(itemParent.gameObject, -target, 12000);
    }

    public void flipPage(GameObject sender) {
        // Any sender not named BtNextPage pages back; both directions stay within 1 to pageCnt.
        if (sender.name == "BtNextPage") {
            if (currentPage < pageCnt) {
                currentPage++;
                Vector3 target = itemParent.transform.worldToLocalMatrix.MultiplyPoint3x4(pages[currentPage - 1].transform.position);
                SpringPanel.Begin(itemParent.gameObject, -target, 12);
            }
        } else {
            if (currentPage > 1) {
                currentPage--;
                Vector3 target = itemParent.transform.worldToLocalMatrix.MultiplyPoint3x4(pages[currentPage - 1].transform.position);
                SpringPanel.Begin(itemParent.gameObject, -target, 12);
            }
        }
    }

    public void autoLoot() {
		try {
			// Entries are taken from the end of the list, so a removal never shifts the index of
			// those still to come.
			while (loot.entry.Count > 0) {
				ItemSet.ItemEntry ie = loot.entry[loot.entry.Count - 1];
				
				Item it = new Item(ie.item);
				// At most one stack is taken per round: a stackable entry of 25 with 10 per stack
				// goes in as 10, 10 and 5, then is removed. A non-stackable entry goes in one unit
				// at a time.
				int take = Mathf.Min(ie.item.count, it.isStackable ? it.baseitem.itemsPerStack : 1);
				it.count = take;
				// A full party throws here, before the entry is counted down, so the item stays
				// in the loot; only what went onto stacks before is taken from it.
				try {
					if (take > 0) MCP.cp.active().addToInventory(it);
				} catch (NotImplementedException) {
					ie.item.count -= take - it.count;
					throw;
				}
				ie.item.count -= take;
				if (ie.item.count <= 0) loot.entry.RemoveAt(loot.entry.Count - 1);
			}
		} catch (Exception) {}
        
        // The outer catch swallows every exception, including the rethrown one, ending the loop,
        // so the window closes with whatever is left in loot.
        closeLoot();
    }

    public void confirmCloseLoot() {
        // closeWarn comes from the last show call; with it set, the window only closes once the
        // player confirms.
        if (closeWarn) {
            Confirmbox.askWarning("text_confirmlootclose", delegate(bool ok) {
                if (ok) closeLoot();
            });
        } else {
            closeLoot();
        }
    }

    public void closeLoot() {
        NGUITools.SetActive(lootWindow.gameObject, false);
        MCP.lockMovement = false;
        // cb stays set until the next show and runs on every close, including the one fillItems
        // makes for an empty list.
        if (cb != null) cb();
    }
}
