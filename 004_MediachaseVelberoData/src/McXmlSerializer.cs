using System.IO;
using System.Xml;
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
		private static object Deserialize(XmlSerializer serializer, string data)
		{
			using (StringReader reader = new StringReader(data))
			{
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
