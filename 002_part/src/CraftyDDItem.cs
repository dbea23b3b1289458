using UnityEngine;
using PRIVIVAN.Model;

/// <summary>
/// Icon of one item in a slot (CraftyDDContainer) of the character screen. A click opens the item
/// info; a drag lights up the slots the item fits, and a drop moves, swaps, stacks or hands it over
/// through CharacterScreen.UpdateItemPosition. The icon rests in its slot at the slot's itemOffset
/// and BaseZ.
/// </summary>
public class CraftyDDItem : MyDragDropItem {

	public UITexture texImage;
	public UILabel lblCount;

	/// <summary>
	/// Depth of the icon at rest, taken from where it lies at the start.
	/// </summary>
	public float BaseZ;

	[System.NonSerialized] public CharacterScreen cs;
	[System.NonSerialized] public Item itm;
	/// <summary>
	/// Holds the slots that are lit up while the icon is dragged.
	/// </summary>
	[System.NonSerialized] public GameObject ddReceiverparent;
	/// <summary>
	/// Where the icon goes while it is dragged; without one it stays in its slot.
	/// </summary>
	[System.NonSerialized] public Transform ddRoot;

	void Start() {
		BaseZ = transform.localPosition.z;
	}

	/// <summary>
	/// Shows the item's image and, for a stack, its count.
	/// </summary>
	public void updateItem() {
		if (itm == null)
			return;
		if (texImage != null)
			texImage.mainTexture = itm.image;
		if (lblCount != null)
			lblCount.text = itm.isStackable && itm.count > 1 ? itm.count.ToString() : string.Empty;
	}

	/// <summary>
	/// Puts the icon back into the slot it came from.
	/// </summary>
	public void moveItem() {
		mIsDragging = false;
		if (mParent != null)
			mTrans.parent = mParent;
		settle();
	}

	/// <summary>
	/// Moves the icon into another slot, which is its slot from now on.
	/// </summary>
	public void switchParent(Transform newParent) {
		mIsDragging = false;
		mParent = newParent;
		mTrans.parent = newParent;
		settle();
	}

	/// <summary>
	/// Moves the item into the slot it is worn in, as a drop there would.
	/// </summary>
	public void autoequipItem() {
		if (cs == null || itm == null)
			return;
		mParent = mTrans.parent;
		CraftyDDContainer from = mParent != null ? mParent.GetComponent<CraftyDDContainer>() : null;
		placeInto(from, cs.findAutoequipContainer(itm, string.Empty));
	}

	protected override void OnDrag(Vector2 delta) {
		if (UICamera.currentTouchID != -1)
			return;
		if (!mIsDragging) {
			mIsDragging = true;
			mParent = mTrans.parent;
			if (ddRoot != null)
				mTrans.parent = ddRoot;
			mTrans.BroadcastMessage("CheckParent", SendMessageOptions.DontRequireReceiver);
			if (itm != null)
				foreach (CraftyDDContainer c in containers())
					c.HighlightMatchingContainer(itm.slot);
		} else {
			mTrans.localPosition += (Vector3)delta;
		}
	}

	protected override void Drop() {
		foreach (CraftyDDContainer c in containers())
			c.UnhighlightContainer();
		CraftyDDContainer from = mParent != null ? mParent.GetComponent<CraftyDDContainer>() : null;
		GameObject under = UICamera.hoveredObject;
		CraftyDDContainer to = under != null ? under.GetComponentInParent<CraftyDDContainer>() : null;
		// A drop on the whole figure goes to the slot the item is worn in, on the side dropped on.
		if (to != null && to.type == Item.EquipType.autoequip && cs != null && itm != null)
			to = cs.findAutoequipContainer(itm, to.name);
		placeInto(from, to);
	}

	protected virtual void OnClick() {
		if (!mIsDragging && itm != null)
			ItemInfo.Show(this);
	}

	private void placeInto(CraftyDDContainer from, CraftyDDContainer to) {
		if (cs == null || itm == null || from == null || to == null || to == from || !accepts(from, to)) {
			moveItem();
			return;
		}
		switch (cs.UpdateItemPosition(from, to, this)) {
			case CharacterScreen.UpdateItemReturn.movenormal:
				switchParent(to.transform);
				break;
			case CharacterScreen.UpdateItemReturn.moveback:
				moveItem();
				break;
			case CharacterScreen.UpdateItemReturn.delete:
				Destroy(gameObject);
				break;
			case CharacterScreen.UpdateItemReturn.noaction:
				// The answer to the input box moves or removes the icon later.
				break;
		}
		// A stack dropped onto another grows that one.
		CraftyDDItem other = to.GetComponentInChildren<CraftyDDItem>();
		if (other != null)
			other.updateItem();
	}

	/// <summary>
	/// A party member takes any item. A slot takes the item when it is a bag slot or the item is
	/// worn there, and the item lying in it must fit the slot it would be swapped into.
	/// </summary>
	private bool accepts(CraftyDDContainer from, CraftyDDContainer to) {
		if (to is CraftyDDCharacter)
			return true;
		if (!fits(to, itm))
			return false;
		CraftyDDItem other = to.GetComponentInChildren<CraftyDDItem>();
		return other == null || other == this || other.itm == null || fits(from, other.itm);
	}

	private static bool fits(CraftyDDContainer c, Item i) {
		return c.type == Item.EquipType.inventory || c.type == i.slot;
	}

	private CraftyDDContainer[] containers() {
		if (ddReceiverparent == null)
			return new CraftyDDContainer[0];
		return ddReceiverparent.GetComponentsInChildren<CraftyDDContainer>();
	}

	/// <summary>
	/// Lays the icon into its slot at rest.
	/// </summary>
	private void settle() {
		Vector2 offset = Vector2.zero;
		CraftyDDContainer c = mTrans.parent != null ? mTrans.parent.GetComponent<CraftyDDContainer>() : null;
		if (c != null)
			offset = c.itemOffset;
		mTrans.localPosition = new Vector3(offset.x, offset.y, BaseZ);
		mTrans.BroadcastMessage("CheckParent", SendMessageOptions.DontRequireReceiver);
	}
}
