/*
 * Collects the inner text of each entries/entry element in document order; with no such elements
 * the list stays empty.
 */
using System.Xml;
using System.Collections.Generic;

namespace PRIVIVAN.Model
{
	public partial class GlobalSettings {
		public class HelpSettings {
			public List<string> entry;

			public HelpSettings(XmlNode x) {
				entry = new List<string> ();
				XmlNodeList xnl = x.SelectNodes ("entries/entry");
				foreach (XmlNode xn in xnl) {
					entry.Add (xn.InnerText);
				}
			}


		}
	}
}
