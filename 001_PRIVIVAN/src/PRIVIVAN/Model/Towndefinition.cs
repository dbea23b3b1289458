/*
 * Reads a town layout from an XML file into memory: internal name and terrain from the town
 * element, buildings keyed by their 2D position, prop type strings keyed by position, and a script
 * text. The constructor creates the two dictionaries and load() adds to them, so loading twice
 * into one instance repeats positions and throws.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Xml;
using System.IO;

namespace PRIVIVAN.Model
{
	public class Towndefinition
	{
		public Towndefinition()
		{
			bld = new Dictionary<Vector2,Building>();
			prop = new Dictionary<Vector2, string>();
		}
		
		public string intname;
		public string terrain;
		public Dictionary<Vector2, Building> bld;
		public Dictionary<Vector2, string> prop;

		public string script;
		
		
		// Methoden
		// ========
		
		public void load(string datafile) {
			// The file is opened read-only and stays open only while parsing; XmlResolver is set
			// to null so external references in the XML are not resolved.
			using (FileStream fs = new FileStream(datafile, FileMode.Open, FileAccess.Read, FileShare.Read)) {
			
			XmlTextReader xmlr = new XmlTextReader(fs);
			xmlr.XmlResolver = null;
			
			while (xmlr.Read()) {
				// Attributes are read before ReadStartElement moves past the town tag, and the
				// loop then walks its children until the closing tag.
				if (xmlr.Name == "town") {
					intname = xmlr.GetAttribute("intname");
					terrain = xmlr.GetAttribute("terrain");
					xmlr.ReadStartElement("town");

					do {
						if (xmlr.NodeType == XmlNodeType.EndElement) {
							break;
						}

						if (xmlr.Name == "buildings") {
							xmlr.ReadStartElement("buildings");
							
							while (xmlr.NodeType != XmlNodeType.Element) {
								Debug.Log("Buildings Skipping " + xmlr.Name+ " (Type "+ xmlr.NodeType+")");
								xmlr.Read();
							}
							
							if (xmlr.Name == "building") {
								do {
									if (xmlr.NodeType == XmlNodeType.Element) {
											Building _tb = new Building(xmlr);
											// Buildings are keyed by their own position, so two at
											// the same spot make Dictionary.Add throw.
											bld.Add(_tb.loc, _tb);
									} else if (xmlr.NodeType == XmlNodeType.EndElement) { 
										break;
									}

								} while (xmlr.ReadToNextSibling("building"));
							}
							
							xmlr.ReadEndElement();
						}

						if (xmlr.Name == "script") {
							// The script is taken from the first text or CDATA node after the
							// script tag.
							while (xmlr.NodeType != XmlNodeType.Text && xmlr.NodeType != XmlNodeType.CDATA) {
								Debug.Log("Skript Skipping " + xmlr.Name+ " (Type "+ xmlr.NodeType+")");
								xmlr.Read();
							}
							Debug.Log("Skript at " + xmlr.Name+ " (Type "+ xmlr.NodeType+")");
							script = xmlr.ReadContentAsString();
						}

						if (xmlr.Name == "props") {
							xmlr.ReadStartElement("props");
							
							do {
								if (xmlr.Name == "prop") {
									Vector2 _pr = new Vector2();
									// Coordinates are parsed with the invariant culture so a dot
									// decimal separator works regardless of system locale;
									// duplicate positions throw.
									_pr.x = (float) Convert.ToDouble(xmlr.GetAttribute("x"), System.Globalization.CultureInfo.InvariantCulture);
									_pr.y = (float) Convert.ToDouble(xmlr.GetAttribute("y"), System.Globalization.CultureInfo.InvariantCulture);
									prop.Add(_pr, xmlr.GetAttribute("type"));
								} else if (xmlr.NodeType == XmlNodeType.EndElement) {
									break;
								}
							} while (xmlr.ReadToNextSibling("prop"));
							xmlr.ReadEndElement();
						}

					} while (xmlr.Read());
					xmlr.ReadEndElement();
				}
			}
			}
			
		}
		
	}
}
