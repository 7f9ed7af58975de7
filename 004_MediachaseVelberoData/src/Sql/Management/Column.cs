using System.Data;
using System;

namespace Mediachase.Velbero.Data.Sql.Management
{
	/// <summary>
	/// Summary description for Column.
	/// </summary>
	[Serializable]
	public class Column
	{
		// Owner Table
		private Table _ownerTable;

		// Column name
		private string _name;
		// Column precision
		private int _precision;
		// Column length
		private int _length;
		// Column scale
		private short _scale;
		// Determines if column is nullable
		private bool _isNullable;
		// Column DefaultValue
		private string _defaultValue;
		// Check if Column is an Identity Column
		private bool _identity = false;
		/// Set the Indetity Seed property for an Identity column
		private int _identitySeed = 1;
		/// Set the Indetity Increment property for an Identity column
		private int _identityIncrement = 1;
		/// Set the formula property for a computed column
		private string _formula = null;
		// Check if Column is a primary key
		private bool _isPrimaryKey = false;
		////// Data Definition properties
		/// Column SqlDbType
		private SqlDbType _sqlDbType;

		/// <summary>
		/// A non-null owner table makes the identity, formula and primary-key setters reject
		/// changes from the start.
		/// </summary>
		public Column( Table ownerTable, string name, SqlDbType sqlDbType, bool isNullable, int lenght, string defaultValue, bool identity, bool primarykey, int precision , short scale)
		{
			_ownerTable = ownerTable;
			_name = name;
			_precision = precision;
			_length = lenght;
			_scale = scale;
			_isNullable = isNullable;
			_defaultValue = defaultValue;
			_sqlDbType = sqlDbType;
			_identity = identity;
			_isPrimaryKey = primarykey;
		}

		/// <summary>
		/// Creates a detached column, whose settable properties stay writable until OwnerTable is
		/// assigned.
		/// </summary>
		public Column(string name, SqlDbType sqlDbType, bool isNullable, int lenght, string defaultValue, bool identity, bool primarykey, int precision , short scale)
		{
			_ownerTable = null;
			_name = name;
			_precision = precision;
			_length = lenght;
			_scale = scale;
			_isNullable = isNullable;
			_defaultValue = defaultValue;
			_sqlDbType = sqlDbType;
			_identity = identity;
			_isPrimaryKey = primarykey;
		}

		public Column(string name, SqlDbType sqlDbType, bool isNullable, int lenght, string defaultValue, bool identity, bool primarykey)
		{
			_ownerTable = null;
			_name = name;
			_length = lenght;
			_isNullable = isNullable;
			_defaultValue = defaultValue;
			_sqlDbType = sqlDbType;
			_identity = identity;
			_isPrimaryKey = primarykey;

			// When precision and scale are not given, they come from the type. For example, Money
			// gets 19,4, Decimal 18,4 and Int 10,0, and any unlisted type gets 0,0.
			switch (sqlDbType)
			{
				case SqlDbType.Money:
					_precision = 19;
					_scale = 4;
					break;
				case SqlDbType.Decimal:
					_precision = 18;
					_scale = 4;
					break;
				case SqlDbType.Float:
					_precision = 53;
					_scale = 0;
					break;
				case SqlDbType.Int:
					_precision = 10;
					_scale = 0;
					break;
				case SqlDbType.SmallInt:
					_precision = 5;
					_scale = 0;
					break;
				case SqlDbType.TinyInt:
					_precision = 3;
					_scale = 0;
					break;
				case SqlDbType.BigInt:
					_precision = 19;
					_scale = 0;
					break;
				default:
					_scale = 0;
					_precision = 0;
					break;
			}
		}

		/// <summary>
		/// Chains to the nine-argument constructor with precision and scale 0, so the per-type
		/// defaults of the seven-argument constructor are not applied. Identity and primary key are
		/// off.
		/// </summary>
		public Column(string name, SqlDbType sqlDbType, bool isNullable, int lenght, string defaultValue)
			: this(name, sqlDbType, isNullable, lenght, defaultValue, false, false, 0, 0)
		{
		}
		#region Public properties
		public Table OwnerTable
		{
			get { return _ownerTable; }
			internal set { _ownerTable = value; }
		}

