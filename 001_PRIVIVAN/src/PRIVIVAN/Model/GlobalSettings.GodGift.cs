/*
 * Maps each god to a list of gifts read from that god's child elements. Each element's name
 * selects the ModifierType, its id attribute names the target and its text gives the value. An id
 * that does not parse falls back to Praios, and an unknown element name falls back to skill.
 */
using System;
using System.Xml;
using System.Collections.Generic;

namespace PRIVIVAN.Model
{
	public partial class GlobalSettings {
		public class GodGift {
			public class Gift {
				public ModifierType type { get; private set; }
				public string id { get; private set; }
				public int val { get; private set; }
				public Gift(XmlNode x) {
					id = XmlTools.tryGetAttribute (x.Attributes ["id"], "schwimmen");
					try {
						type = (ModifierType)Enum.Parse (typeof(ModifierType), x.Name);
					} catch (Exception) {
						type = ModifierType.skill;
					}
					val = XmlTools.tryGetInnertextInt(x, 0);
				}
			}
			public Dictionary<GodChoice, List<Gift>> gifts;

			public GodGift(XmlNode x) {
				gifts = new Dictionary<GodChoice, List<Gift>> ();
				XmlNodeList xnl = x.SelectNodes ("god");
				GodChoice god;
				XmlNodeList xnl2;
				foreach (XmlNode xn in xnl) {
					try {
						god = (GodChoice)Enum.Parse (typeof(GodChoice), XmlTools.tryGetAttribute (xn.Attributes ["id"], "Praios"));
					} catch (Exception) {
						god = GodChoice.Praios;
					}
					// Only the first god element per god is read; later elements resolving to the
					// same god are ignored, including ids that fell back to Praios.
					if (! gifts.ContainsKey (god)) {
						gifts.Add (god, new List<Gift> ());
						xnl2 = xn.SelectNodes ("*");
						foreach (XmlNode xn2 in xnl2) {
							gifts [god].Add (new Gift (xn2));
						}
					}
				}
			}
		}
	}
}
