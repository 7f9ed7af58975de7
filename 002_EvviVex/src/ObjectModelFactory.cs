using System;
using System.Xml;

namespace Mediachase.CodeGen
{
	/// <summary>
	/// Builds the object model that a spec names.
	/// </summary>
	public static class ObjectModelFactory
	{
		/// <summary>
		/// Creates the object model named by the type attribute of the spec's ObjectModel element,
		/// inits it from that element and sets <paramref name="node"/> to the element. The element's
		/// parent is the generator element (template, extension, output).
		/// </summary>
		public static IObjectModel LoadObjectModel(string specXml, ref XmlNode node)
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(specXml);

			node = doc.SelectSingleNode("//ObjectModel");
			if (node == null)
				throw new ArgumentException("The spec has no ObjectModel element.", "specXml");
			if (node.Attributes["type"] == null)
				throw new ArgumentException("The ObjectModel element has no type attribute.", "specXml");

			Type type = Type.GetType(node.Attributes["type"].Value, true);
			IObjectModel model = (IObjectModel)Activator.CreateInstance(type);
			model.Init(node);
			return model;
		}
	}
}
