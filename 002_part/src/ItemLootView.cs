/*
 * Represents one draggable loot slot that shows an item and its stack size. A drop on a
 * DropCharView gives the item to that character; a drop anywhere else tweens the slot back to
 * where the drag began. For stacks larger than one, an input box asks for the amount, which is
 * split into new items no larger than itemsPerStack. The loot list entry is removed and the slot
 * destroyed only when the whole stack goes.
 */
using UnityEngine;
using PRIVIVAN;

public class ItemLootView : CraftyDDItem {

	private int _count;
	public int count {
		get {
			return _count;
		}
		set {
			_count = value;
			lblCount.text = _count.ToString();
			// Non-stackable items are given a count of 0, so their label stays hidden.
			lblCount.gameObject.SetActive(_count != 0);
		}
	}
	
	private int maxCount;
	
	public LootController tr;
	public PRIVIVAN.Model.ItemSet.ItemEntry origitem;
	/// <summary>
	/// Index passed to removeItemFromLoot when the whole entry leaves the loot.
	/// </summary>
	public int itempos;

	public void SetItem(PRIVIVAN.Model.ItemSet.ItemEntry newitem) {
		this.origitem = newitem;
		this.itm = newitem.item;
		texImage.mainTexture = itm.image;
		if(itm.isStackable) {
			count = itm.count;
		}
		else {
			count = 0;
		}
	}
	
	#region Drag & Drop
	/// <summary>
	/// Local position captured when the drag starts, with z forced to BaseZ. The slot tweens back
	/// here whenever a drop does not take the whole item.
	/// </summary>
	private Vector3 oldlocalpos;
	
	protected override void Drop() {
		var last = UICamera.lastHit;
		var container = (last.collider != null) ? last.collider.gameObject.GetComponent<DropCharView>() : null;
		// Only one free place is checked here; once the amount is known, the real number of stacks
		// is checked again.
		if(container != null && container.canAdd(1)) {
			if(itm.isStackable && itm.count > 1) {
				CraftyInputBox.Show("text_askstackable", 0, itm.count, 1, delegate(bool success, int val) {
					if(success && val > 0) {
						// Example with itemsPerStack 20: val 45 gives 2 slots plus 1 for the
						// remainder, so 3 items of 20, 20 and 5. Val 40 gives 2 items of 20 each.
						if(val > itm.baseitem.itemsPerStack) {
							var slots = val / itm.baseitem.itemsPerStack;
							if(val % itm.baseitem.itemsPerStack > 0) {
								slots += 1;
							}
							if(container.canAdd(slots)) {
								for(var i = 0; i < slots; i++) {
									var newitm = new PRIVIVAN.Model.Item(itm);
									if(i != slots - 1) {
										newitm.count = itm.baseitem.itemsPerStack;
									}
									else if(val % itm.baseitem.itemsPerStack > 0) {
										newitm.count = val % itm.baseitem.itemsPerStack;
									}
									else {
										newitm.count = itm.baseitem.itemsPerStack;
									}
									container.addItemToPC(newitm);
								}
							}
							else {
								// Zeroing val means nothing is subtracted below and the slot snaps
								// back.
								val = 0;
								Messagebox.show(string.Format(CraftyLocalization.Loca("text_inventoryfull"), container.cname), false);
							}
						}
						else {
							var newitm = new PRIVIVAN.Model.Item(itm);
							newitm.count = val;
							container.addItemToPC(newitm);
						}
						itm.count -= val;

						// count still holds the amount from before the subtraction, so this is
						// true when the full stack was taken.
						if(val == count) {
							tr.removeItemFromLoot(itempos);
							GameObject.Destroy(gameObject);
						}
						else {
							count = itm.count;
							mTrans.parent = mParent;
							TweenPosition.Begin(gameObject, 0.2f, oldlocalpos);
							BroadcastMessage("CheckParent", SendMessageOptions.DontRequireReceiver);
						}
					}
					else {
						mTrans.parent = mParent;
						TweenPosition.Begin(gameObject, 0.2f, oldlocalpos);
						BroadcastMessage("CheckParent", SendMessageOptions.DontRequireReceiver);
					}
				});
			}
			else {
				// Single items and stacks of one move whole without asking.
				var newitm = new PRIVIVAN.Model.Item(itm);
				tr.removeItemFromLoot(itempos);
				container.addItemToPC(newitm);
				GameObject.Destroy(gameObject);
			}
			
		}
		else {
			mTrans.parent = mParent;
			TweenPosition.Begin(gameObject, 0.2f, oldlocalpos);
			BroadcastMessage("CheckParent", SendMessageOptions.DontRequireReceiver);
		}
	}

	protected override void OnDrag(Vector2 delta) {
		// Records the start position only on the first drag event, before mIsDragging is set.
		if(UICamera.currentTouchID > -2 && !mIsDragging) {
			oldlocalpos = mTrans.localPosition;
			oldlocalpos.z = BaseZ;
		}
		base.OnDrag(delta);
	}
	
	/// <summary>
	/// Overridden empty so a click does nothing here.
	/// </summary>
	protected override void OnClick() {}
	#endregion
}
