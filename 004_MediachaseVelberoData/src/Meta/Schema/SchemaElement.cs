namespace Mediachase.Velbero.Data.Meta.Schema
{
	using System;
	using System.Xml;
	using System.Xml.Serialization;
	using Mediachase.Velbero.Data.Meta;

	#region class: SchemaElement
	/// <summary>
	/// Serialized as &lt;Element&gt; with attributes. The handler is not serialized; it is created
	/// from HandlerTypeName on first access.
	/// </summary>
	[XmlType("Element")]
	public class SchemaElement
	{
		#region Private variables
		private string _id;
		private string _path;
		private string _key;
		private string _handlerType;
		private ISchemaElementHandler _handler;
		/// <summary>
		/// FriendlyName and PluralName start empty, not null, when the parameterless constructor is
		/// used, as XmlSerializer does.
		/// </summary>
		private string _fn = string.Empty;
		private string _pluralName = string.Empty;
		private SchemaElementDataType _dt = SchemaElementDataType.Xml;

		/// <summary>
		/// Defaults to int.MaxValue, so any explicitly set update order id is lower than an unset
		/// one.
		/// </summary>
		private int _updateOrderId = int.MaxValue;
		#endregion

		#region SchemaElement()
		/// <summary>
		/// Initializes a new instance of the <see cref="SchemaElement"/> class.
		/// </summary>
		public SchemaElement() { }

		/// <summary>
		/// Initializes a new instance of the <see cref="SchemaElement"/> class.
		/// </summary>
		/// <param name="id">The id.</param>
		/// <param name="path">The path.</param>
		/// <param name="key">The key.</param>
		public SchemaElement(string id, string path, string key)
		{
			// Only these constructors require an id. The parameterless one leaves Id null until
			// the XML sets it.
			if (id == null)
				throw new ArgumentNullException("id");

			this.Id = id;
			// Without explicit names, the id doubles as the friendly and plural name.
			this.FriendlyName = id;
			this.PluralName = id;
			this.Path = path;
			this.Key = key;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="SchemaElement"/> class.
		/// </summary>
		/// <param name="id">The id.</param>
		/// <param name="path">The path.</param>
		/// <param name="datatype">The datatype.</param>
		public SchemaElement(string id, string path, SchemaElementDataType datatype)
		{
			if (id == null)
				throw new ArgumentNullException("id");

			this.Id = id;
			this.FriendlyName = id;
			this.PluralName = id;
			this.Path = path;
			this.DataType = datatype;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="SchemaElement"/> class.
		/// </summary>
		/// <param name="id">The id.</param>
		/// <param name="friendlyName">Name of the friendly.</param>
		/// <param name="pluralName">Name of the plural.</param>
		/// <param name="path">The path.</param>
		/// <param name="key">The key.</param>
		/// <param name="datatype">The datatype.</param>
		/// <param name="handlerType">Type of the handler.</param>
		public SchemaElement(string id, string friendlyName, string pluralName, string path, string key, SchemaElementDataType datatype, string handlerType)
		{
			if (id == null)
				throw new ArgumentNullException("id");

			this.Id = id;
			this.FriendlyName = friendlyName;
			this.PluralName = pluralName;
			this.Path = path;
			this.Key = key;
			this.DataType = datatype;
			this.HandlerTypeName = handlerType;
		}
		#endregion

		#region Id
		/// <summary>
		/// Gets or sets the id.
		/// </summary>
		/// <value>The id.</value>
		[XmlAttribute("id")]
		public string Id
		{
			get
			{
				return this._id;
			}
			set
			{
				this._id = value;
			}
		}
		#endregion
		#region FriendlyName
		/// <summary>
		/// Gets or sets the name of the friendly.
		/// </summary>
		/// <value>The name of the friendly.</value>
		[XmlAttribute("friendlyName")]
		public string FriendlyName
		{
			get
			{
				return this._fn;
			}
			set
			{
				this._fn = value;
			}
		}
		#endregion
		#region PluralName
		/// <summary>
		/// Gets or sets the name of the plural.
		/// </summary>
		/// <value>The name of the plural.</value>
		[XmlAttribute("pluralName")]
		public string PluralName
		{
			get
			{
				return this._pluralName;
			}
			set
			{
				this._pluralName = value;
			}
		}
		#endregion
		#region Path
		/// <summary>
		/// Gets or sets the path.
		/// </summary>
		/// <value>The path.</value>
		[XmlAttribute("path")]
		public string Path
		{
			get
			{
				return this._path;
			}
			set
			{
				this._path = value;
			}
		}
		#endregion
		#region Key
		/// <summary>
		/// Gets or sets the key.
		/// </summary>
		/// <value>The key.</value>
		[XmlAttribute("key")]
		public string Key
		{
			get
			{
				return this._key;
			}
			set
			{
				this._key = value;
			}
		}
		#endregion
		#region DataType
		/// <summary>
		/// Gets or sets the type of the data.
		/// </summary>
		/// <value>The type of the data.</value>
		[XmlAttribute("datatype")]
		public SchemaElementDataType DataType
		{
			get
			{
				return this._dt;
			}
			set
			{
				this._dt = value;
			}
		}
		#endregion
		#region HandlerTypeName
		/// <summary>
		/// Gets or sets the name of the handler type.
		/// </summary>
		/// <value>The name of the handler type.</value>
		[XmlAttribute("handler")]
		public string HandlerTypeName
		{
			get
			{
				return this._handlerType;
			}
			set
			{
				this._handlerType = value;
				// Drops the cached handler so the next read of Handler loads an instance of the
				// new type.
				this._handler = null;
			}
		}
		#endregion
		#region Handler
		/// <summary>
		/// Gets the handler.
		/// </summary>
		/// <value>The handler.</value>
		[XmlIgnore]
		public ISchemaElementHandler Handler
		{
			get
			{
				// Lazy load and create type handler.
				if (this._handler == null && !string.IsNullOrEmpty(this.HandlerTypeName))
				{
					lock (this)
					{
						// Checked again inside the lock so that threads racing on the first access
						// create only one handler. If LoadObject returns null, loading is retried
						// on every access.
						if (this._handler == null)
						{
							this._handler = AssemblyUtil.LoadObject<ISchemaElementHandler>(this.HandlerTypeName);
						}
					}
				}

				return this._handler;
			}
		}
		#endregion

		#region UpdateOrderId
		/// <summary>
		/// Gets or sets the update order id.
		/// </summary>
		/// <value>The update order id.</value>
		[XmlAttribute("updateOrderId")]
		public int UpdateOrderId
		{
			get
			{
				return this._updateOrderId;
			}
			set
			{
				this._updateOrderId = value;
			}
		}
		#endregion

		#region ToString()
		/// <summary>
		/// Returns a <see cref="T:System.String"></see> that represents the current <see cref="T:System.Object"></see>.
		/// </summary>
		/// <returns>A <see cref="T:System.String"></see> that represents the current <see cref="T:System.Object"></see>.</returns>
		public override string ToString()
		{
			// Falls back to the type name when Id is null, as after the parameterless constructor.
			if (this.Id != null)
				return this.Id;
			return base.ToString();
		}
		#endregion
	}
	#endregion


}
