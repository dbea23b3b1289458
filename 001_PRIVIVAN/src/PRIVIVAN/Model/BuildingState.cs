/*
 * Per-building save data: a time, an expiry, three values written as XML attributes, an item set
 * and a name. copyFrom overwrites every field with another state's values, which is how Harbor
 * stores a booked offer.
 */
using System;
using System.Xml.Serialization;

namespace PRIVIVAN.Model
{
	public class BuildingState 
	{
		public PRIVIVANTime time;
		public PRIVIVANTime expires;
		[XmlAttribute("val1")]
		public int val1;
		[XmlAttribute("val2")]
		public int val2;
		[XmlAttribute("val3")]
		public float val3;
		public ItemSet items;
		public String valname;
		
		public BuildingState () { }
		
		public void copyFrom (BuildingState bs) 
		{

			time = bs.time;
			expires = bs.expires;
			val1 = bs.val1;
			val2 = bs.val2;
			val3 = bs.val3;
			items = bs.items;
			valname = bs.valname;
			
		}
		
	}
}
