/*
 * Holds the healer's three base prices and the bounds of a price modifier, each read from a child
 * element. Each value falls back to 0 when the helper supplies none.
 */
using UnityEngine;
using System.Xml;

namespace PRIVIVAN.Model
{
	public partial class GlobalSettings {
		public class HealerSettings {

			public int basepricele { get; private set; }
			public int basepricesick { get; private set; }
			public int basepricepoison { get; private set; }
			public float minmodifier { get; private set; }
			public float maxmodifier { get; private set; }

			public HealerSettings(XmlNode x) {
				basepricele = XmlTools.tryGetChildInt (x, "basepricele", 0);
				basepricesick = XmlTools.tryGetChildInt (x, "basepricesick", 0);
				basepricepoison = XmlTools.tryGetChildInt (x, "basepricepoison", 0);
				minmodifier = XmlTools.tryGetChildFloat (x, "minmodifier", 0f);
				maxmodifier = XmlTools.tryGetChildFloat (x, "maxmodifier", 0f);
			}

		}
	}
}
