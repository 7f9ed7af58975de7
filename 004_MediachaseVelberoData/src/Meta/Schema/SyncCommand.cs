/*
 * Describes one schema synchronization step: its command type, the schema element id it applies
 * to, the keys of its parent elements, and the source and destination XML nodes.
 * GetSourceElementKey finds the element in a SchemaDocument and extracts that element's key from
 * the source node through MetaModelSync. ToString renders a compact form for tracing.
 */
using System;
using System.Xml;

namespace Mediachase.Velbero.Data.Meta.Schema
{
	public class SyncCommand
	{
		private SyncCommandType _type;
		private string _elementId = null;
		private string[] _parentKeys = null;
		private XmlNode _srcNode = null;
		private XmlNode _destNode = null;

		#region SyncCommand
		public SyncCommand()
		{ }

		/// <summary>
		/// Element id and parent keys are required here, though the parameterless constructor and
		/// the setters accept nulls; either node may be null.
		/// </summary>
		public SyncCommand(string elementId, SyncCommandType type, string[] parentKeys, XmlNode srcNode, XmlNode destNode)
		{
			if (elementId == null)
				throw new ArgumentNullException("element");

			if (parentKeys == null)
				throw new ArgumentNullException("keys");

			SchemaElementId = elementId;
			Type = type;
			ParentKeys = parentKeys;
			SourceNode = srcNode;
			DestinationNode = destNode;
		}
		#endregion

		#region Properties

		#region Type
		public SyncCommandType Type
		{
			get
			{
				return _type;
			}
			set
			{
				_type = value;
			}
		}
		#endregion

		#region SchemaElementId
		public string SchemaElementId
		{
			get
			{
				return _elementId;
			}
			set
			{
				_elementId = value;
			}
		}
		#endregion

		#region ParentKeys
		public string[] ParentKeys
		{
			get
			{
				return _parentKeys;
			}
			set
			{
				_parentKeys = value;
			}
		}
		#endregion

		#region SourceNode
		public XmlNode SourceNode
		{
			get
			{
				return _srcNode;
			}
			set
			{
				_srcNode = value;
			}
		}
		#endregion

		#region DestinationNode
		public XmlNode DestinationNode
		{
			get
			{
				return _destNode;
			}
			set
			{
				_destNode = value;
			}
		}
		#endregion

		#endregion

		public string GetSourceElementKey(SchemaDocument schema)
		{
			if (schema == null)
				throw new ArgumentNullException("schema");

			SchemaElement elem = schema.FindElement(SchemaElementId);
			// Returns null when the schema has no element with this id.
			if (elem == null)
				return null;

			return MetaModelSync.GetKeyFromNode(SourceNode, elem.Key);
		}

		public override string ToString()
		{
			// An id 'Table' with parent keys {'a','b'} gives the type name followed by
			// ':Table[a/b]'; a null id or null keys print '[null]'.
			return String.Format("{0}:{1}[{2}]",
				Type,
				SchemaElementId != null ? SchemaElementId : "[null]",
				ParentKeys != null ? String.Join("/", ParentKeys) : "[null]"
				);
		}
	}
}
