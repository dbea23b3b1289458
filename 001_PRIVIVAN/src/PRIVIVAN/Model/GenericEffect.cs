using System;
using System.Xml;

namespace PRIVIVAN.Model {
	public class GenericEffect {

		public GenericEffect() {
			mods = new SerializableStringDictionary<int>();
		}

		/// <summary>
		/// Does nothing unless the reader is positioned on an effect element, leaving the fields
		/// unset and mods null.
		/// </summary>
		public GenericEffect(XmlReader rd) {
			if(rd.Name == "effect") {
				intname = rd.GetAttribute("intname");
				langid = rd.GetAttribute("langid");
				// Unlike DurableEffectBase, duration is not divided by 24 here, and a missing
				// attribute gives 0.
				duration = System.Convert.ToInt32(rd.GetAttribute("duration"));
				followup = rd.GetAttribute("followup");
				isBattleEffect = rd.GetAttribute("battle") == "true";
				rd.ReadStartElement("effect");

				mods = new SerializableStringDictionary<int>();

				// Expects the first child to be a mod; anything else is passed over and
				// ReadToNextSibling looks for the next mod. ReadString stops on the mod's end tag,
				// so the search starts right after it. A mod without a key is passed over.
				do {
					if(rd.Name == "mod") {
						string k = rd.GetAttribute("key");
						if (!string.IsNullOrEmpty(k))
							mods[k] = XmlConvert.ToInt32(rd.ReadString());
					}
				}while (rd.ReadToNextSibling("mod"));

				rd.ReadEndElement();
			}
		}

		public string intname;
		public string langid;

		public bool isBattleEffect;

		public float duration; // in days (0: permanently, until some action removes it)

		public string followup; // name of a possible effect that follows - that can happen

		public SerializableStringDictionary<int> mods;
	}
}
