namespace Mediachase.Velbero.Data.Meta.Management
{
	using System;
	using System.Xml.Serialization;

	#region class: MetaFieldDataSource
	/// <summary>
	/// Describes where a field's data comes from. Every property setter marks the instance changed,
	/// and IChangeTracking reports those changes together with changes to Columns.
	/// </summary>
	[Serializable]
	public class MetaFieldDataSource : IChangeTracking
	{
		#region Private Vars
		private bool _isChanged = false;
		private string _table = string.Empty;
		private StringCollection _columns = new StringCollection();
		private bool _inPrimaryKey = false;
		/// <summary>
		/// Defaults to Table. Each Is* property compares this one field, so at most one of them is
		/// true at a time.
		/// </summary>
		private MetaFieldDataSourceType _type = MetaFieldDataSourceType.Table;
		#endregion

		#region MetaFieldDataSource()
		/// <summary>
		/// Initializes a new instance of the <see cref="MetaFieldDataSource"/> class.
		/// </summary>
		public MetaFieldDataSource()
		{
		}
		#endregion

		#region Table
		/// <summary>
		/// Gets or sets the table.
		/// </summary>
		/// <value>The table.</value>
		public string Table
		{
			get
			{
				return this._table;
			}
			set
			{
				// The source is marked changed before the value is stored, even when the new value
				// equals the old one.
				this.SetChanged();
				this._table = value;
			}
		}
		#endregion

		#region InPrimaryKey
		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="MetaFieldDataSource"/> is primary key.
		/// </summary>
		/// <value><c>true</c> if primary key; otherwise, <c>false</c>.</value>
		public bool InPrimaryKey
		{
			get
			{
				return this._inPrimaryKey;
			}
			set
			{
				this.SetChanged();
				this._inPrimaryKey = value;
			}
		}
		#endregion

		#region Columns
		/// <summary>
		/// Gets the columns.
		/// </summary>
		/// <value>The columns.</value>
		public StringCollection Columns
		{
			// Columns has no setter. Edits go into this collection, and that collection's own
			// change flag makes them visible to IsChanged.
			get
			{
				return this._columns;
			}
		}
		#endregion

		#region IsDataProvider
		/// <summary>
		/// Gets a value indicating whether this instance is data provider.
		/// </summary>
		/// <value><c>true</c> if this instance is data provider; otherwise, <c>false</c>.</value>
		public bool IsDataProvider
		{
			get
			{
				return this._type == MetaFieldDataSourceType.DataProvider;
			}
		}
		#endregion
		#region IsTable
		/// <summary>
		/// Gets a value indicating whether this instance is table.
		/// </summary>
		/// <value><c>true</c> if this instance is table; otherwise, <c>false</c>.</value>
		public bool IsTable
		{
			get
			{
				return this._type == MetaFieldDataSourceType.Table;
			}
		}
		#endregion

		#region IsReference
		/// <summary>
		/// Gets a value indicating whether this instance is reference.
		/// </summary>
		/// <value><c>true</c> if this instance is reference; otherwise, <c>false</c>.</value>
		public bool IsReference
		{
			get
			{
				return this._type == MetaFieldDataSourceType.Reference;
			}
		}
		#endregion

		#region IsBackReference
		/// <summary>
		/// Gets a value indicating whether this instance is back reference.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if this instance is back reference; otherwise, <c>false</c>.
		/// </value>
		public bool IsBackReference
		{
			get
			{
				return this._type == MetaFieldDataSourceType.BackReference;
			}
		}
		#endregion

		#region IsExpression
		/// <summary>
		/// Gets a value indicating whether this instance is expression.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if this instance is expression; otherwise, <c>false</c>.
		/// </value>
		public bool IsExpression
		{
			get
			{
				return this._type == MetaFieldDataSourceType.Expression;
			}
		}
		#endregion

		#region Type
		/// <summary>
		/// Gets or sets the type.
		/// </summary>
		/// <value>The type.</value>
		public MetaFieldDataSourceType Type
		{
			get
			{
				return this._type;
			}
			set
			{
				this.SetChanged();
				this._type = value;
			}
		}
		#endregion

		#region SetChanged
		private void SetChanged()
		{
			this._isChanged = true;
		}
		#endregion

		#region IChangeTracking Members

		bool IChangeTracking.IsChanged
		{
			get
			{
				// The collection's flag is read through a cast, so _columns must implement
				// IChangeTracking; otherwise the cast throws InvalidCastException.
				return this._isChanged || ((IChangeTracking)this._columns).IsChanged;
			}
		}

		/// <summary>
		/// Both flags are cleared so IsChanged reads false afterwards. If the collection's
		/// AcceptChanges throws, this instance's flag stays set.
		/// </summary>
		void IChangeTracking.AcceptChanges()
		{
			((IChangeTracking)this._columns).AcceptChanges();
			this._isChanged = false;
		}

		#endregion
	}
	#endregion
}
