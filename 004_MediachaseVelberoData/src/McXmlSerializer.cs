using System.IO;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

using Mediachase.Velbero.Data.Meta;

namespace Mediachase.Velbero.Data
{
	/// <summary>
	/// Turns objects into the XML strings kept in the database (the XS* columns, attribute values,
	/// preferences) and back, either with an XmlSerializer for the object's type or with a given
	/// serializer class.
	/// </summary>
	public static class McXmlSerializer
	{
		#region GetObject
		/// <summary>
		/// Reads an object of type T from its XML string.
		/// </summary>
		public static T GetObject<T>(string data)
		{
			return (T)Deserialize(new XmlSerializer(typeof(T)), data);
		}

		/// <summary>
		/// Reads an object of type T from its XML string with the serializer class TSerializer.
		/// </summary>
		public static T GetObject<TSerializer, T>(string data)
			where TSerializer : XmlSerializer, new()
		{
			return (T)Deserialize(new TSerializer(), data);
		}

		/// <summary>
		/// Reads an object from its XML string; type is the type name as AssemblyUtil.GetTypeString
		/// writes it.
		/// </summary>
		public static object GetObject(string type, string data)
		{
			return Deserialize(new XmlSerializer(AssemblyUtil.LoadType(type)), data);
		}
		#endregion

		#region GetString
		/// <summary>
		/// Writes the object as an XML string.
		/// </summary>
		public static string GetString<T>(T obj)
		{
			return Serialize(new XmlSerializer(typeof(T)), obj);
		}

		/// <summary>
		/// Writes the object as an XML string with the serializer class TSerializer.
		/// </summary>
		public static string GetString<TSerializer, T>(T obj)
			where TSerializer : XmlSerializer, new()
		{
			return Serialize(new TSerializer(), obj);
		}
		#endregion

		#region Implementation
		/// <summary>
		/// A value cut out of a larger document (an attribute value) may use the xsi and xsd
		/// prefixes that the document declared, so both are declared for the parse.
		/// </summary>
		private static object Deserialize(XmlSerializer serializer, string data)
		{
			XmlNamespaceManager namespaces = new XmlNamespaceManager(new NameTable());
			namespaces.AddNamespace("xsi", XmlSchema.InstanceNamespace);
			namespaces.AddNamespace("xsd", XmlSchema.Namespace);
			using (XmlTextReader reader = new XmlTextReader(data, XmlNodeType.Document, new XmlParserContext(namespaces.NameTable, namespaces, null, XmlSpace.None)))
			{
				// As XmlSerializer reads a TextReader.
				reader.WhitespaceHandling = WhitespaceHandling.Significant;
				reader.Normalization = true;
				return serializer.Deserialize(reader);
			}
		}

		/// <summary>
		/// Writes indented UTF-8 XML; a writer without an encoding leaves the encoding out of the
		/// declaration, which begins with &lt;?xml version="1.0"?&gt;.
		/// </summary>
		private static string Serialize(XmlSerializer serializer, object obj)
		{
			using (MemoryStream stream = new MemoryStream())
			{
				XmlTextWriter writer = new XmlTextWriter(stream, null);
				writer.Formatting = Formatting.Indented;

				serializer.Serialize(writer, obj);
				writer.Flush();

				stream.Position = 0;
				using (StreamReader reader = new StreamReader(stream))
				{
					return reader.ReadToEnd();
				}
			}
		}
		#endregion
	}
}
