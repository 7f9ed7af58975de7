using System;
using System.Collections.Specialized;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using Mediachase.Velbero.Data.Sql;

namespace Mediachase.Velbero.Data.Meta.Management
{
	/// <summary>
	/// Validator class
	/// </summary>
	[Serializable]
	public class Validator : IXmlSerializable, IChangeTracking
	{
		#region Vars
		private bool _isChanged = false;
		private NameValueCollection _params = new NameValueCollection();
		private string _typeName = string.Empty;
		#endregion

		#region Constructor
		/// <summary>
		/// Initializes a new instance of the Validator class
		/// </summary>
		public Validator()
		{
		}

		/// <summary>
		/// Initializes a new instance of the Validator class
		/// </summary>
        /// <param name="typeName">The name of the type.</param>
		public Validator(string typeName)
		{
			// Routed through the property setter, so a validator built with a type name starts out
			// marked as changed.
			TypeName = typeName;
		}

		/// <summary>
		/// Initializes a new instance of the Validator class
		/// </summary>
		/// <param name="type">The type.</param>
		public Validator(Type type)
		{
			// Stores the full type name plus the short assembly name without version. For example,
			// "Ns.MyValidator, MyAssembly".
			TypeName = string.Format("{0}, {1}", type.ToString(), type.Assembly.GetName().Name);
		}
		#endregion

		#region Properties
		/// <summary>
		/// Gets or sets the name of the type.
		/// </summary>
		/// <value>The name of the type.</value>
		public string TypeName
		{
			get { return _typeName; }
			set 
			{
				// Every assignment marks the validator changed, even when the value is the same.
				SetChanged();
				_typeName = value; 
			}
		}

		/// <summary>
		/// Gets the params.
		/// </summary>
		/// <value>The params.</value>
		[XmlIgnore()]
		public NameValueCollection Params
		{
			get { return _params; }
		}
		#endregion

		#region IXmlSerializable Members
		XmlSchema IXmlSerializable.GetSchema()
		{
			return null;
		}

		void IXmlSerializable.ReadXml(XmlReader reader)
		{
			bool isEmpty = reader.IsEmptyElement;

			// Reading XML sets TypeName through the setter, so a freshly deserialized validator
			// reports IsChanged until AcceptChanges is called.
			TypeName = reader.GetAttribute("TypeName");

			if (!isEmpty)
			{
				// Moves to the Params child element. Its attributes are the parameter name/value
				// pairs written by WriteXml.
				reader.Read();

				if (reader.HasAttributes)
				{
					while (reader.MoveToNextAttribute())
					{
						// Params is only appended to, so reading into a validator that already has
						// entries keeps the old ones. Repeated names accumulate values.
						Params.Add(reader.Name, reader.Value);
					}
				}

				reader.Read();
			}

			if (!isEmpty)
				reader.ReadEndElement();
		}

		void IXmlSerializable.WriteXml(XmlWriter writer)
		{
			// The Params element is always written, even when it has no entries.
			writer.WriteAttributeString("TypeName", TypeName);

			writer.WriteStartElement("Params");

			foreach (string name in Params.Keys)
			{
				string val = Params[name];
				writer.WriteAttributeString(name, val);
			}

			writer.WriteEndElement();
		}
		#endregion

		private void SetChanged()
		{
			_isChanged = true;
		}

		#region IChangeTracking Members
		bool IChangeTracking.IsChanged
		{
			get
			{
				return _isChanged;
			}
		}

		void IChangeTracking.AcceptChanges()
		{
			_isChanged = false;
		}
		#endregion
	}
}
