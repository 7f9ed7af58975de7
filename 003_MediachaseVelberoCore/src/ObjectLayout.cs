/*
 * Builds an XML document for a named structure by starting from an empty skeleton and applying, in
 * order, the patch files FileResolver finds under appsDir for a selector. Patch instructions (add,
 * clear, remove, set) target an element chosen by their parent element: the root, a predeclared
 * skeleton child, or any element by id. The public getters only choose the structure name,
 * selector values and skeleton children, and then call GetXml.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;
using System.IO;
using System.Text;
using System.Web.Configuration;
using System.Globalization;
using Mediachase.Velbero.Data.Meta.Management;
using Mediachase.Velbero.Data;
using Mediachase.Velbero.Data.Meta;

namespace Mediachase.Velbero.Core
{
	/// <summary>
	/// Helper class to transform the XML layout file using the complex appsettings-like structure.
	/// This is a good way to simplify absctration while providing the rich level for the things like name spaces and modules.
	/// </summary>
	public sealed class ObjectLayout
	{
		#region private ObjectLayout()
		/// <summary>
		/// All members are static; the private constructor stops instances from being created.
		/// </summary>
		private ObjectLayout()
		{ 
		}
		#endregion

		#region public static GetLayout(string appsDir, LayoutType layoutType, string className, string placeName)
		public static IXPathNavigable GetLayout(string appsDir, LayoutType layoutType, string className, string placeName)
		{
			// Selector values are passed to FileResolver in this order: layout type, class name,
			// place name.
			string[] selector = { layoutType.ToString(), className, placeName };
			return ObjectLayout.GetXml(appsDir, "Layout", selector);
		}
		#endregion

		#region public static GetLayout(string appsDir, LayoutType layoutType, string stateMachineName, string fromStateName, string typeName, string toStateName)
		public static IXPathNavigable GetLayout(string appsDir, LayoutType layoutType, string stateMachineName, string fromStateName, string typeName, string toStateName)
		{
			string[] selector = { layoutType.ToString(), stateMachineName, fromStateName, typeName, toStateName };
			return ObjectLayout.GetXml(appsDir, "Layout", selector);
		}
		#endregion

		public static IXPathNavigable GetMenu(string appsDir, string className)
		{
			string[] selector = { className };
			return ObjectLayout.GetXml(appsDir, "Menu", selector);
		}

		public static IXPathNavigable GetMenu(string appsDir, string className, string viewName)
		{
			string[] selector = { className, viewName };
			return ObjectLayout.GetXml(appsDir, "Menu", selector);
		}

		public static IXPathNavigable GetActions(string appsDir)
		{
			string[] selector = {};
			return ObjectLayout.GetXml(appsDir, "Actions", selector);
		}

		public static IXPathNavigable GetCommands(string appsDir)
		{
			string[] selector = {};
			return ObjectLayout.GetXml(appsDir, "Commands", selector);
		}

		public static IXPathNavigable GetToolbar(string appsDir, string className, string viewName)
		{
			string[] selector = { className, viewName };
			List<string> childElements = new List<string>(new string[] { "Items", "Commands" });
			return ObjectLayout.GetXml(appsDir, "Toolbar", childElements, selector);
		}

		public static IXPathNavigable GetMetaView(string appsDir, string className, string viewName)
		{
			// An empty place name is passed as the third selector value.
			return ObjectLayout.GetMetaView(appsDir, className, viewName, "");
		}

		public static IXPathNavigable GetMetaView(string appsDir, string className, string viewName, string placeName)
		{
			string[] selector = { className, viewName, placeName };
			List<string> childElements = new List<string>(new string[] { "Toolbar", "Grid", "Commands" });
			return ObjectLayout.GetXml(appsDir, "MetaView", childElements, selector);
		}

		#region Helper Methods
		/// <summary>
		/// GetXml
		/// </summary>
		/// <param name="structureName"></param>
		/// <param name="selector"></param>
		/// <returns></returns>
		public static IXPathNavigable GetXml(string appsDir, string structureName, string[] selector)
		{
			// A null children list gives a bare root element in the skeleton.
			return ObjectLayout.GetXml(appsDir, structureName, null, selector);
		}

		/// <summary>
		/// GetXml
		/// </summary>
		/// <param name="structureName"></param>
		/// <param name="selector"></param>
		/// <returns></returns>
		public static IXPathNavigable GetXml(string appsDir, string structureName, IList<string> childElements, string[] selector)
		{
			// The order of the returned files is the patch order: each file operates on the result
			// of the ones before it.
			IList<FileResolverItem> files = FileResolver.GetFilesSingleSelector(appsDir, structureName, "*.xml", selector);

			StringBuilder strXml = new StringBuilder();
			// Example skeletons: "Toolbar" with Items and Commands gives
			// <Toolbar><Items/><Commands/></Toolbar>, and "Actions" with null gives <Actions/>.
			// The structure name is used verbatim, so it must be a valid XML element name.
			strXml.Append("<");
			strXml.Append(structureName);
			if (childElements == null) strXml.Append("/");
			else
			{
				strXml.Append(">");
				foreach (string childElement in childElements)
				{
					strXml.Append("<");
					strXml.Append(childElement);
					strXml.Append("/>");
				}
				strXml.Append("</");
				strXml.Append(structureName);
			}
			strXml.Append(">");
			XmlDocument xmlDoc = new XmlDocument();
			xmlDoc.LoadXml(strXml.ToString());

			foreach (FileResolverItem file in files)
				ObjectLayout.Modify(ref xmlDoc, structureName, childElements, file.FilePath, file.ExtensionName);
			return xmlDoc;
		}

		private static void Modify(ref XmlDocument doc, string rootElement, IList<string> childElements, string filePath, string extension)
		{
			// A path that no longer exists is skipped silently.
			if (System.IO.File.Exists(filePath))
			{
				XmlDocument docFile = new XmlDocument();
				// With no resolver, external DTDs and entities are not fetched while loading the
				// patch file.
				docFile.XmlResolver = null;
				docFile.Load(filePath);

				// Process variables {Extension} and etc.
				foreach (XmlNode node in docFile.SelectNodes("//@*"))
					node.Value = node.Value.Replace("{Extension}", extension);

				// Instructions are found at any depth and applied in document order; each one's
				// parent element decides the target.
				XmlNodeList nodes = docFile.SelectNodes("//add|//clear|//remove|//set");
				foreach (XmlNode node in nodes)
				{
					// Get path node
					XmlNode parentNode = null;
					string elementName = node.ParentNode.Name;
					string id = ObjectLayout.GetAttrValue(node.ParentNode, "id");

					// Target resolution order: the root name, then a listed skeleton child, then
					// the first element anywhere with a matching id. When none of these apply,
					// parentNode stays null and the instruction is ignored.
					if (elementName == rootElement)
						parentNode = doc.SelectSingleNode("/" + elementName);
					else if (childElements != null && childElements.Contains(elementName))
						parentNode = doc.SelectSingleNode("/" + rootElement + "/" + elementName);
					else if (id.Length > 0)
						parentNode = doc.SelectSingleNode(String.Format(CultureInfo.InvariantCulture, "//*[@id='{0}']", id));

					if (parentNode != null)
					{
						if (node.Name == "clear")
						{
							// ChildNodes never contains attributes, so every child is removed
							// while i stays 0 as the list shifts; the parent's own attributes
							// survive.
							for (int i = 0; i < parentNode.ChildNodes.Count; )
							{
								if (parentNode.ChildNodes[i].NodeType != XmlNodeType.Attribute)
									parentNode.RemoveChild(parentNode.ChildNodes[i]);
								else
									i++;
							}
						}
						else if (node.Name == "remove")
						{
							// Deletes every descendant whose id equals nodeId, at any depth below
							// the target.
							foreach (XmlNode childNode in parentNode.SelectNodes(String.Format(CultureInfo.InvariantCulture, ".//*[@id='{0}']", ObjectLayout.GetAttrValue(node, "nodeId"))))
								childNode.ParentNode.RemoveChild(childNode);
						}
						else if (node.Name == "add")
						{
							string afterId = ObjectLayout.GetAttrValue(node, "afterId");
							string beforeId = ObjectLayout.GetAttrValue(node, "beforeId");
							XmlNode currentBeforeAfter = null;
							// afterId wins over beforeId. When the anchor is not found,
							// InsertAfter with a null reference inserts at the start and
							// InsertBefore with a null reference appends at the end.
							if (afterId.Length > 0)
								currentBeforeAfter = parentNode.SelectSingleNode(String.Format(CultureInfo.InvariantCulture, ".//*[@id='{0}']", afterId));
							else if (beforeId.Length > 0)
								currentBeforeAfter = parentNode.SelectSingleNode(String.Format(CultureInfo.InvariantCulture, ".//*[@id='{0}']", beforeId));
							// A found anchor may lie below the target: insert beside it, in its own parent.
							XmlNode insertParent = currentBeforeAfter != null ? currentBeforeAfter.ParentNode : parentNode;

							// Every child node of the add element is imported, including comments
							// and text, not just elements.
							foreach (XmlNode childNode in node.ChildNodes)
							{
								// For after, the anchor advances to each inserted node, so
								// children keep file order: anchor X with a,b gives X,a,b. For
								// before, the anchor stays fixed, which also gives a,b,X.
								if (afterId.Length > 0)
									currentBeforeAfter = insertParent.InsertAfter(doc.ImportNode(childNode, true), currentBeforeAfter);
								else if (beforeId.Length > 0)
									insertParent.InsertBefore(doc.ImportNode(childNode, true), currentBeforeAfter);
								else
									parentNode.AppendChild(doc.ImportNode(childNode, true));
							}
						}
						else if (node.Name == "set")
						{
							// A set with no name is ignored. A missing value attribute sets the
							// value to an empty string, and the attribute is created on the target
							// if it is absent.
							string attrName = ObjectLayout.GetAttrValue(node, "name");
							if (attrName.Length > 0)
							{
								XmlAttribute attr = parentNode.Attributes[attrName];
								if (attr == null) attr = parentNode.Attributes.Append(doc.CreateAttribute(attrName));
								attr.Value = ObjectLayout.GetAttrValue(node, "value");
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns an empty string, never null, for a null node or a missing attribute, which is
		/// why callers test Length.
		/// </summary>
		private static string GetAttrValue(XmlNode node, string name)
		{
			string value = string.Empty;
			if (node != null)
			{
				XmlAttribute attr = node.Attributes[name];
				if (attr != null)
					value = attr.Value;
			}
			return value;
		}
		#endregion
	}

}
