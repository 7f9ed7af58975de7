using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using Mediachase.Velbero.Data.Meta.Management;

namespace Mediachase.Velbero.Data.Meta.Schema
{
	/// <summary>
	/// Compares an edited XML meta model with one generated from the current schema, produces
	/// ordered sync commands, and applies them in one edit scope.
	/// </summary>
	public static class MetaModelSync
	{
		/// <summary>
		/// Generates the default meta model.
		/// </summary>
		/// <param name="schema">The schema.</param>
		/// <param name="selectedElements">The selected elements.</param>
		/// <returns></returns>
		public static XmlDocument GenerateMetaModel(SchemaDocument schema, params MetaModelElement[] selectedElements)
		{
			if (schema == null)
				throw new ArgumentNullException("schema");

			MetaModelGenerator generator = new MetaModelGenerator(schema);
			generator.OutputLevel = MetaModelElementOutputLevel.All;
			if (selectedElements != null && selectedElements.Length > 0)
				generator.SelectedElements.AddRange(selectedElements);
			XmlDocument document = generator.Generate();
			return document;
		}

		/// <summary>
		/// Finds the not deffined elements.
		/// </summary>
		/// <param name="schema">The schema.</param>
		/// <param name="updatedMetaModel">The updated meta model.</param>
		/// <returns></returns>
		public static MetaModelElement[] FindNotDeffinedElements(SchemaDocument schema, XmlNode updatedMetaModel)
		{
			// Prepare return list
			List<MetaModelElement> ret = new List<MetaModelElement>();
			// Select meta model
			XmlNode metaModel = updatedMetaModel.SelectSingleNode("//mediachase.velbero.data.meta/metaModel");
			if (metaModel == null)
				throw new ArgumentOutOfRangeException("Cannot find 'mediachase.velbero.data.meta/metaModel' element in updateMetaModel.");
			// Keys (for containers)
			Stack<string> key = new Stack<string>();

			// The key stack starts empty and holds the keys of the containers enclosing the
			// current node, outermost first after reversal.
			InnerFindNotDeffinedElements(schema.ChildElements, key, metaModel, ret);

			return ret.ToArray();
		}

		/// <summary>
		/// Inners the find not deffined elements.
		/// </summary>
		/// <param name="list">The list.</param>
		/// <param name="keys">The keys.</param>
		/// <param name="srcRootNode">The src root node.</param>
		/// <param name="notDefinedElements">The not defined elements.</param>
		private static void InnerFindNotDeffinedElements(List<SchemaElement> list, Stack<string> keys, XmlNode srcRootNode, List<MetaModelElement> notDefinedElements)
		{
			foreach (SchemaElement schemaElement in list)
			{
				SchemaContainer container = schemaElement as SchemaContainer;
				if (container != null)
				{
					foreach (XmlNode srcNode in srcRootNode.SelectNodes(schemaElement.Path))
					{
						// Generate key
						string newKey = GetKeyFromNode(srcNode, schemaElement.Key);
						keys.Push(newKey); // Push key to stack

						// Find element
						if (newKey == String.Empty)
						{
							string[] keysArray = keys.ToArray();
							Array.Reverse(keysArray);
							notDefinedElements.Add(new MetaModelElement(keysArray, container.Id, String.Empty));
						}

						// Handle child elements
						InnerFindNotDeffinedElements(container.ChildElements, keys, srcNode, notDefinedElements);

						string top = keys.Pop(); // remove last key
						// Every Push has a matching Pop, so any mismatch here means the recursion
						// unbalanced the stack.
						if (top != newKey) throw new Exception("Internal key stack problem, Push != Pop, element = " + schemaElement.Id);
					}
				}
			}
		}

		/// <summary>
		/// Finds the modifications.
		/// </summary>
		/// <param name="schema">The schema.</param>
		/// <param name="updatedMetaModel">The updated meta model.</param>
		/// <returns></returns>
		public static SyncCommand[] FindModifications(SchemaDocument schema, XmlNode updatedMetaModel)
		{
			XmlDocument originalMetaModel = GenerateMetaModel(schema);
			return FindModifications(schema, updatedMetaModel, originalMetaModel);
		}