		public string Name
		{
			get { return _name; }
		}

		public int Precision
		{
			get { return _precision; }
			set { _precision = value; }
		}

		public int Length
		{
			get { return _length; }
		}

		public short Scale
		{
			get { return _scale; }
		}

		public bool IsNullable
		{
			get { return _isNullable; }
		}

		public string DefaultValue
		{
			get { return _defaultValue; }
		}

		public SqlDbType SqlDbType
		{
			get { return _sqlDbType; }
		}

		public bool Identity
		{
			get { return _identity; }
		}

		public int IdentitySeed
		{
			get { return _identitySeed; }
			set
			{
				// Once the column belongs to a table, seed, increment, formula and the primary-key
				// flag can no longer be set through these properties.
				if (_ownerTable != null) throw new ReadOnlyException("IdentitySeed is read-only");
				_identitySeed = value;
			}
		}

		public int IdentityIncrement
		{
			get { return _identityIncrement; }
			set
			{
				if (_ownerTable != null) throw new ReadOnlyException("IdentityIncrement is read-only");
				_identityIncrement = value;
				
			}
		}

		public string Formula
		{
			get { return _formula; }
			set
			{
				if (_ownerTable != null) throw new ReadOnlyException("Formula is read-only");
				_formula = value;
			}
		}

		public bool IsPrimaryKey
		{
			get { return _isPrimaryKey; }
			set
			{
				if (_ownerTable != null) throw new ReadOnlyException("PrimaryKey is read-only");
				_isPrimaryKey = value;
			}
		}

		#endregion


		/// <summary>
		/// Lets the library change the primary-key flag after the column is attached, bypassing the
		/// read-only check in IsPrimaryKey.
		/// </summary>
		internal void SetPrimaryKeyFlag(bool value)
		{
			_isPrimaryKey = value;
		}
		public string GetDefaultValue()
		{
			// A null or empty default yields null.
			if( _defaultValue != null && _defaultValue != string.Empty )
			{
				// SQL Server stores defaults wrapped in parentheses, so every leading '(' and
				// trailing ')' is stripped. For example, "((1))" becomes "1" and "(getdate())"
				// becomes "getdate".
				string str = _defaultValue.TrimStart('(').TrimEnd(')');
				// For Bit, "1" maps to "true", "0" maps to "false", and anything else gives an
				// empty string rather than null.
				if( SqlDbType == SqlDbType.Bit )
				{
					if( str == "1" )
						return "true";
					else if( str == "0" )
						return "false";
					else
						return string.Empty;
				}
				else
				{
					Int64 val;
					// The conversion only checks that the text is a whole number; "-5" is returned
					// as is. Any default that is not an integer, such as a function call or a
					// quoted string, gives null.
					try
					{
						val = Convert.ToInt64(str);
					}
					catch 
					{
						return null;
					}
					return str;
				}
			}
			else
				return null;
		}

		public string GetSqlTypeString()
		{
			string result = Table.ConvertSqlDbTypeToString(SqlDbType);

			// Only the character types get a length suffix; for example, Length 50 appends "(50)".
			// Decimal and the other types get the bare type name.
			if (SqlDbType == System.Data.SqlDbType.VarChar || SqlDbType == System.Data.SqlDbType.NVarChar ||
				SqlDbType == System.Data.SqlDbType.Char || SqlDbType == System.Data.SqlDbType.NChar)
			{
				result += "(" + Length.ToString() + ")";
			}

			return result;
		}

		#region PrimaryKey
		/// <summary>
		/// Factory method for creating columns to be used as primary keys in the database
		/// </summary>
		/// <param name="name">Name of the primary key column</param>
		/// <returns>Column</returns>
		public static Column CreatePrimaryKey( string name )
		{
			// Defaults to an Int identity key.
			return CreatePrimaryKey( name, true );
		}
		/// <summary>
		/// Factory method for creating columns to be used as primary keys in the database
		/// </summary>
		/// <param name="name">Name of the primary key column</param>
		/// <param name="identity">determine if the column is an identity column or not</param>
		/// <returns>Column</returns>
		public static Column CreatePrimaryKey( string name, bool identity )
		{
			return CreatePrimaryKey( name, System.Data.SqlDbType.Int, identity );
		}

