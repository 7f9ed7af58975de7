/*
 * Lets XmlSerializer round-trip the dictionary's entries: WriteXml emits a Dictionary element with
 * one KeyValuePair per entry, holding Key and Value children serialized by per-type
 * XmlSerializers, and ReadXml consumes that same layout and adds each pair back.
 */
namespace Mediachase.Velbero.Data
{
	using System.Collections.Generic;
	using System.Xml;
	using System.Xml.Schema;
	using System.Xml.Serialization;

	/// <typeparam name="TKey"></typeparam>
	/// <typeparam name="TValue"></typeparam>
	[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1009:DeclareEventHandlersCorrectly", Justification = "xxx.")]
	public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>, IXmlSerializable
	{
		#region IXmlSerializable members

		void IXmlSerializable.WriteXml(XmlWriter writer)
		{
			XmlSerializer keySerializer = new XmlSerializer(typeof(TKey));
			XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));
			writer.WriteStartElement("Dictionary");

			// Entries are written in enumeration order; an empty dictionary gives an empty
			// Dictionary element.
			foreach (KeyValuePair<TKey, TValue> kv in this)
			{
				writer.WriteStartElement("KeyValuePair");
				writer.WriteStartElement("Key");
				keySerializer.Serialize(writer, kv.Key);
				writer.WriteEndElement();
				writer.WriteStartElement("Value");
				valueSerializer.Serialize(writer, kv.Value);
				writer.WriteEndElement();
				writer.WriteEndElement();
			}
			writer.WriteEndElement();
		}

		void IXmlSerializable.ReadXml(XmlReader reader)
		{
			XmlSerializer keySerializer = new XmlSerializer(typeof(TKey));
			XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));

			// Move past container
			reader.Read();
			reader.MoveToContent();
			// Checked before ReadStartElement consumes the tag: an empty Dictionary element has no
			// end tag, so only the wrapper's end is read afterwards.
			bool isEmpty = reader.IsEmptyElement;
			reader.ReadStartElement("Dictionary");

			while (!(reader.NodeType == System.Xml.XmlNodeType.EndElement))
			{
				reader.ReadStartElement("KeyValuePair");
				reader.ReadStartElement("Key");
				TKey k = (TKey)keySerializer.Deserialize(reader);
				reader.ReadEndElement();

				reader.ReadStartElement("Value");
				TValue v = (TValue)valueSerializer.Deserialize(reader);
				reader.ReadEndElement();

				// Add throws on a duplicate key, so XML that repeats a key fails here.
				this.Add(k, v);

				reader.ReadEndElement();
				// Skips whitespace so the loop test sees the next KeyValuePair or a closing tag.
				reader.MoveToContent();
			}
			reader.ReadEndElement();
			if (!isEmpty)
			{
				reader.ReadEndElement();
			}
		}

		#endregion

		XmlSchema IXmlSerializable.GetSchema()
		{
			return null;
		}
	}
}