		/// <summary>
		/// Finds the modifications.
		/// </summary>
		/// <param name="schemaFile">The schema file.</param>
		/// <param name="updatedMetaModelFile">The updated meta model file.</param>
		/// <param name="originalMetaModelPath">The original meta model path.</param>
		/// <returns></returns>
		public static SyncCommand[] FindModifications(string schemaFile, string updatedMetaModelFile, string originalMetaModelPath)
		{
			if (schemaFile == null)
				throw new ArgumentNullException("schemaFile");
			if (updatedMetaModelFile == null)
				throw new ArgumentNullException("updatedMetaModelFile");
			if (originalMetaModelPath == null)
				throw new ArgumentNullException("originalMetaModelPath");

			SchemaDocument schema = new SchemaDocument();
			schema.Load(schemaFile);

			XmlDocument updatedXmlModel = new XmlDocument();
			updatedXmlModel.Load(updatedMetaModelFile);

			XmlDocument originalXmlModel = new XmlDocument();
			originalXmlModel.Load(originalMetaModelPath);

			return FindModifications(schema, updatedXmlModel, originalXmlModel);
		}

		/// <summary>
		/// Finds the modifications.
		/// </summary>
		/// <param name="schema">The schema.</param>
		/// <param name="updatedMetaModel">The updated meta model.</param>
		/// <param name="originalMetaModel">The original meta model.</param>
		/// <returns></returns>
		public static SyncCommand[] FindModifications(SchemaDocument schema, XmlNode updatedMetaModel, XmlNode originalMetaModel)
		{
			if (schema == null)
				throw new ArgumentNullException("schema");
			if (updatedMetaModel == null)
				throw new ArgumentNullException("updatedMetaModel");
			if (originalMetaModel == null)
				throw new ArgumentNullException("originalMetaModel");

			XmlNode metaModel = updatedMetaModel.SelectSingleNode("//mediachase.velbero.data.meta/metaModel");
			if (metaModel == null)
				throw new ArgumentOutOfRangeException("Cannot find 'mediachase.velbero.data.meta/metaModel' element in updateMetaModel.");

			XmlNode originalMetaModelNode = originalMetaModel.SelectSingleNode("//mediachase.velbero.data.meta/metaModel");
			if (originalMetaModelNode == null)
				throw new ArgumentOutOfRangeException("Cannot find 'mediachase.velbero.data.meta/metaModel' element in originalMetaModel.");

			List<SyncCommand> syncCommands = new List<SyncCommand>();
			// Keys are pushed and popped in nesting order, so the reversed stack gives the parent
			// path from root to current level.
			Stack<string> key = new Stack<string>(); // Hierarchy and count must be save

			InnerFindModifications(schema.ChildElements, key, metaModel, originalMetaModelNode, syncCommands);

			// Sort
			SyncCommandComparer comparer = new SyncCommandComparer(schema);
			// Commands are gathered in tree order, then reordered by the schema-aware comparer
			// before they are returned.
			syncCommands.Sort(comparer);
			
			return syncCommands.ToArray();
		}

		private static int InnerSyncCommandByOrderId(SyncCommand x, SyncCommand y)
		{
			return 0;
		}

		/// <summary>
		/// Executes the specified schema.
		/// </summary>
		/// <param name="schema">The schema.</param>
		/// <param name="commands">The commands.</param>
		public static void Execute(SchemaDocument schema, params SyncCommand[] commands)
		{
			if (schema == null)
				throw new ArgumentNullException("schema");
			if (commands == null)
				throw new ArgumentNullException("commands");
			// An empty command list returns without opening an edit scope.
			if (commands.Length == 0)
				return;

			// All commands run in one edit scope and are saved together only after every one
			// succeeds; an exception leaves SaveChanges uncalled.
			using (MetaClassManagerEditScope scope = DataContext.Current.MetaModel.BeginEdit())
			{
				for (int i = 0; i < commands.Length; i++)
				{
					SyncCommand command = commands[i];

					SchemaElement element = schema.FindElement(command.SchemaElementId);
					if (element == null)
						throw new ArgumentException("Cannot find schema element '" + command.SchemaElementId + "'");

					ISchemaElementHandler handler = element.Handler;
					// Elements without a handler are skipped silently.
					if (handler != null)
					{
						handler.ExecuteCommand(command);
					}
				}

				scope.SaveChanges();
			}
		}

