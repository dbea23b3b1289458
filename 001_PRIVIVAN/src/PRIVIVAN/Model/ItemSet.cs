using UnityEngine;

using System;
using System.Collections.Generic;
using System.Xml;

namespace PRIVIVAN.Model {
	/// <summary>
	/// A set of ItemEntries. Market/trader will actually return a complete set of products as retrieved
	/// from this class.
	/// </summary>
	public class ItemSet {
		public List<ItemEntry> entry;

		public ItemSet() {
			entry=new List<ItemEntry>();
		}

		/// <summary>
		/// Deep copy: every entry and its item are copied, so rolling a copy leaves the source
		/// unchanged.
		/// </summary>
		public ItemSet(ItemSet copyfrom) {
			entry=new List<ItemEntry>();
			if (copyfrom!=null && copyfrom.entry!=null) {
				for(int i=0; i<copyfrom.entry.Count; i++) {
					entry.Add(new ItemEntry(copyfrom.entry[i]));
				}
			}
		}

		/// <summary>
		/// Reads a ItemSet from a given XML node of form item to setup a new itemset.
		/// Parameter defaultcount specifies which amount of items is the fallback value, in case the
		/// item has no amount specified otherwise.
		/// </summary>
		/// <param name="root">ItemSet or Market node to read from.</param>
		public void read(XmlNode root, int defaultcount=1) {
			if (root==null) return;
			XmlNodeList itms=root.SelectNodes("item");
			entry.Clear();
			ItemEntry act;
			foreach(XmlNode i in itms) {
				act=new ItemEntry();
				try {
					// The element text is the base price; the chance defaults to 100, which means
					// always present.
					act.price=XmlTools.tryGetInnertextInt(i, 0, false);
					int itemid=XmlTools.tryGetAttributeInt(i.Attributes["id"], -1);
					if (itemid==-1) {
						throw new Exception("ItemSet XML-Read: Missing required attribute id");
					}
					int amount=XmlTools.tryGetAttributeInt(i.Attributes["count"], defaultcount, false);
					act.item=new Item(itemid);
					act.item.count=amount;
					act.chance=XmlTools.tryGetAttributeInt(i.Attributes["chance"],100,false);
					entry.Add(act);
				} catch (Exception e) {
					MCPIF.LogWarning("Error reading node " + i.OuterXml + ": " + e);
				}
			}
		}

		public void sort() {
			entry.Sort(SortList);
		}


		/// <summary>
		/// Rolls the chance and price for every item in the array. This is done for every new fetch of the itemset because
		/// each new time the player talks to market they can expect a different set of goods. However, the same item can only be
		/// not available or available. original item-counts from the xml is left alone, since they are considered as minimum amount.
		/// </summary>
		/// <param name="randseed">If not -1, then this is used as Random.seed. The seed is reset afterwards.</param>
		public void rollChanceAndPrice(float minPriceMult, float maxPriceMult, int randseed=-1) {
			int i=0;
			int oldseed=UnityEngine.Random.seed;
			if (randseed!=-1) UnityEngine.Random.seed=randseed;
			while(i<entry.Count) {
				ItemEntry ie=entry[i];
				int rndval=UnityEngine.Random.Range(0, 100);
				if (rndval>=ie.chance) {
					entry.RemoveAt(i);
				} else {
					ie.price=Mathf.RoundToInt(ie.price*UnityEngine.Random.Range(minPriceMult, maxPriceMult));
					i++;
				}
			}
			if (randseed!=-1) UnityEngine.Random.seed=oldseed;
		}
		/// <summary>
		/// Matches by item id only. On a match the price stays unchanged and only the count is
		/// replaced.
		/// </summary>
		public void SetItem(Item itm, int count, int price) {
			ItemEntry entr=GetItem(itm);
			if (entr.item==null) {
				entr.item=itm;entr.price=price;entr.item.count=count;
				entry.Add(entr);
			}
			entr.item.count=count;
		}
		public ItemEntry GetItem(Item itm) {
			foreach (ItemEntry e in entry) {
				if (e.item.itemid==itm.itemid) {
					return e;
				}
			}
			// An empty entry with a null item means "not found"; callers test item for null.
			return new ItemEntry();
		}
		public ItemEntry GetItemEntry(ItemEntry itme) {
			foreach (ItemEntry e in entry) {
				if (e.originpc==itme.originpc && e.originslot==itme.originslot && e.item.itemid==itme.item.itemid) {
					return e;
				}
			}
			return new ItemEntry();
		}
		public void SetItemEntry(ItemEntry itme, int count, int price) {
			ItemEntry entr=GetItemEntry(itme);
			if (entr.item==null) {
				entr.item=new Item(itme.item.itemid);entr.originpc=itme.originpc;entr.originslot=itme.originslot;entr.price=price;entr.item.count=count;
				entry.Add(entr);
			}
			entr.item.count=count;
		}
		/// <summary>
		/// Matches on id, owner and slot; the new entry starts at count 0 so the addition gives the
		/// total.
		/// </summary>
		public void AddItem(Item itm, int count) {
			ItemEntry add=new ItemEntry();add.item=itm;
			ItemEntry entr=GetItemEntry(add);
			if (entr.item==null) {
				entr.item=new Item(add.item.itemid);
				entr.item.count=0;
				entry.Add(entr);
			}
			entr.item.count+=count;
		}


		/// <summary>
		/// Sorts by slot, then weapons by skill, then by price.
		/// </summary>
		int SortList(ItemEntry a, ItemEntry b) {
			int ret=a.item.slot.CompareTo(b.item.slot);
			if (ret!=0)
				return ret;
			if (a.item.slot==Item.EquipType.weapon) {
				WeaponDefinition awd=(a.item.baseitem as WeaponDefinition);
				WeaponDefinition bwd=(b.item.baseitem as WeaponDefinition);
				if (awd!=null && bwd!=null) {
					ret=awd.skill.CompareTo(bwd.skill);
					if (ret!=0)
						return ret;
				}
			}
			return a.price.CompareTo(b.price);
		}
		

		public override string ToString()
		{
			string str="[Itemset:\n";
			foreach (ItemEntry e in entry) {
				str+=e.item.count.ToString() + "x " + e.item.name + " (" + e.item.itemid.ToString() + ")\n";
			}
			str+="]";
			return str;
		}

		public class ItemEntry {
			public int price;
			public int originpc;
			public string originslot;
			public Item item;
			public int chance;

			public ItemEntry() {
				originslot="";
			}
			/// <summary>
			/// The item is copied, so changing the copy's counts leaves the source untouched.
			/// </summary>
			public ItemEntry(ItemEntry copyfrom) {
				price=copyfrom.price;
				originpc=copyfrom.originpc;
				originslot=copyfrom.originslot;
				item=new Item(copyfrom.item);
				chance=copyfrom.chance;
			}
		}
	}
}
