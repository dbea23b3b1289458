using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using PRIVIVAN.Model;

/// <summary>
/// Names from Data/names.xml: per nameset (a class's nameset, "thorwal" for all that name none)
/// male and female first names and family names. A name is a first name, a space and a family
/// name, so the short name is the text before the space.
/// </summary>
public static class RandomName
{
	private class NameSet
	{
		public List<string> male = new List<string>();
		public List<string> female = new List<string>();
		public List<string> family = new List<string>();
	}

	private const string defaultSet = "thorwal";
	private static Dictionary<string, NameSet> sets;

	/// <summary>
	/// A name from one of the namesets, picked at random.
	/// </summary>
	public static string generateCharName(bool male, List<string> namesets)
	{
		string id = defaultSet;
		if (namesets != null && namesets.Count > 0)
			id = namesets[Random.Range(0, namesets.Count)];
		NameSet s = getSet(id);
		return compose(s, male, Random.Range(0, int.MaxValue), Random.Range(0, int.MaxValue));
	}

	/// <summary>
	/// A name of the default nameset; the same seed always gives the same name.
	/// </summary>
	public static string generateName(bool male, int seed)
	{
		System.Random rnd = new System.Random(seed);
		return compose(getSet(defaultSet), male, rnd.Next(), rnd.Next());
	}

	private static string compose(NameSet s, bool male, int first, int family)
	{
		List<string> firsts = male ? s.male : s.female;
		return firsts[first % firsts.Count] + " " + s.family[family % s.family.Count];
	}

	private static NameSet getSet(string id)
	{
		if (sets == null)
			load();
		NameSet s;
		if (sets.TryGetValue(id, out s))
			return s;
		Debug.LogWarning("RandomName: nameset " + id + " unknown, using " + defaultSet);
		return sets[defaultSet];
	}

	/// <summary>
	/// &lt;names&gt;&lt;nameset id="..."&gt; with &lt;male&gt;, &lt;female&gt; and &lt;family&gt; entries.
	/// </summary>
	private static void load()
	{
		Dictionary<string, NameSet> loaded = new Dictionary<string, NameSet>();
		XmlDocument doc = new XmlDocument();
		doc.Load(GlobalSettings.DataFilePath("names.xml"));
		foreach (XmlNode n in doc.DocumentElement.SelectNodes("nameset")) {
			NameSet s = new NameSet();
			foreach (XmlNode e in n.SelectNodes("male")) s.male.Add(e.InnerText.Trim());
			foreach (XmlNode e in n.SelectNodes("female")) s.female.Add(e.InnerText.Trim());
			foreach (XmlNode e in n.SelectNodes("family")) s.family.Add(e.InnerText.Trim());
			loaded[XmlTools.tryGetAttribute(n.Attributes["id"], defaultSet)] = s;
		}
		sets = loaded;
	}
}
