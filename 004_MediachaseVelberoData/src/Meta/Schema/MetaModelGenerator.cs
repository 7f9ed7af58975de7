using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;

namespace Mediachase.Velbero.Data.Meta.Schema
{
	/// <summary>
	/// Writes the current meta model as XML, following the containers of a <see cref="SchemaDocument"/>:
	/// &lt;mediachase.velbero.data.meta&gt;&lt;metaModel&gt;...&lt;/metaModel&gt;&lt;/mediachase.velbero.data.meta&gt;.
	/// Each container's handler lists its elements and writes them; child containers are written
	/// inside their parent element, with the parent's name added to the parent keys.
	/// Only selected elements are written in full. An element that is not selected but has a
	/// selected element below it is written as a deferred element (a placeholder from the handler)
	/// so the selected element keeps its place in the tree.
	/// </summary>
	public class MetaModelGenerator
	{
		private const string RootElementName = "mediachase.velbero.data.meta";
		private const string MetaModelElementName = "metaModel";

		private SchemaDocument _schema;
		private MetaModelElementOutputLevel _outputLevel = MetaModelElementOutputLevel.All;
		private SelectedElementCollection _selectedElements = new SelectedElementCollection();

		/// <summary>
		/// Initializes a new instance of the <see cref="MetaModelGenerator"/> class.
		/// </summary>
		/// <param name="schema">The schema.</param>
		public MetaModelGenerator(SchemaDocument schema)
		{
			if (schema == null)
				throw new ArgumentNullException("schema");

			_schema = schema;
		}

		/// <summary>
		/// Gets or sets the output level passed to the handlers: elements above it are left out.
		/// </summary>
		/// <value>The output level.</value>
		public MetaModelElementOutputLevel OutputLevel
		{
			get { return _outputLevel; }
			set { _outputLevel = value; }
		}

		/// <summary>
		/// Gets the selected elements. While the collection is empty every element is selected.
		/// </summary>
		/// <value>The selected elements.</value>
		public SelectedElementCollection SelectedElements
		{
			get { return _selectedElements; }
		}

		/// <summary>
		/// Generates the XML meta model.
		/// </summary>
		/// <returns></returns>
		public XmlDocument Generate()
		{
			StringBuilder sb = new StringBuilder();

			XmlWriterSettings settings = new XmlWriterSettings();
			settings.OmitXmlDeclaration = true;

			using (XmlWriter writer = XmlWriter.Create(sb, settings))
			{
				writer.WriteStartElement(RootElementName);
				writer.WriteStartElement(MetaModelElementName);

				WriteContainers(writer, _schema.ChildElements, new string[] { });

				writer.WriteEndElement();
				writer.WriteEndElement();
			}

			XmlDocument document = new XmlDocument();
			document.LoadXml(sb.ToString());
			return document;
		}

		/// <summary>
		/// Writes the elements of every container in the list. Plain schema elements are values
		/// inside their container's XML and are written by the container's handler.
		/// </summary>
		private void WriteContainers(XmlWriter writer, List<SchemaElement> schemaElements, string[] parentKeys)
		{
			foreach (SchemaElement schemaElement in schemaElements)
			{
				SchemaContainer container = schemaElement as SchemaContainer;
				if (container == null || container.Handler == null)
					continue;

				List<MetaModelGeneratorElement> items = GetElementsToWrite(container, parentKeys);
				if (items.Count == 0)
					continue;

				ISchemaElementHandler handler = container.Handler;

				handler.BeforeWriteElements(writer, parentKeys, container.Id);

				foreach (MetaModelGeneratorElement item in items)
				{
					if (item.IsDeferred)
						handler.WriteStartDeferredElement(writer, item.Element);
					else
						handler.WriteStartElement(writer, item.Element);

					WriteContainers(writer, container.ChildElements, GetChildKeys(item.ParentKeys, item.Element));

					if (item.IsDeferred)
						handler.WriteEndDeferredElement(writer, item.Element);
					else
						handler.WriteEndElement(writer, item.Element);
				}

				handler.AfterWriteElements(writer, parentKeys, container.Id);
			}
		}

		/// <summary>
		/// Lists the container's elements to write: the selected ones, and as deferred the ones
		/// that only have selected elements below them.
		/// </summary>
		private List<MetaModelGeneratorElement> GetElementsToWrite(SchemaContainer container, string[] parentKeys)
		{
			List<MetaModelGeneratorElement> list = new List<MetaModelGeneratorElement>();

			foreach (MetaModelElement element in container.Handler.GetAvailableElements(parentKeys, container.Id, OutputLevel))
			{
				MetaModelGeneratorElement item = new MetaModelGeneratorElement(container, parentKeys, element);

				if (SelectedElements.Contains(element))
					item.IsDeferred = false;
				else if (!HasElementsToWrite(container.ChildElements, GetChildKeys(parentKeys, element)))
					continue;

				list.Add(item);
			}

			return list;
		}

		private bool HasElementsToWrite(List<SchemaElement> schemaElements, string[] parentKeys)
		{
			foreach (SchemaElement schemaElement in schemaElements)
			{
				SchemaContainer container = schemaElement as SchemaContainer;
				if (container != null && container.Handler != null && GetElementsToWrite(container, parentKeys).Count > 0)
					return true;
			}
			return false;
		}

		private static string[] GetChildKeys(string[] parentKeys, MetaModelElement element)
		{
			string[] keys = new string[parentKeys.Length + 1];
			parentKeys.CopyTo(keys, 0);
			keys[parentKeys.Length] = element.Name;
			return keys;
		}
	}
}
