using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Mediachase.Velbero.Data
{
	/// <summary>
	/// Shared sorting collection. Can serialize content when <see cref="Name"/> of collection is provided.
	/// </summary>
	[Serializable]
	[XmlInclude(typeof(SortingElement))]
	public class SortingElementCollection : BaseSortingElementCollection, System.Xml.Serialization.IXmlSerializable
	{
		/// <summary>
		/// Defaults to empty so WriteXml omits the Name element unless a name was set.
		/// </summary>
		private string _name = String.Empty;

		/// <summary>
		/// Initializes a new instance of the <see cref="SortingElementCollection"/> class.
		/// </summary>
		public SortingElementCollection()
			: base()
		{ }

		/// <summary>
		/// Gets or sets the name of current sorting collection.
		/// </summary>
		/// <value>The name of the collection.</value>
		public string Name
		{
			get { return this._name; }
			set { this._name = value; }
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="SortingElementCollection"/> class.
		/// </summary>
		/// <param name="items">The items.</param>
		public SortingElementCollection(params SortingElement[] items)
		{
			if (items == null)
				throw new ArgumentNullException("items");

			AddRange(items);
		}

		/// <summary>
		/// Adds the range.
		/// </summary>
		/// <param name="sorts">The sorts.</param>
		public void AddRange(SortingElementCollection sorts)
		{
			if (sorts == null)
				throw new ArgumentNullException("sorts");

			foreach (SortingElement sorting in sorts)
				Add(sorting);
		}

		/// <summary>
		/// Determines whether [contains any] [the specified sorting].
		/// </summary>
		/// <param name="sorting">The sorting.</param>
		/// <returns>
		/// 	<c>true</c> if [contains any] [the specified sorting]; otherwise, <c>false</c>.
		/// </returns>
		public bool ContainsAny(SortingElement sorting)
		{
			if (sorting == null)
				throw new ArgumentNullException("sorting");

			foreach (SortingElement elem in this)
				if (elem.Source == sorting.Source)
					return true;
			return false;
		}
		/// <summary>
		/// Determines whether [contains any] [the specified sorting source].
		/// </summary>
		/// <param name="sortingSource">The sorting source.</param>
		/// <returns>
		/// 	<c>true</c> if [contains any] [the specified sorting source]; otherwise, <c>false</c>.
		/// </returns>
		public bool ContainsAny(string sortingSource)
		{
			if (sortingSource == null)
				throw new ArgumentNullException("sortingSource");

			foreach (SortingElement elem in this)
				if (elem.Source == sortingSource)
					return true;
			return false;
		}

		/// <summary>
		/// Adds the range.
		/// </summary>
		/// <param name="sortings">The sortings.</param>
		public void AddRange(SortingElement[] sortings)
		{
			if (sortings == null)
				throw new ArgumentNullException("sortings");

			foreach (SortingElement sorting in sortings)
				Add(sorting);
		}

		#region IXmlSerializable Members

		XmlSchema System.Xml.Serialization.IXmlSerializable.GetSchema()
		{
			return null;
		}

		/// <summary>
		/// Reads past the wrapper element first; an optional Name element must come before the
		/// items, matching the order WriteXml writes them.
		/// </summary>
		void System.Xml.Serialization.IXmlSerializable.ReadXml(XmlReader reader)
		{
			if (!reader.Read())
				return;

			if (reader.Name == "Name")
				this.Name = reader.ReadElementString("Name");

			// The pregenerated serializer for the base collection type handles the items; going
			// through XmlSerializer on this type would call back into this method.
			Microsoft.Xml.Serialization.GeneratedAssembly.BaseSortingElementCollectionSerializer bSer =
				new Microsoft.Xml.Serialization.GeneratedAssembly.BaseSortingElementCollectionSerializer();
			BaseSortingElementCollection items = (BaseSortingElementCollection)bSer.Deserialize(reader);
			this.AddRange(items);

			// Consumes the closing wrapper tag so the caller's reader is positioned after this
			// element.
			if (reader.NodeType == XmlNodeType.EndElement)
				reader.Read();
		}

		void System.Xml.Serialization.IXmlSerializable.WriteXml(XmlWriter writer)
		{
			if (!string.IsNullOrEmpty(this.Name))
				writer.WriteElementString("Name", this.Name);

			Microsoft.Xml.Serialization.GeneratedAssembly.BaseSortingElementCollectionSerializer bSer =
				new Microsoft.Xml.Serialization.GeneratedAssembly.BaseSortingElementCollectionSerializer();
			// Writes this instance through the base-type serializer so only the items follow Name.
			bSer.Serialize(writer, this);
		}

		#endregion

	}
}
