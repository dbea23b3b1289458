/*
 * Holds one building read from XML. The reader constructor fills every field from attributes only
 * when the reader sits on a "building" element, and otherwise leaves loc at zero and the numbers
 * at 0. A missing numeric attribute gives null, which Convert turns into 0.
 */
using UnityEngine;
using System.Xml;
using System;
using System.Globalization;

namespace PRIVIVAN.Model
{
	public class Building  
	{
		public string type;
		public string trigger;
		public Vector2 loc;
		public int door;
	    public int logo = 0;
	    public int langid = 0;

		public Building() 
		{
			loc = new Vector2(0f,0f);
		}
		
		public Building (XmlReader rd) 
		{
			if (rd.Name == "building") 
			{
				type = rd.GetAttribute("type");
				trigger = rd.GetAttribute("trigger");
				door = Convert.ToInt32(rd.GetAttribute("door"));
				loc = new Vector2();
				// Invariant culture parses "1.5" the same way on systems whose locale uses a
				// decimal comma.
				loc.x = (float) Convert.ToDouble(rd.GetAttribute("x"), CultureInfo.InvariantCulture);
				loc.y = (float) Convert.ToDouble(rd.GetAttribute("y"), CultureInfo.InvariantCulture);
				logo = Convert.ToInt32( rd.GetAttribute("logo") );
			    langid = Convert.ToInt32(rd.GetAttribute("langid"));
			}
		}
		
	}
}
