/*
 * Holds one effect of an item definition: when it applies (on), what it changes (type), an
 * optional target (which), spell, modifier and duration. ItemDefinition.load builds these from
 * effects/effect XML nodes, and armor and weapon definitions add equip effects for AT, PA, BE and
 * RS through the four-argument constructor.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

namespace PRIVIVAN.Model {
	[System.Serializable] // necessary so the loads/saves can work off these items
	public class ItemEffect:Effect {
		protected string _on;
		protected string _type;
		protected string _which;
		protected string _spell;
		protected int _mod; // effect value
		protected int _duration;
		protected int _itemid;

		public Item ofitem;


		public string on {get{return _on;}}
		public string type {get{return _type;}}
		public string which {get{return _which;}}
		public string spell {get{return _spell;}}
		public int mod {get {return _mod;}}
		public int duration {get {return _duration;}}
		public string effGroup { get; private set; }
		public override string intname {
			// Derived from item id, trigger and type, e.g. item 12 with on "equip" and type "AT"
			// gives "12_equip_AT", so two effects of one item with the same on and type share a
			// name.
			get {return string.Format("{0}_{1}_{2}", _itemid, _on, _type); }
			// Assignments are discarded, since the name is always derived.
			set {}
		}
		public override SerializableStringDictionary<int> effects {
			// Builds a new one-entry dictionary on each read, mapping type to mod.
			get { SerializableStringDictionary<int> dct=new SerializableStringDictionary<int>(); dct.Add(_type,mod); return dct;}
		}

		public ItemEffect(XmlNode eff, int itemid) {
			// on and type are mandatory and throw before any field is set; the other attributes
			// fall back to empty text or 0.
			if (eff.Attributes["on"]==null) {
				throw new MissingFieldException("ItemEffect mandatory attribute on missing");
			}
			if (eff.Attributes["type"]==null) {
				throw new MissingFieldException("ItemEffect mandatory attribute type missing");
			}
			_on=eff.Attributes["on"].Value;
			_type=eff.Attributes["type"].Value;
			_which=XmlTools.tryGetAttribute(eff.Attributes["which"], "");
			_spell=XmlTools.tryGetAttribute(eff.Attributes["spell"], "");
			_mod=XmlTools.tryGetAttributeInt(eff.Attributes["mod"], 0);
			_duration=XmlTools.tryGetAttributeInt(eff.Attributes["duration"], 0);
			effGroup=XmlTools.tryGetAttribute(eff.Attributes["group"], "");
			_itemid=itemid;
		}

		public ItemEffect(string on, string type, int mod, int itemid) {
			_on=on;
			_type=type;
			_mod=mod;
			_itemid=itemid;
			// which, spell and duration stay null or 0 for these built effects.
			effGroup="";
		}
	}
}
