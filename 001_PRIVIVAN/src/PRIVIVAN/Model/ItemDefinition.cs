using UnityEngine;

using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace PRIVIVAN.Model {
	/// <summary>
	/// Static definition of one item type loaded from the XML datafile; shared by every carried
	/// Item of that id.
	/// </summary>
	public class ItemDefinition {
		public static string datafile="items2b.xml";
		protected string _image; // Name of the image in Unity's ressource folder "item/"
		protected string _slot; // Slot on the char, where the item can be put on
		protected string _canusegrid;
		protected int _value; // Value in S
		protected int _origid; // Original item id for references
		protected int _weight; // Weight in g
		protected bool _stackable; // Can multiple items fit into one slot?
		protected bool _personal; // Can be used by only ONE character
		protected bool _magical; // Is magical item
		protected int _itemsperstack; // How many items can fit in one slot
		protected int _uses; // How often can the item be used?

		protected List<ItemEffect> _effects;

		public string image { get { return _image; } }
		public string slot { get { return _slot; } }
		public int val { get { return _value; } }
		public int id { get { return _origid; } }
		public int weight { get { return _weight; } }
		public bool stackable { get { return _stackable; } }
		public bool personal { get { return _personal; } }
		public bool magical { get { return _magical; } }
		public int itemsPerStack { get { return _itemsperstack; } }

		public string prefdisp { get; private set; }
		public string dispclass { get; private set; }

		public ItemDefinition() {
		}
		public static Dictionary<int,ItemDefinition> repo;
		/// <summary>
		/// Rebuilds repo from scratch, so items created against the old repo keep their old
		/// definition objects. Missing images are collected and reported in one warning instead of
		/// stopping the load.
		/// </summary>
		public static void load(bool checkimage=true) {
			string imgproblems="";
			string filepath=GlobalSettings.DataFilePath(datafile);
			using (FileStream fs=new FileStream(filepath, FileMode.Open, FileAccess.Read, FileShare.Read)) {
				XmlDocument doc=new XmlDocument();
				doc.Load(fs);
				XmlNode root=doc.DocumentElement;
				repo=new Dictionary<int, ItemDefinition>();
				XmlNodeList items=root.SelectNodes("item");
				ItemDefinition currentadd;
				foreach (XmlNode item in items) {
					// A nested armor or weapon node only picks the subclass when it has at least
					// one attribute; an empty tag loads as a plain item.
					if (item.SelectSingleNode("armor")!=null && item.SelectSingleNode("armor").Attributes.Count>0) {
						currentadd=new ArmorDefinition();
					} else if (item.SelectSingleNode("weapon")!=null && item.SelectSingleNode("weapon").Attributes.Count>0) {
						currentadd=new WeaponDefinition();
					} else {
						currentadd=new ItemDefinition();
					}
					currentadd.load(item);
					// Keyed by origid, so a later node with the same id replaces the earlier one,
					// and items without origid all collide on 0.
					repo[currentadd._origid]=currentadd;
					// if there is no image the item wont show up as a thumbnail. It is clearly better to put out a warning than simply displaying nothing in the graphical interface, or dying in a graphical interface when the item is added into the inventory
					if (checkimage) {
		                UnityEngine.Object texturloaded=null;
		         		try {
		                    // The path is relative to a Resources folder, so images must sit under
		                    // "item/" there.
		                    texturloaded=Resources.Load("item/" + currentadd._image);
		                    if (texturloaded==null) {
		                        imgproblems+=currentadd._image+"\n" ;
		                    } 
		                } catch (System.Exception) {
		                    imgproblems+=currentadd._image+"\n" ;
		                }

				    }
				}
				Debug.Log("Read " + repo.Count + " items");
				if (imgproblems!="") {
					Debug.LogWarning("Item Load Failures with: \n" + imgproblems);
				}
			}
		}

		/// <summary>
		/// Overridden by subclasses, which call this first because they append to the effect list
		/// created here.
		/// </summary>
		public virtual void load(XmlNode oneitem) {
			_slot=XmlTools.tryGetAttribute(oneitem.Attributes["slot"], "");
			_image=XmlTools.tryGetAttribute(oneitem.Attributes["image"], "");
			_value=XmlTools.tryGetAttributeInt(oneitem.Attributes["value"], 0);
			_origid=XmlTools.tryGetAttributeInt(oneitem.Attributes["origid"], 0);
			_weight=XmlTools.tryGetAttributeInt(oneitem.Attributes["weight"], 0);
			_stackable=(XmlTools.tryGetAttribute(oneitem.Attributes["stackable"], "")=="1");
			_personal=(XmlTools.tryGetAttribute(oneitem.Attributes["personal"], "")=="1");
			_magical=(XmlTools.tryGetAttribute(oneitem.Attributes["magical"], "")=="1");
			// Without the attribute a stack holds 20 items.
			_itemsperstack=XmlTools.tryGetAttributeInt(oneitem.Attributes["itemsperstack"], 20);
			_canusegrid=XmlTools.tryGetAttribute(oneitem.Attributes["canuse"], "");
			prefdisp=XmlTools.tryGetAttribute(oneitem.Attributes["prefdisp"], "");
			dispclass=XmlTools.tryGetAttribute(oneitem.Attributes["dispclass"], "");
			_uses=0;

			XmlNodeList eff=oneitem.SelectNodes("effects/effect");
			_effects=new List<ItemEffect>(eff.Count);
			foreach (XmlNode e in eff) {
				// Each effect keeps the item id so its intname stays unique per item.
				_effects.Add(new ItemEffect(e, _origid));
			}
		}
		public bool hascanuse { get { return !(_canusegrid==""); } }
		/// <summary>
		/// Plain substring test: the class shortkey only has to appear somewhere in the canuse
		/// text, so a key contained in another key also matches.
		/// </summary>
		public bool canuse(CharacterClass cc) {
			if (_canusegrid=="")
				return true;

			string k=cc.shortkey;
			return (_canusegrid.IndexOf(k)>-1);
		}
		/// <summary>
		/// An effect is added once per matching condition, so duplicate entries in cond give
		/// duplicate results.
		/// </summary>
		public List<ItemEffect> getByCondition(params string[] cond) {
			List<ItemEffect> retval=new List<ItemEffect>();
			foreach(ItemEffect e in _effects) {
				foreach(string c in cond) {
					if (e.on==c) {
						retval.Add(e);
					}
				}
			}
			return retval;
		}
		public bool hasEffect(string _type) {
			foreach(ItemEffect e in _effects) {
				if (e.type==_type)
					return true;
			}
			return false;
		}
		/// <summary>
		/// Returns the which text of the first data effect of that type, or an empty string when
		/// none matches.
		/// </summary>
		public string hasStringData(string _type) {
			foreach(ItemEffect e in _effects) {
				if (e.type==_type && e.on=="data")
					return e.which;
			}
			return "";
		}
		public bool hasSpecificEffect(string _on, string _type, string _which) {
			foreach(ItemEffect e in _effects) {
				if (e.type==_type && e.on==_on && e.which==_which)
					return true;
			}
			return false;
		}
		public bool hasAction(string _on) {
			foreach(ItemEffect e in _effects) {
				if (e.on==_on)
					return true;
			}
			return false;
		}


	}

	public class ArmorDefinition:ItemDefinition {
		protected int _armor; // Armor value
		protected int _pa; // PA modifier if armor is worn
		protected int _at; // AT modifier if armor is worn
		protected int _be; // BE modifier if armor is worn

		public int armor { get { return _armor; } }
		public int at { get { return _at; } }
		public int pa { get { return _pa; } }

		public ArmorDefinition():base() {
		}

		/// <summary>
		/// Adds the armor values as equip effects after the base load. BE is the negated sum of AT
		/// and PA, e.g. at -1, pa -2 gives BE +3.
		/// </summary>
		public override void load(XmlNode oneitem) {
			base.load(oneitem);
			XmlNode arm=oneitem.SelectSingleNode("armor");
			_armor=XmlTools.tryGetAttributeInt(arm.Attributes["armor"], 0);
			_at=XmlTools.tryGetAttributeInt(arm.Attributes["at"], 0);
			_pa=XmlTools.tryGetAttributeInt(arm.Attributes["pa"], 0);
			if (_at!=0 || _pa!=0) _effects.Add(new ItemEffect("equip", "BE", (_at+_pa)*-1, _origid));
			if (_at!=0) _effects.Add(new ItemEffect("equip","AT",_at,_origid));
			if (_pa!=0) _effects.Add(new ItemEffect("equip","PA",_pa,_origid));
			if (_armor!=0) _effects.Add(new ItemEffect("equip","RS",_armor,_origid));
		}
	}
}