		/// <summary>
		/// Inners the find modifications.
		/// </summary>
		/// <param name="list">The list.</param>
		/// <param name="parentKeysStack">The parent keys stack.</param>
		/// <param name="srcRootNode">The SRC root node.</param>
		/// <param name="destRootNode">The dest root node.</param>
		/// <param name="syncCommands">The sync commands.</param>
		private static void InnerFindModifications(List<SchemaElement> list, Stack<string> parentKeysStack, XmlNode srcRootNode, XmlNode destRootNode, List<SyncCommand> syncCommands)
		{
			foreach (SchemaElement schemaElement in list)
			{
				// Create sync command list - it will be filled with false events and rebuilded with correct ones.
				// It allows us to find modifications and sort them
				List<SyncCommand> currentLevelSyncCommands = new List<SyncCommand>();
				
				SchemaContainer container = schemaElement as SchemaContainer;

				// First pass: compare each source node with its keyed counterpart in the original
				// model. Containers missing there yield Add, and leaf elements with a different
				// value yield Update.
				foreach (XmlNode srcNode in srcRootNode.SelectNodes(schemaElement.Path))
				{
					// Generate key
					string newKey = GetKeyFromNode(srcNode, schemaElement.Key);

					// Generate current path
					string path = newKey == null ? schemaElement.Path : string.Format("{0}[{1}='{2}']", schemaElement.Path, schemaElement.Key, newKey);

					// Find destination node
					XmlNode destNode = destRootNode == null ? null : destRootNode.SelectSingleNode(path);

					// Find the difference in the same level elements
					if (container != null)
					{
						// Container
						if (destNode == null)
						{
							// Build key
							string[] parentKeys = parentKeysStack.ToArray();
							Array.Reverse(parentKeys);

							// Add element
							currentLevelSyncCommands.Add(new SyncCommand(schemaElement.Id, SyncCommandType.Add, parentKeys, srcNode, null));
						}
						else
						{
							// Found equal nodes, no need to do anything with sync commands, just recursively run this method
						}
					}
					else
					{
						// Regular element
						// Check for modification
						if (destNode == null)
						{
						}
						else
						{
							string srcElementValue = GetValueFromNode(srcNode, schemaElement.DataType);
							string destElementValue = GetValueFromNode(destNode, schemaElement.DataType);
							if (srcElementValue != destElementValue)
							{
								// Build key
								string[] parentKeys = parentKeysStack.ToArray();
								Array.Reverse(parentKeys);

								// Add element
								currentLevelSyncCommands.Add(new SyncCommand(schemaElement.Id, SyncCommandType.Update, parentKeys, srcNode, destNode));
							}
						}
					}
				}

				if (currentLevelSyncCommands.Count > 0)
				{
					syncCommands.AddRange(currentLevelSyncCommands);
				}
				
				// Second pass: recurse into children only after all commands of this level have
				// been added, so parents come before their children in the list.
				foreach (XmlNode srcNode in srcRootNode.SelectNodes(schemaElement.Path))
				{
					// Generate key
					string newKey = GetKeyFromNode(srcNode, schemaElement.Key);

					// Generate current path
					string path = newKey == null ? schemaElement.Path : string.Format("{0}[{1}='{2}']", schemaElement.Path, schemaElement.Key, newKey);

					// Find destination node
					XmlNode destNode = destRootNode == null ? null : destRootNode.SelectSingleNode(path);

					// Unkeyed elements add no path level, so the push and pop are both skipped for
					// them.
					if (newKey != null)
						parentKeysStack.Push(newKey); // Push key to stack

					// Handle child elements
					if (container != null)
						InnerFindModifications(container.ChildElements, parentKeysStack, srcNode, destNode, syncCommands);

					if (newKey != null)
					{
						string top = parentKeysStack.Pop(); // remove last key
						if (top != newKey) throw new Exception("Internal key stack problem, Push != Pop, element = " + schemaElement.Id);
					}
				}
			}
		}

		/// <summary>
		/// Gets the value from node.
		/// </summary>
		/// <param name="xmlNode">The XML node.</param>
		/// <param name="dataType">Type of the data.</param>
		/// <returns></returns>
		private static string GetValueFromNode(XmlNode xmlNode, SchemaElementDataType dataType)
		{
			if (xmlNode == null)
				throw new ArgumentNullException("xmlNode");

			// Attributes compare by value; Xml-typed elements compare by markup, and all others by
			// text only.
			if (xmlNode is XmlAttribute)
			{
				// Attribute
				return xmlNode.Value;
			}
			else if (dataType == SchemaElementDataType.Xml)
				return xmlNode.InnerXml;
			else
				return xmlNode.InnerText;
		}

		/// <summary>
		/// Gets the key from node.
		/// </summary>
		/// <param name="xmlNode">The xml node.</param>
		/// <param name="keyPath">The key path.</param>
		/// <returns></returns>
		internal static string GetKeyFromNode(XmlNode xmlNode, string keyPath)
		{
			if (xmlNode == null)
				throw new ArgumentNullException("xmlNode");

			if (String.IsNullOrEmpty(keyPath))
				return null;
			else if (String.Compare(keyPath, "name()", true) == 0)
				return xmlNode.Name;
			else
			{
				XmlNode key = xmlNode.SelectSingleNode(keyPath);
				if (key == null)
					return String.Empty;
				else if (key is XmlAttribute)
					return key.Value;
				else
					return key.InnerText;
			}
		}
	}
}
