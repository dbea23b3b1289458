using System;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine;
using PRIVIVAN;

namespace PRIVIVAN.Model {
	/// <summary>
	/// Item. Works like: You know someone with a light armor. That guy wears
	/// a light armor. You know another guy with a light armor. That guy also
	/// wears a light armor. The two guys have different armors, for sure, 
	/// but they still are both light armor (our example use case), since you
	/// only know the TYPE of item. It is the same compared to weapons, potions
	/// and whatnot.
	/// </summary>
	public class Item {
		/// <summary>
		/// Order matters: ItemSet sorting compares slots by this enum order, and noequip is the
		/// fallback for unparsable slot text.
		/// </summary>
		public enum EquipType {inventory, weapon, shield, ring, leg, underleg, shoe, arm, upperarm, chest
								, belly, coat, neck, head, noequip, autoequip}
		protected ItemDefinition _base; // item stats
		protected int _count; // number of items
		protected int _bf; // item state

		protected int _uses; // item uses (connected to some scrolls/spells/potions)

		protected bool _broken; // set if the item broke (is held like a boolean so we don't have to poke into BF when actually just wanting to know about this).
		protected bool _magical; // for items where the magic is not part of it's basic function (this is basic function)

		protected int _itemrep; // Some unique key for inventory manageing. Only exists in the the game and will not be serialized.

		[XmlElement(Order = 1)]
		public int itemid { get { return _base.id; } set { if (!ItemDefinition.repo.TryGetValue(value, out _base)) throw new MissingReferenceException("Item with id "+value+" is unknown"); _magical=_base.magical; } }
		public int weight {get {return _base.weight*_count;}}
		[XmlElement(Order = 2)]
		public int BF { get { return _bf; }
						 // A BF of 0 means "unset" and becomes the weapon's base BF. Non-breakable
						 // items keep 0.
						 set {
						 	if (value==0 && baseBF!=-1)
						 		_bf=baseBF;
						 	else
								_bf=value;}
							}
		[XmlIgnore]
		public string hlpslot; // Used in load/save for deserializing "slot" attribute

		[XmlElement(Order = 3)]
		public int itemrep {
			// Lazily assigned a random 0..999 key when first read; keys are not guaranteed unique.
			get {
				if (_itemrep==-1) 
					_itemrep=UnityEngine.Random.Range(0,1000);
				return _itemrep;
			}
			set {
				_itemrep=value;
			}
		}
		public int baseBF { get { if (baseitem is IItemBreakable) return (baseitem as IItemBreakable).baseBF; return -1; } }
		public string bfcaption {get {
			if (!(baseitem is IItemBreakable)) return "";
			CraftyLocalization loca=CraftyLocalization.instance;
			if (_bf==baseBF) return loca.Get("text_itemdamage_none");
			// Damage level is the BF increase above base, clamped to 1..6, e.g. base 2 and BF 5
			// gives text_itemdamage_3.
			int i=Mathf.Clamp(_bf-baseBF, 1, 6);
			return loca.Get("text_itemdamage_" + i);
		}}
		public string quality { get { 
			if (baseitem is IItemBreakable) return CraftyLocalization.Loca("text_basebfquality_" + baseBF);
			return ""; 
		}}

		[XmlElement(Order = 4)]
		public bool isMagical {get {return _magical;} set {_magical=value;}}
		[XmlElement(Order = 5)]
		public bool isBroken { get { return _broken; } set {_broken=value;} }
		public bool isStackable { get { return _base.stackable; } }
		public bool isPersonal { get { return _base.personal; } }
		[XmlElement(Order = 6)]
		public int uses { get { return _uses; } set { _uses=value; }}

		public ItemDefinition baseitem {get {return _base;}}
		[XmlElement(Order = 7)]
		public int count {get {return _count;}set{_count=value;}}
		/// <summary>
		/// Slot that the item belongs, that is, to which one it can be assigned. Type is converted out of the string in the definition.
		/// </summary>
		/// <value>The slot.</value>
		public EquipType slot {
			get {
				EquipType ret=EquipType.noequip;
				try {
					ret=(EquipType)Enum.Parse(typeof(EquipType), _base.slot);
				} catch (Exception) {
				}
				return ret;
			}
		}
		public UnityEngine.Texture2D image {get { return Resources.Load("item/"+_base.image) as Texture2D;}}
		public string name { get { return CraftyLocalization.instance.Get("item_" + _base.id + "_sin"); } }
		public string plname { get { return CraftyLocalization.instance.Get("item_" + _base.id + "_plu"); } }
		public string desc { get { return CraftyLocalization.instance.Get("item_" + _base.id + "_desc"); } }
		/// <summary>
		/// Get the number of inventory slots that the item takes. This means, how many slots the item would take if the item
		/// is stackable. It is only a help function.
		/// </summary>
		/// <value>The slots.</value>
		public int slots { get { if (_base.stackable) {
					// Rounds up: 45 items at 20 per stack need 3 slots.
					int calc=_count / _base.itemsPerStack;
					if (_count % _base.itemsPerStack>0)
						calc++;
					return calc;
				} else
					return _count;
		}}

		void writeToLog(string txt) {
			MCPIF.LogDiceroll (txt);
		}
		public bool checkBF() {
			// Breaks when the roll is at or below the current BF, so a higher BF breaks more
			// easily.
			Dice diceroll=new Dice(6, 0, 2);
			int value=diceroll.roll();
			bool broke=(value<=_bf);
			writeToLog(string.Format("Check BF on {0} (BF {1}): Threw {2}, so {3}", name, _bf, value, broke?"broken":"success"));
			return broke;
		}
		/// <summary>
		/// Parameterless constructor for XML deserialization; the definition is attached once
		/// itemid is set.
		/// </summary>
		public Item() {
			_count=1;
			_bf=0;
			_uses=0;
		}
		public Item(int _itemid) {
			_itemrep=-1;
			_count=1;
			_broken=false;
			// Must come before the effect loop and before BF, both of which need the definition.
			itemid=_itemid;
			foreach(ItemEffect ie in _base.getByCondition(new string[] {"spawn"})) {
				if (ie.type=="uses")
					_uses=ie.mod;
			}
			BF=0;
		}

		public Item(Item copyfrom) {
			_itemrep=copyfrom._itemrep;
			_count=copyfrom._count;
			_broken=copyfrom._broken;
			_uses=copyfrom._uses;
			itemid=copyfrom.itemid;
			// Copying BF after itemid lets a 0 BF fall back to the base BF again.
			BF=copyfrom.BF;
			_magical=copyfrom._magical;
		}
	}
}
