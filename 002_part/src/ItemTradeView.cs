/*
 * Shows one item slot in a trade window. SetItem binds an entry, its price and its icon. Entries
 * with an origin slot become sale items, whose count is capped at the item's stack size. For sale
 * items the label shows how many remain, and the icon greys out when none remain. Clicks are
 * passed to the ITrader, and the tint highlight is moved to this slot.
 */
using UnityEngine;
using PRIVIVAN;

public class ItemTradeView : MonoBehaviour {

	public UITexture tex;
	public int price;
	public PRIVIVAN.Model.Item item;
	public ITrader tr;
	public UILabel labelCount;
	private bool isSale;
	private int maxCount;
	private int _count;
	public int count {
		get {
			return _count;
		}
		set {
			_count = value;
			if(isSale) {
				// Example: maxCount 3 and value 5 clamp to 3, so the label reads 0 and the icon
				// turns grey.
				if(_count > maxCount) _count = maxCount;
				setSoldOut(_count >= maxCount);
				labelCount.text = (maxCount-_count).ToString();
				// The label stays hidden only when both the count and the stack size are at most
				// one.
				labelCount.gameObject.SetActive(_count > 1 || maxCount > 1);
			}
			else {
				labelCount.text = _count.ToString();
				labelCount.gameObject.SetActive(_count != 0);
			}
		}
	}
	
	public bool isBlacksmith;
	public PRIVIVAN.Model.ItemSet.ItemEntry origitem;
	
	public void setSoldOut(bool isout) {
		if(isout) {
			tex.color = new Color(0.3f, 0.3f, 0.3f, 1f);
		}
		else {
			tex.color = new Color(1f, 1f, 1f, 1f);
		}
	}

	public void SetItem(PRIVIVAN.Model.ItemSet.ItemEntry newitem) {
		this.origitem = newitem;
		this.item = newitem.item;
		this.price = newitem.price;
		tex.mainTexture = item.image;
		this.isSale = newitem.originslot != string.Empty;
		if(isSale) {
			maxCount = item.count;
		}
		// Set after maxCount so the setter applies the new cap and label.
		count = 0;
	}
	
	public void OnTooltip(bool show) {
		if(show) {
			var cl = CraftyLocalization.instance;
			string txt;
			if(!isBlacksmith) {
				txt = string.Format(cl.Get("text_traderiteminfo"),
				                    cl.GetPrice(price, false), cl.GetWeight(item.baseitem.weight, false));
			}
			else {
				// Blacksmith items show the adjusted price from calcFinalPrice and the short name
				// of the character at origitem.originpc.
				txt = string.Format(cl.Get("text_blacksmithiteminfo"), cl.GetPrice(BlacksmithController.calcFinalPrice(price), false),
					item.bfcaption, item.quality, MCP.cp.ap.character[origitem.originpc].shortname);
			}
			UICraftyTooltip.ShowText(item.name, txt, collider.transform.position);
		}
		else {
			UICraftyTooltip.ShowText(null,string.Empty);
		}
	}
	
	public void OnClick() {
		tr.ItemClicked(this);
		// Clears the tint on every slot under the same parent, then tints this one, so only one
		// slot looks selected.
		transform.parent.BroadcastMessage("doTint", false, SendMessageOptions.DontRequireReceiver);
		GetComponent<UICraftyColorTint>().doTint(true);
	}
}
