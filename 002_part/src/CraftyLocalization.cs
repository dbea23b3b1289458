using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using UnityEngine;
using PRIVIVAN;
using PRIVIVAN.Model;

/// <summary>
/// The game's texts in one language, read from Data/&lt;language&gt;.xml:
/// &lt;language culture="de-DE"&gt;&lt;text key="..."&gt;...&lt;/text&gt;...&lt;/language&gt;.
/// Get returns the key itself where the file has no text for it. Prices, weights, sizes and
/// attribute names are formatted through texts of the file as well (format_price,
/// format_price_short, format_weight, format_weight_short, format_size, attrib_&lt;key&gt; and
/// attrib_&lt;key&gt;_short). The component last awoken or loaded is the instance.
/// </summary>
public class CraftyLocalization : MonoBehaviour
{
	public static CraftyLocalization instance;
	public static CultureInfo cultureinfo = CultureInfo.InvariantCulture;

	/// <summary>
	/// The language loaded on Awake.
	/// </summary>
	public string startingLanguage = "de";
	public string currentLanguage = "";

	private Dictionary<string, string> texts = new Dictionary<string, string>();
	private Dictionary<string, EVOState> vostate = new Dictionary<string, EVOState>();

	void Awake()
	{
		instance = this;
		if (currentLanguage == "" && startingLanguage != "")
			Load(startingLanguage);
	}

	void OnDestroy()
	{
		if (instance == this)
			instance = null;
	}

	/// <summary>
	/// Loads one language; a path such as "data/de" names the language by its last part.
	/// </summary>
	public void Load(string language)
	{
		string lang = Path.GetFileName(language);
		XmlDocument doc = new XmlDocument();
		doc.Load(GlobalSettings.DataFilePath(lang + ".xml"));
		var loaded = new Dictionary<string, string>();
		foreach (XmlNode n in doc.DocumentElement.SelectNodes("text"))
			loaded[XmlTools.tryGetAttribute(n.Attributes["key"], "")] = n.InnerText;
		texts = loaded;
		vostate = new Dictionary<string, EVOState>();
		currentLanguage = lang;
		string culture = XmlTools.tryGetAttribute(doc.DocumentElement.Attributes["culture"], "");
		cultureinfo = culture == "" ? CultureInfo.InvariantCulture : new CultureInfo(culture);
		instance = this;
		Debug.Log("Localization " + lang + ": " + texts.Count + " texts");
		// the UI learns of the language through the scene's broadcasters (OnLocalize)
		foreach (CraftyLocaBroadcast b in FindObjectsOfType(typeof(CraftyLocaBroadcast)))
			b.UIRootLocalize(this);
	}

	public bool KeyExists(string key)
	{
		return texts.ContainsKey(key);
	}

	/// <summary>
	/// The text for key, with args put into its {0}, {1}, ... places.
	/// </summary>
	public string Get(string key, params object[] args)
	{
		string text;
		if (key == null || !texts.TryGetValue(key, out text))
			return key;
		if (args == null || args.Length == 0)
			return text;
		return string.Format(cultureinfo, text, args);
	}

	public string GetPrice(int amount, bool full = true)
	{
		return Get(full ? "format_price" : "format_price_short", amount);
	}

	public string GetWeight(int weight, bool full = true)
	{
		return Get(full ? "format_weight" : "format_weight_short", weight);
	}

	public string GetSize(int size)
	{
		return Get("format_size", size);
	}

	/// <summary>
	/// The name of an attribute (MU, LE, ...), or its short form; the key itself where there is
	/// no text.
	/// </summary>
	public string GetAttrib(string key, bool shortform = false)
	{
		string textkey = "attrib_" + key + (shortform ? "_short" : "");
		return KeyExists(textkey) ? Get(textkey) : key;
	}

	/// <summary>
	/// What is known of the voice-over for a text code: unknown until a load was tried.
	/// </summary>
	public EVOState GetVOState(string code)
	{
		EVOState state;
		return vostate.TryGetValue(code, out state) ? state : EVOState.unknown;
	}

	public static string Loca(string key, params object[] args)
	{
		return instance.Get(key, args);
	}

	public static string LocaPrice(int amount, bool full = true)
	{
		return instance.GetPrice(amount, full);
	}

	public static string LocaAttrib(string key)
	{
		return instance.GetAttrib(key);
	}

	public static void LocaSetVOState(string code, EVOState state)
	{
		instance.vostate[code] = state;
	}
}
