using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Mediachase.Velbero.Data.Meta
{
	/// <summary>
	/// Represents a collection that is suitable for XML Serialization.
	/// </summary>
	[XmlInclude(typeof(SortingElementCollection))]
	[Serializable]
	public class BaseAvailableSortingCollection : Collection<SortingElementCollection>
	{
	}

	/// <summary>
	/// Represents collection of available in specified view sorting combinations.
	/// </summary>
	public class AvailableSortingCollection : BaseAvailableSortingCollection, IXmlSerializable
	{
		/// <summary>
		/// The index is not checked against Count, so Default throws when it is out of range.
		/// </summary>
		int _defaultSortingIndex = 0;

		#region constructors
		/// <summary>
		/// Initializes a new instance of the <see cref="AvailableSortingCollection"/> class.
		/// </summary>
		public AvailableSortingCollection()
		{ }
		#endregion

		#region public properties
		/// <summary>
		/// Gets or sets the index of the default element.
		/// </summary>
		/// <value>The index of the default element.</value>
		public int DefaultElementIndex
		{
			get
			{
				return _defaultSortingIndex;
			}
			set
			{
				_defaultSortingIndex = value;
			}
		}

		/// <summary>
		/// Gets the default element.
		/// </summary>
		/// <value>The default.</value>
		public SortingElementCollection Default
		{
			get
			{
				if (this.Count == 0)
					return null;

				return this[this.DefaultElementIndex];
			}
		}
		#endregion

		#region IXmlSerializable Members

		XmlSchema IXmlSerializable.GetSchema()
		{
			return null;
		}

		void IXmlSerializable.ReadXml(XmlReader reader)
		{
			// Moves past the wrapper element, then looks for the optional DefaultElementIndex
			// element.
			if (!reader.Read())
				return;

			if (reader.Name == "DefaultElementIndex")
				this.DefaultElementIndex = int.Parse(reader.ReadElementString("DefaultElementIndex"));

			// Uses the pregenerated serializer class, so the XML serialization assembly must be
			// deployed with this one.
			Microsoft.Xml.Serialization.GeneratedAssembly.BaseAvailableSortingCollectionSerializer serializer = new Microsoft.Xml.Serialization.GeneratedAssembly.BaseAvailableSortingCollectionSerializer();
			BaseAvailableSortingCollection items = (BaseAvailableSortingCollection)serializer.Deserialize(reader);

			this.AddRange(items);

			reader.ReadEndElement();
		}

		void IXmlSerializable.WriteXml(XmlWriter writer)
		{
			// Zero is the default and is left out of the XML, matching ReadXml, which treats the
			// element as optional.
			if (DefaultElementIndex != 0)
				writer.WriteElementString("DefaultElementIndex", DefaultElementIndex.ToString());

			Microsoft.Xml.Serialization.GeneratedAssembly.BaseAvailableSortingCollectionSerializer serializer = new Microsoft.Xml.Serialization.GeneratedAssembly.BaseAvailableSortingCollectionSerializer();
			// Serializes this instance through the base type's serializer, which writes only the
			// items and so avoids recursing into WriteXml.
			serializer.Serialize(writer, this);
		}

		#endregion
	}
}
