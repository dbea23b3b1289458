/*
 * Reads the ship types offered at harbors and the ranges used to randomize ship names, prices and
 * speeds. The random properties draw a fresh value on every read, so a caller that needs a stable
 * value must store it.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using UnityEngine;


namespace PRIVIVAN.Model
{
	public partial class GlobalSettings {
		public class HarborSettings {
			public class ShipType {
				public string name { get; private set; }
				public int basespeed { get; private set; }
				public float costpermile { get; private set; }
				public ShipType(XmlNode x) {
					name = XmlTools.tryGetChild (x, "name", "");
					basespeed = XmlTools.tryGetChildInt (x, "speed");
					costpermile = XmlTools.tryGetChildFloat (x, "costpermile");
				}
			}

			public List<ShipType> ships;
			private string shipnameprefix = "";
			private int shipnamecount = 0;

			public float minmultprice { get; private set; }
			public float maxmultprice { get; private set; }
			public float minmultspeed { get; private set; }
			public float maxmultspeed { get; private set; }

			public HarborSettings(XmlNode x) {
				XmlNodeList xnl = x.SelectNodes ("shiptype");
				// Creates one ShipType per shiptype element; with no such elements the list is
				// empty.
				ships = new List<ShipType> (xnl.Count);
				foreach (XmlNode xn in xnl) {
					ships.Add (new ShipType (xn));
				}
				shipnameprefix = XmlTools.tryGetChild (x, "shipnameprefix", "");
				shipnamecount = XmlTools.tryGetChildInt (x, "shipnamecount");
				minmultprice = XmlTools.tryGetChildFloat (x, "minmultprice");
				maxmultprice = XmlTools.tryGetChildFloat (x, "maxmultprice");
				minmultspeed = XmlTools.tryGetChildFloat (x, "minmultspeed");
				maxmultspeed = XmlTools.tryGetChildFloat (x, "maxmultspeed");
			}
			/// <summary>
			/// Integer Random.Range excludes its top, so with shipnamecount 5 the numeric suffix
			/// runs from 0 to 4.
			/// </summary>
			public string randomshipname {
				get {
					return string.Format ("{0}{1}", shipnameprefix, UnityEngine.Random.Range (0, shipnamecount));
				}
			}
			/// <summary>
			/// Float Random.Range includes both bounds, so bounds 0.8 and 1.2 give any multiplier
			/// from 0.8 to 1.2.
			/// </summary>
			public float randompricemult {
				get {
					return UnityEngine.Random.Range (minmultprice, maxmultprice);
				}
			}
			public float randomspeedmult {
				get {
					return UnityEngine.Random.Range (minmultspeed, maxmultspeed);
				}
			}

		}
	}
}
