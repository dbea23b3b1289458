/*
 * Shows a popup for one inventory item. The static Show puts the window at the item's position,
 * fills in the name, description, uses and weight labels, chooses which action buttons appear, and
 * resizes the layout to fit the description. A button click goes to ExecAction, which acts on the
 * remembered caller item using the action chosen during ShowItem and then hides the window. Start
 * must run first, because it sets the shared instance and records the baseline y positions that
 * the layout uses.
 */
using UnityEngine;

public class ItemInfo : MonoBehaviour {
	public UIPanel window;
	public UITexture bg;
	public UICraftyImageButton bt1;
	public UICraftyImageButton bt2;
	public UICraftyImageButton bt3;
	// item info
	public UILabel itemname;
	public UILabel itemdesc;
	public UILabel stats1;
	public UILabel stats2;
	public UILabel stats3;
	public UILabel itemstate;
	public UITexture itemimage;
	
	PRIVIVAN.Model.Item itm;
	
	CraftyDDItem caller;
	
	public static ItemInfo mInst;
	/// <summary>
	/// These are the local y of the description label and the background, captured in Start, and
	/// every button and background offset is measured from them.
	/// </summary>
	private float descy=0;
	private float bgy=0;
	
	public bool visible {get;private set;}
	
	void Start(){
		mInst=this;
		visible=false;
		descy=itemdesc.transform.localPosition.y;
		bgy=bg.transform.localPosition.y;
	}
	
	enum ItemAction{consume, use, equip, none};
	
	ItemAction bt1act;
	ItemAction bt2act;
	
	private void ShowItem(CraftyDDItem itemToShow){
		
		caller=itemToShow;
		visible=true;
		CraftyLocalization loca=CraftyLocalization.instance;
		Vector3 position = itemToShow.transform.position;
        // Keeps the window's own depth, so only its x and y follow the item.
        position.z = window.gameObject.transform.position.z;
        window.gameObject.transform.position = position;
		
		window.gameObject.SetActive(true);
		itm=itemToShow.itm;
		itemimage.mainTexture=itm.image;
		// A stack of 3 shows as "3 " followed by the plural name, while a single item uses the
		// plain name.
		if (itm.count>1){
			itemname.text=string.Format("{0} {1}",itm.count,itm.plname);
		}else{
		    itemname.text=itm.name;
		}
		itemdesc.text=itm.desc;
		
		// stats1
		string usestype= itm.baseitem.hasStringData("usestype");
		if (usestype!=string.Empty){
			stats1.text=itm.uses+"x '"+usestype+"'";
		}else{
			stats1.text=string.Empty;
		}
		stats2.text=string.Empty;
		stats3.text =string.Format("{0}: {1} {2}",loca.Get("text_weightcap"), itm.weight,loca.Get("text_weight"));
		itemstate.text=string.Empty;
		
		
		NGUITools.SetActive(bt1.gameObject, true);
		if (itm.baseitem.hasAction("eat")){
			bt1.targetLabel.text=loca.Get("inv_itemconsumeeat");
			bt1act=ItemAction.consume;
		}else
		if ((itm.baseitem.hasAction("drink"))&&((itm.baseitem.hasStringData("usestype")!="water")||(itm.uses>0))){
			bt1.targetLabel.text=loca.Get("inv_itemconsumedrink");
			bt1act=ItemAction.consume;
		}else
		if (itm.baseitem.hasAction("use")){
			bt1.targetLabel.text=loca.Get("inv_itemuse");
			bt1act=ItemAction.use;
		}else
		if (itm.slot!=PRIVIVAN.Model.Item.EquipType.inventory){
			bt1.targetLabel.text=loca.Get("inv_itemequip");
			bt1act=ItemAction.equip;
		}else{
			NGUITools.SetActive(bt1.gameObject, false);
			bt1act=ItemAction.none;
		}
		
		bt2act=ItemAction.none;
		NGUITools.SetActive(bt2.gameObject, false);
		
		if (!itm.isPersonal){
			NGUITools.SetActive(bt3.gameObject, true);
			bt3.targetLabel.text=loca.Get("inv_itemdelete");
		}else{
			NGUITools.SetActive(bt3.gameObject, false);
		}
		
		// Buttons go 10 plus 21 units below the bottom of the description, and the background
		// grows by the label height plus 62. For example, with descy 0 and a 40-high description,
		// the buttons sit at -71.
		Vector2 sz=MeasureTools.LabelPixelSize(itemdesc);
		setYPos(bt1,descy-sz.y-10-21);
		setYPos(bt2,descy-sz.y-10-21);
		setYPos(bt3,descy-sz.y-10-21);
		
		setYSize(bg,bgy-descy+sz.y+20+42);
	}
	
	
	void setYPos(UICraftyImageButton bt, float y){
		Vector3 pos = bt.transform.localPosition;
        pos.y = y;
        bt.transform.localPosition = pos;
	}
	
	void setYSize(UIWidget w, float y){
		Vector3 sz = w.cachedTransform.localScale;
        sz.y = y;
        w.cachedTransform.localScale = sz;
	}
	
	public void ExecAction(GameObject sender){
		if (CharacterScreen.mInst.playerChar.canAct){
			if ((sender.name=="btAction1")){
				string ipos=caller.transform.parent.name;
				// Strips an "et_" prefix from the slot name so that consumeItem gets the bare
				// position.
				if (ipos.Substring(0,3)=="et_"){
					ipos=ipos.Substring(3);
				}
				Debug.Log("bt1action "+bt1act.ToString()+" ipos "+ipos);
				if (bt1act==ItemAction.consume){
					CharacterScreen.mInst.playerChar.consumeItem(ipos);
					CharacterScreen.mInst.UpdateAll();
				}
				if (bt1act==ItemAction.equip){
					caller.autoequipItem();
				}
			}
			if ((sender.name=="btAction2")&&(bt2act==ItemAction.equip)){
					caller.autoequipItem();
			}
			if ((sender.name=="btAction3")){
					CharacterScreen.mInst.DeleteItem(caller.transform.parent.name);
					CharacterScreen.mInst.UpdateAll();
			}
		}else{
			Messagebox.show(CraftyLocalization.Loca("text_incapacitated", CharacterScreen.mInst.playerChar.shortname));
		}
		// The window closes after every click, including when the character cannot act.
		hide();
	}
	
	private void hide(){
		visible=false;
		window.gameObject.SetActive(false);
	}
	
	public static void Show(CraftyDDItem itemToShow){
		mInst.ShowItem(itemToShow);
	}
}
