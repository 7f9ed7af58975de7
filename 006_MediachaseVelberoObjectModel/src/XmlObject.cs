using Mediachase.CodeGen;
using System.Xml;
using System.Collections.Specialized;
using System.IO;
namespace Mediachase.Velbero.ObjectModel {
	/// <summary>
	/// Hands the raw config section to the template as its object model and collects key/value
	/// parameters from its Params child.
	/// </summary>
	public class XmlObject: IObjectModel {
		#region private StringDictionary _params = new StringDictionary();
		/// <summary>
		/// Params
		/// </summary>
		private StringDictionary _params = new StringDictionary();
		#endregion
		#region private XmlNode _xml = null;
		/// <summary>
		/// Xml data
		/// </summary>
		private XmlNode _xml = null;
		#endregion

		#region public XmlObject()
		/// <summary>
		/// Initializes a new instance of the <see cref="XmlObject"/> class.
		/// </summary>
		public XmlObject() {
		}
		#endregion

		#region void IObjectModel.Init(XmlNode configSection)
		/// <summary>
		/// Inits the specified config section.
		/// </summary>
		/// <param name="configSection">The config section.</param>
		void IObjectModel.Init(XmlNode configSection) {
			_xml = configSection;
			// Only direct children are scanned, and every Params element found is applied, so a
			// second Params section keeps adding to the same dictionary.
			foreach (XmlNode node in configSection.ChildNodes) {
				if (node is XmlElement) {
					if (node.Name == "Params") {
						foreach (XmlNode paramNode in node.ChildNodes) {
							if (paramNode is XmlElement) {
								if (paramNode.Name == "add") {
									// Entries are applied in document order, so a later clear or
									// remove undoes earlier adds. StringDictionary.Add throws on a
									// key that is already present, and a missing key or value
									// attribute fails on the null node.
									_params.Add(paramNode.Attributes["key"].Value, paramNode.Attributes["value"].Value);
								}
								else if (paramNode.Name == "remove") {
									_params.Remove(paramNode.Attributes["key"].Value);
								}
								else if (paramNode.Name == "clear") {
									// Drops all parameters read so far, including ones from an
									// earlier Params element.
									_params.Clear();
								}
							}
						}
					}
				}
			}
		}
		#endregion

		#region object IObjectModel.Create()
		/// <summary>
		/// Creates the object model.
		/// </summary>
		/// <returns></returns>
		object IObjectModel.Create() {
			// Returns the section node as given to Init; before Init this is null.
			return _xml;
		}
		#endregion

		#region StringDictionary IObjectModel.Params
		StringDictionary IObjectModel.Params {
			get { return _params; }
		}
		#endregion

	}
}
