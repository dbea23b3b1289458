using System.IO;
using System.Xml;
using UnityEngine;

/// <summary>
/// A saved hero (*.privivan1char) as the load list shows it: the file and the hero's long name,
/// read straight from the file's XML without loading the hero. A file without a readable name is
/// listed under its file name.
/// </summary>
public class LoadPlayerChar
{
	public string filename;
	public string longname;

	public LoadPlayerChar(string path)
	{
		filename = path;
		longname = Path.GetFileNameWithoutExtension(path);
		try {
			XmlReaderSettings settings = new XmlReaderSettings();
			// With no resolver, no external resources are fetched while parsing.
			settings.XmlResolver = null;
			using (XmlReader reader = XmlReader.Create(path, settings)) {
				// longname is a child of the root element; nested elements of the same name are not.
				while (reader.Read()) {
					if (reader.NodeType == XmlNodeType.Element && reader.Depth == 1 && reader.Name == "longname") {
						string n = reader.ReadElementContentAsString();
						if (n != string.Empty)
							longname = n;
						break;
					}
				}
			}
		} catch (System.Exception e) {
			Debug.LogWarning("Could not read character file " + path + ": " + e.Message);
		}
	}
}
