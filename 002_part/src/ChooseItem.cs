/*
 * Shows a window where the player picks one item from an inventory selection, and reports the
 * choice through a callback. Callers use the static Show, which forwards to the instance
 * registered in Start. showI fills the item pages through TraderTools, sets the prompt texts and
 * stores the callback. ItemClicked stores the given item view and enables the choose button.
 * chooseItem then reports the pick and closes the window, while CancelChooseItem reports a cancel.
 * The barterer index held by TraderTools selects both the shown portrait and the character index
 * passed back.
 */
using UnityEngine;
using System.Collections.Generic;
using PRIVIVAN;
using PRIVIVAN.Model;

public class ChooseItem : MonoBehaviour, ITrader {
	public delegate void chosenCallback(bool ok,PRIVIVAN.Model.ItemSet.ItemEntry which,int who);

	public UIPanel window;
	public GameObject itemPrefab;
	public List<Transform> pages;

	public UILabel labelWhattodo;
	public UILabel labelDescription1;
	public UILabel labelDescription2;
	public UILabel labelItem;
	public UILabel labelPrice;
	public UILabel labelState;
	public UICraftyImageButton buttonChoose;
	public UITexture textureCurrentItem;
	public UITexture textureChosenone;
	public UITexture textureEvent;
	public GameObject goChosenone;

	public CraftyDraggablePanel itemParent;
	private TraderTools tt;
	
	private ItemTradeView citem;
	private chosenCallback phoneHome;
	
	private int pageCnt;
	private int currentPage;
	
	/// <summary>
	/// Assigned in Start; Show calls through it, so Show needs this component to have started
	/// first.
	/// </summary>
	private static ChooseItem mInst;

	void Start() {
		mInst = this;
		tt=new TraderTools(itemParent,itemPrefab,pages);
	}
	private void updateChosenoneImage() {
		textureChosenone.mainTexture = MCP.cp.ap.character[tt.currentBarterer].charpicTex;
	}
	/// <summary>
	/// The window is activated and filled only when the selection has at least one entry; an empty
	/// selection shows a message and returns false.
	/// </summary>
	private bool fillItemSelection(bool notequipped) {
		ItemSet selection=MCP.cp.ap.getInventorySelection(notequipped);
		if(selection.entry.Count==0) {
			Messagebox.show("text_noitemsavailable");
			return false;
		}
		NGUITools.SetActive(window.gameObject,true);
		tt.fillItems(selection, this);

		return true;
	}
	public static void Show(string[] texts,chosenCallback cb,bool notequipped=true,bool needcharselection=false) {
		mInst.showI(texts,cb,notequipped,needcharselection);
	}
	/// <summary>
	/// texts[0] is required, and texts[1] and texts[2] are optional descriptions. When no items are
	/// available nothing after the fill runs, so cb is not stored.
	/// </summary>
	public void showI(string[] texts,chosenCallback cb,bool notequipped=true,bool needcharselection=false) {
		if(!fillItemSelection(notequipped))
			return;

		CraftyLocalization loc=CraftyLocalization.instance;
		
		labelWhattodo.text=loc.Get(texts[0]);
		labelDescription1.text=texts.Length>1 ? loc.Get(texts[1]):string.Empty;
		labelDescription2.text=texts.Length>2 ? loc.Get(texts[2]):string.Empty;

		if(needcharselection) {
			NGUITools.SetActive(goChosenone,true);
			updateChosenoneImage();
		} else {
			NGUITools.SetActive(goChosenone,false);
		}

		// Clears the detail labels and hides the item image; the choose button stays disabled
		// until ItemClicked sets citem and re-enables it.
		labelItem.text=string.Empty;
		labelPrice.text=string.Empty;
		labelState.text=string.Empty;
		
		NGUITools.SetActive(textureCurrentItem.gameObject,false);
		buttonChoose.isEnabled=false;
		
		phoneHome=cb;
	}
	public void ItemClicked(ItemTradeView itv) {
		CraftyLocalization loc=CraftyLocalization.instance;
		citem=itv;
		
		if(!textureCurrentItem.gameObject.activeSelf)
			textureCurrentItem.gameObject.SetActive(true);
		
		textureCurrentItem.mainTexture=itv.item.image;
		labelItem.text=loc.Get("item_"+itv.item.baseitem.id+"_sin");
		labelPrice.text=string.Empty;
		labelState.text=string.Empty;
		
		ItemSet.ItemEntry origitem=itv.origitem;
		// Highlights the character at index originpc of the character list; CloseChooseItem clears
		// the highlight by passing null.
		MCP.HighlightCharacter(MCP.cp.ap.character[origitem.originpc]);

		buttonChoose.isEnabled=true;
	}
	public void setPageCount(int cnt) {
		pageCnt=cnt;
		// Any new page count restarts at page 1.
		currentPage=1;
	}
	
	/// <summary>
	/// Reports the entry stored by ItemClicked together with tt.currentBarterer, then closes the
	/// window.
	/// </summary>
	public void chooseItem() {
		if(phoneHome!=null)
			phoneHome(true,citem.origitem,tt.currentBarterer);
		CloseChooseItem();
	}
	
	public void flipPage(GameObject sender) {
		// Passes true only for a sender named BtNextPage; currentPage goes by ref so TraderTools
		// can update it.
		tt.flipPage(sender.name=="BtNextPage",pageCnt,ref currentPage);
	}
	
	public void changeBarterer(GameObject sender) {
		tt.changeBarterer(sender.name=="BtNext");
		updateChosenoneImage();
	}
	
	/// <summary>
	/// Reports a cancel as (false, null, -1) and closes the window.
	/// </summary>
	public void CancelChooseItem() {
		if(phoneHome!=null)
			phoneHome(false,null,-1);
		CloseChooseItem();
	}
	
	private void CloseChooseItem() {
		NGUITools.SetActive(window.gameObject,false);
		MCP.HighlightCharacter(null);
	}
}
