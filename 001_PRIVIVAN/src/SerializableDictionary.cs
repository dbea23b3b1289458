/*
 * Extends Dictionary with IXmlSerializable so XmlSerializer can store it as "item" elements, each
 * holding a "key" and a "value" child, with keys and values serialized by their own XmlSerializer.
 * ReadXml consumes the same layout and adds the entries to this dictionary.
 */
using System.Collections.Generic;
using System;
using System.Xml.Serialization;
using System.Xml;
using System.Xml.Schema;
using System.Collections;
using System.Collections.Generic;

[XmlRoot("dictionary")]
public class SerializableDictionary<TKey, TValue>
	: Dictionary<TKey, TValue>, IXmlSerializable
{

	#region IXmlSerializable Members
	public System.Xml.Schema.XmlSchema GetSchema()
	{
		return null;
	}




	public void ReadXml(System.Xml.XmlReader reader)
	{
		var keySerializer = new XmlSerializer(typeof(TKey));
		var valueSerializer = new XmlSerializer(typeof(TValue));

		// An empty wrapper element has no end tag, so after reading past it there is nothing more
		// to consume.
		var wasEmpty = reader.IsEmptyElement;
		reader.Read();
		if (wasEmpty)
		{
			return;
		}


		// The loop ends at the wrapper's end tag. MoveToContent skips whitespace between items,
		// and Add throws on a duplicate key.
		while (reader.NodeType != XmlNodeType.EndElement)
		{
			reader.ReadStartElement("item");

			reader.ReadStartElement("key");
			var key = (TKey)keySerializer.Deserialize(reader);

			reader.ReadEndElement();
			reader.ReadStartElement("value");
			var value = (TValue)valueSerializer.Deserialize(reader);
			reader.ReadEndElement();

			this.Add(key, value);

			reader.ReadEndElement();
			reader.MoveToContent();
		}
		// Consumes the wrapper's end tag so the reader is left positioned after the dictionary.
		reader.ReadEndElement();
	}

	/// <summary>
	/// Only the items are written here; the surrounding element is written by the caller's
	/// serializer.
	/// </summary>
	public void WriteXml(System.Xml.XmlWriter writer)
	{
		var keySerializer = new XmlSerializer(typeof(TKey));
		var valueSerializer = new XmlSerializer(typeof(TValue));

		foreach (var key in this.Keys)
		{
			writer.WriteStartElement("item");

			writer.WriteStartElement("key");
			keySerializer.Serialize(writer, key);
			writer.WriteEndElement();

			writer.WriteStartElement("value");
			var value = this[key];
			valueSerializer.Serialize(writer, value);
			writer.WriteEndElement();

			writer.WriteEndElement();
		}
	}

	#endregion
}
