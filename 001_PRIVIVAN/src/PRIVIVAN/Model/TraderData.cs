/*
 * Loads trader templates from the sortiments data file and hands out copies of them for market
 * visits. load must run before getMarket: it reads each trader under the town node with id
 * market_all into the static market dictionary keyed by trader type. getMarket maps a trigger to a
 * type and returns a deep copy of that template.
 */
using System.Xml;

namespace PRIVIVAN.Model {
	public class TraderData { 
		public static string datafile="sortiments.xml";
		public static XmlDocument sortiment;
		public static SerializableStringDictionary<TraderData> market;
		public ItemSet items;
		int _id;
		string _town;

		public static void load() {
			string filepath=GlobalSettings.DataFilePath(datafile);
			sortiment=new XmlDocument();
			sortiment.Load(filepath);
			market=new SerializableStringDictionary<TraderData>();
			// Without a market_all town, mkt is null and the next line throws.
			XmlNode mkt=sortiment.DocumentElement.SelectSingleNode("town[@id=\"market_all\"]");
			XmlNodeList sts=mkt.SelectNodes("trader");
			foreach(XmlNode n in sts) {
				// Every trader gets id 0 here.
				TraderData td=new TraderData(n,"market_all",0);
				market.Add(td.type, td);
			}
		}
		public static TraderData getMarket(TriggerType which) {
			// Any trigger other than the weapon and herb markets uses the gemischt trader.
			string md="gemischt";
			switch(which) {
			case TriggerType.marktplatz_waffen:
				md="waffen";
				break;
			case TriggerType.marktplatz_kraeuter:
				md="kraeuter";
				break;
			}
			return new TraderData(market[md]);
		}
		public bool female { get; private set; }
		public string type { get; private set; }
		/// <summary>
		/// Town market_all with id 0 gives the localization key "market_all_0".
		/// </summary>
		public string name { get { return CraftyLocalization.instance.Get(_town + "_" + _id); } }

		public TraderData(XmlNode tr, string town, int id) {
			_town=town;
			_id=id;
			items=new ItemSet();
			// Only the exact text "true" makes the trader female.
			female=XmlTools.tryGetAttribute(tr.Attributes["fem"], "false")=="true";
			// A trader without a type attribute is stored under gemischt.
			type=XmlTools.tryGetAttribute(tr.Attributes["type"], "gemischt");
			items.read(tr);
		}
		/// <summary>
		/// Copies the entries, so rolling the copy's chances and prices leaves the template as it is.
		/// </summary>
		public TraderData(TraderData src) {
			_town=src._town;_id=src._id;
			female=src.female;type=src.type;
			items=new ItemSet(src.items);
		}
	}
	
}