		/// <summary>
		/// Factory method for creating columns to be used as primary keys in the database
		/// </summary>
		/// <param name="name">Name of the primary key column</param>
		/// <param name="identity">determine if the column is an identity column or not</param>
		/// <returns>Column</returns>
		public static Column CreatePrimaryKey( string name, System.Data.SqlDbType pkType, bool identity )
		{
			Column column = null;
			// Only UniqueIdentifier and Int are handled, and any other pkType returns null. A
			// UniqueIdentifier key is never an identity column, whatever identity says.
			if( pkType == System.Data.SqlDbType.UniqueIdentifier )
				column = new Column( name, pkType, false, 16, string.Empty, false, true, 0, 0 );
			else if( pkType == System.Data.SqlDbType.Int )
				column = new Column( name, pkType, false, 4, string.Empty, identity, true, 10, 0 );
			return column;
		}
		#endregion
		#region DateTime
		/// <summary>
		/// Factory method for creating Column Datetime
		/// </summary>
		/// <param name="name">Name of the Column</param>
		/// <param name="isNullable">determine if the column is nullable or not</param>
		/// <returns>Column</returns>
		public static Column CreateDateTime( string name, bool isNullable )
		{
			// Passes an empty default rather than null, which GetDefaultValue treats the same way.
			return CreateDateTime( name, isNullable, string.Empty );
		}

		/// <summary>
		/// Factory method for creating Column Datetime
		/// </summary>
		/// <param name="name">Name of the Column</param>
		/// <param name="isNullable">determine if the column is nullable or not</param>
		/// <param name="defaultValue">Default value</param>
		/// <returns>Column</returns>
		public static Column CreateDateTime(string name, bool isNullable, string defaultValue)
		{
			return new Column(name, System.Data.SqlDbType.DateTime, isNullable, 8, defaultValue, false, false, 0 ,0);
		}
		#endregion
		#region Int
		/// <summary>
		/// Factory method for creating Column Int
		/// </summary>
		/// <param name="name">Name of the Column</param>
		/// <param name="isNullable">determine if the column is nullable or not</param>
		/// <returns>Column</returns>
		public static Column CreateInt( string name, bool isNullable )
		{
			return CreateInt( name, isNullable, string.Empty );
		}

		/// <summary>
		/// Factory method for creating Column Int
		/// </summary>
		/// <param name="name">Name of the Column</param>
		/// <param name="isNullable">determine if the column is nullable or not</param>
		/// <param name="defaultValue">Default value</param>
		/// <returns>Column</returns>
		public static Column CreateInt(string name, bool isNullable, string defaultValue)
		{
			return new Column(name, System.Data.SqlDbType.Int, isNullable, 8, defaultValue, false, false, 0, 0);
		}
		#endregion
		#region UniqueIdentified
		/// <summary>
		/// Factory method for creating Column Unique Identifier
		/// </summary>
		/// <param name="name">Name of the Column</param>
		/// <param name="isNullable">determine if the column is nullable or not</param>
		/// <returns>Column</returns>
		public static Column CreateUniqueIdentifier( string name, bool isNullable )
		{
			return CreateUniqueIdentifier( name, isNullable, string.Empty );
		}

		/// <summary>
		/// Factory method for creating Column Unique Identifier
		/// </summary>
		/// <param name="name">Name of the Column</param>
		/// <param name="isNullable">determine if the column is nullable or not</param>
		/// <param name="defaultValue">Default value</param>
		/// <returns>Column</returns>
		public static Column CreateUniqueIdentifier( string name, bool isNullable, string defaultValue )
		{
			return new Column( name, System.Data.SqlDbType.UniqueIdentifier, isNullable, 16, defaultValue, false, false, 0, 0 );
		}
		#endregion

		public override string ToString()
		{
			// Gives "Table.Column" only when both names are non-empty; otherwise it falls back to
			// the type name.
			if( OwnerTable != null && !string.IsNullOrEmpty(OwnerTable.Name) && !string.IsNullOrEmpty(Name) )
				return OwnerTable.Name + "." + Name;
			return base.ToString ();
		}
	}
}
