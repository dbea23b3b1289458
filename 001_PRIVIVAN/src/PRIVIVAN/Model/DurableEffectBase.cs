using UnityEngine;
using System;
using System.Xml;


namespace PRIVIVAN.Model {
	public class DurableEffectBase : ICloneable {
		public string intname{get; private set;} // this is either an internal name that we can use as a translation id, or actual name when langid is ""
		public string langid{get; private set;} // if not empty, this is used as the translation id
		public enum DisplayType { none=0, positive, negative, unconscious, dead, sick };
		public enum Type { sickness=0, poison, blessing, curse, other };
		public Type type {get; private set;} 
		public bool isBattleEffect;  // as opposed to a permanent, persistent effect
		public DisplayType disptype{get; private set;}  

		public float duration; // in days (0: permanently, until some action removes it)

		public string followup; // name of a possible effect that follows - that can happen

		public int healdiff{get; private set;}

		private bool _hidden;
		public DurableEffectBase() {
			mods = new SerializableStringDictionary<int>();
		}

		/// <summary>
		/// Copies every field and gives the copy its own mods dictionary, so changing the copy's
		/// mods leaves the original untouched.
		/// </summary>
		public DurableEffectBase(DurableEffectBase o) {
			intname = o.intname;
			langid = o.langid;
			duration = o.duration;
			followup = o.followup;
			isBattleEffect = o.isBattleEffect;
			healdiff = o.healdiff;
			cantact = o.cantact;
			cantmove = o.cantmove;
			cantregen = o.cantregen;
			needcarry = o.needcarry;
			type = o.type;
			disptype = o.disptype;
			mods = new SerializableStringDictionary<int>();
			_hidden = o._hidden;
			foreach (var k in o.mods.Keys) {
				mods.Add(k,o.mods[k]);
			}
		}

		public object Clone()
		{
			return new DurableEffectBase(this);
		}

		public bool hidden {
			get { return _hidden; }
			private set{ _hidden = value; }
		}

		public bool cantact{get; private set;}
		public bool cantmove{get; private set;}
		public bool cantregen{get; private set;}
		public bool needcarry{get;private set;}
		public SerializableStringDictionary<int> mods;

		public DurableEffectBase(XmlNode n) {
			intname = XmlTools.tryGetAttribute(n.Attributes["intname"],"");
			langid = XmlTools.tryGetAttribute(n.Attributes["langid"],"");
			// The attribute is read in hours and stored in days, so duration="36" gives 1.5 days;
			// a missing attribute gives 0, meaning permanent.
			duration = XmlTools.tryGetAttributeInt(n.Attributes["duration"],0) / 24.0f;
			followup = XmlTools.tryGetAttribute(n.Attributes["followup"],"");
			isBattleEffect = XmlTools.tryGetAttribute(n.Attributes["battle"],"") == "true";
			// Defaults to 1 when the healdifficulty child is absent.
			healdiff = XmlTools.tryGetChildInt(n,"healdifficulty",1);

			string atype;
			atype = XmlTools.tryGetAttribute(n.Attributes["type"],"other");
			cantact = XmlTools.tryGetChild(n,"cantact","false") == "true";
			cantmove = XmlTools.tryGetChild(n,"cantmove","false") == "true";
			cantregen = XmlTools.tryGetChild(n,"cantregen","false") == "true";
			needcarry = XmlTools.tryGetChild(n,"needcarry","false") == "true";
			// An unknown type name makes Enum.Parse throw out of the constructor, unlike display
			// below, which falls back to none.
			type = (Type) Enum.Parse(typeof(Type), atype);

			String dispType;
			try {
				// Any display value that does not name a DisplayType member, including a wrong
				// case, ends up as none.
				dispType = XmlTools.tryGetChild(n,"display","none");
				disptype = (DisplayType) Enum.Parse(typeof(DisplayType),dispType);
			} catch (Exception ) { // well now we will never see an error
				disptype = DisplayType.none;
			}
			mods = new SerializableStringDictionary<int>();
			_hidden = XmlTools.tryGetAttribute(n.Attributes["hidden"],"false") == "true";
			var nodes = n.SelectNodes("mod");
			foreach(XmlNode node in nodes) {
				// Mods without a key are skipped; a repeated key keeps the last value.
				atype = XmlTools.tryGetAttribute(node.Attributes["key"],"");
				if (atype != "") {
					mods[atype] = XmlTools.tryGetInnertextInt(node,0);
				}
			}
		}
	}
}
