using System;
using System.Collections.Specialized;
using System.Xml;

namespace Mediachase.CodeGen
{
	/// <summary>
	/// An object model that a spec names: it is set up from its element in the spec and hands a
	/// template the object it renders.
	/// </summary>
	public interface IObjectModel
	{
		/// <summary>
		/// Reads the model's settings and Params from its element in the spec.
		/// </summary>
		void Init(XmlNode configSection);

		/// <summary>
		/// Creates the object that the template renders.
		/// </summary>
		object Create();

		/// <summary>
		/// Gets the key/value parameters read from the Params element.
		/// </summary>
		StringDictionary Params { get; }
	}
}
