using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

namespace Mediachase.Velbero.Data.Meta.Schema
{
	/// <summary>
	/// The schema of the XML meta model: a tree of <see cref="SchemaElement"/> and
	/// <see cref="SchemaContainer"/> items that tells where each part of the model lies (path), how
	/// it is keyed and which handler reads and writes it. Serialized as &lt;Schema&gt; holding
	/// &lt;Element&gt; and &lt;Container&gt; children.
	/// </summary>
	[XmlRoot("Schema")]
	public class SchemaDocument
	{
		private List<SchemaElement> _childElements = new List<SchemaElement>();

		/// <summary>
		/// Initializes a new instance of the <see cref="SchemaDocument"/> class.
		/// </summary>
		public SchemaDocument()
		{
		}

		/// <summary>
		/// Gets the top level elements.
		/// </summary>
		/// <value>The child elements.</value>
		[XmlElement(typeof(SchemaElement), ElementName = "Element")]
		[XmlElement(typeof(SchemaContainer), ElementName = "Container")]
		public List<SchemaElement> ChildElements
		{
			get
			{
				return _childElements;
			}
		}

		/// <summary>
		/// Loads the schema from the specified file, replacing the current elements.
		/// </summary>
		/// <param name="fileName">Name of the file.</param>
		public void Load(string fileName)
		{
			if (fileName == null)
				throw new ArgumentNullException("fileName");

			XmlSerializer serializer = new XmlSerializer(typeof(SchemaDocument));
			SchemaDocument loaded;
			using (XmlReader reader = XmlReader.Create(fileName))
			{
				loaded = (SchemaDocument)serializer.Deserialize(reader);
			}

			ChildElements.Clear();
			ChildElements.AddRange(loaded.ChildElements);
		}

		/// <summary>
		/// Finds the element with the specified id anywhere in the tree, depth first.
		/// </summary>
		/// <param name="id">The element id.</param>
		/// <returns>The element, or null when no element has that id.</returns>
		public SchemaElement FindElement(string id)
		{
			return FindElement(ChildElements, id);
		}

		private static SchemaElement FindElement(List<SchemaElement> list, string id)
		{
			foreach (SchemaElement element in list)
			{
				if (element.Id == id)
					return element;

				SchemaContainer container = element as SchemaContainer;
				if (container != null)
				{
					SchemaElement found = FindElement(container.ChildElements, id);
					if (found != null)
						return found;
				}
			}
			return null;
		}
	}
}
