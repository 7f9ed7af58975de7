using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;

using Mediachase.Velbero.Data.Meta.Configuration;
using Mediachase.Velbero.Data.Sql;
using Mediachase.Velbero.Data.Sql.Management;

namespace Mediachase.Velbero.Data
{
	/// <summary>
	/// Contains general tools for VELBERO application framework. 
	/// </summary>
	public static class DataHelper
	{
		#region Private fields
		/// <summary>
		/// Maps each connection string to its own table of known temporary procedure names, so
		/// databases reached through different connection strings never share entries.
		/// </summary>
		static Hashtable spInnerCache = Hashtable.Synchronized(new Hashtable());
		static bool? _useSpOptimization = null;
		static int? _spItemExpiration = null;
		#endregion


		#region InnerCache
		/// <summary>
		/// Gives the name table for the current connection. A null value means the names for that
		/// database have not been loaded yet, and CheckTempSp relies on this to trigger the first
		/// load.
		/// </summary>
		static Hashtable InnerCache
		{
			get
			{
				Hashtable ht = spInnerCache[SqlContext.Current.ConnectionString] as Hashtable;

				return ht;
			}
			set
			{
				spInnerCache[SqlContext.Current.ConnectionString] = value;
			}
		}
		#endregion

		#region FindParam()
		/// <exception cref="ArgumentNullException">
		/// Parameter paramName must not be null.<br/> 
		/// -or-<br/>
		/// Parameter parameters must not be null.
		/// </exception>
		/// <exception cref="ArgumentException">
		/// Parameter with given name is not found in parameter array.
		/// </exception>
		static SqlParameter FindParam(string paramName, params SqlParameter[] parameters)
		{
			// FindParam compares names with ordinal, case-sensitive equality, so "@Id" will not
			// match "@ID".
			if (paramName == null) throw new ArgumentNullException("paramName");
			if (parameters == null) throw new ArgumentNullException("parameters");

			foreach (SqlParameter param in parameters)
				if (param.ParameterName == paramName)
					return param;

			throw new ArgumentException("Unknown paramName = " + paramName, "paramName");
		}
		#endregion

		#region List()
		#region by table name

		/// <exception cref="ArgumentNullException">Parameter tableName must not be null.</exception>
		public static IDataReader List(string tableName, int maxCount, params SortingElement[] sorting)
		{
			if (tableName == null) throw new ArgumentNullException("tableName");

			// The returned reader outlives this using block. Only the builder is disposed here,
			// and the caller owns the reader and must close it.
			using (SelectCommandBuilder sb = new SelectCommandBuilder(tableName, null, new SortingElementCollection(sorting)))
			{
				// Overloads without a limit pass Int32.MaxValue, which in practice means no row
				// limit.
				sb.MaxCount = maxCount;			// limit row numbers

				sb.Build();

				// Both branches run the same built script with the same parameters. The
				// stored-procedure branch only wraps that script in a cached procedure whose name
				// is derived from the script's hash.
				if (UseSpOptimization)
				{
					string tempSpName = GetTempSpListName(sb);
					CheckTempSp(tempSpName, sb.Script.GetCreateSpScript(tempSpName));
					try
					{
						return SqlHelper.ExecuteReader(SqlContext.Current, CommandType.StoredProcedure, tempSpName, sb.Script.Parameters.ToArray());
					}
					catch
					{
						// Dropping the name from the cache makes the next call run the create
						// script again. This covers a procedure that was removed on the server,
						// for example by CleanUpTempSp, while its name was still cached.
						// RemoveTempSp only forgets the name and does not drop anything on the
						// server.
						RemoveTempSp(tempSpName);
						throw;
					}
				}
				else
				{
					return SqlHelper.ExecuteReader(SqlContext.Current, CommandType.Text, sb.Script.ToString(), sb.Script.Parameters.ToArray());
				}
			}
		}

		/// <exception cref="ArgumentNullException">Parameter tableName must not be null.</exception>
		public static IDataReader List(string tableName, params SortingElement[] sorting)
		{
			return List(tableName, Int32.MaxValue, sorting);
		}

		/// <exception cref="ArgumentNullException">Parameter tableConfig must not be null.</exception>
		public static IDataReader List(TableConfig tableConfig, int maxCount, params SortingElement[] sorting)
		{
			if (tableConfig == null) throw new ArgumentNullException("tableConfig");

			return List(tableConfig, maxCount, null, new SortingElementCollection(sorting));
		}

		/// <exception cref="ArgumentNullException">Parameter tableConfig must not be null.</exception>
		public static IDataReader List(TableConfig tableConfig, params SortingElement[] sorting)
		{
			return List(tableConfig, Int32.MaxValue, sorting);
		}

		/// <exception cref="ArgumentNullException">Parameter tableName must not be null.</exception>
		public static IDataReader List(string tableName, int maxCount)
		{
			if (tableName == null) throw new ArgumentNullException("tableName");

			return List(tableName, maxCount, new FilterElementCollection(), new SortingElementCollection());
		}

		/// <exception cref="ArgumentNullException">Parameter tableName must not be null.</exception>
		public static IDataReader List(string tableName)
		{
			return List(tableName, Int32.MaxValue);
		}

		/// <exception cref="ArgumentNullException">Parameter tableConfig must not be null.</exception>
		public static IDataReader List(TableConfig tableConfig, int maxCount)
		{
			if (tableConfig == null) throw new ArgumentNullException("tableConfig");

			return List(tableConfig, maxCount, new FilterElementCollection(), new SortingElementCollection());
		}

		/// <exception cref="ArgumentNullException">Parameter tableConfig must not be null.</exception>
		public static IDataReader List(TableConfig tableConfig)
		{
			return List(tableConfig, Int32.MaxValue);
		}

		/// <exception cref="ArgumentNullException">Parameter tableName must not be null.</exception>
		public static IDataReader List(string tableName, int maxCount, FilterElementCollection filters, SortingElementCollection sorting)
		{
			if (tableName == null) throw new ArgumentNullException("tableName");

			using (SelectCommandBuilder sb = new SelectCommandBuilder(tableName, filters, sorting))
			{
				sb.MaxCount = maxCount;			// limit row numbers

				sb.Build();

				if (UseSpOptimization)
				{
					string tempSpName = GetTempSpListName(sb);
					CheckTempSp(tempSpName, sb.Script.GetCreateSpScript(tempSpName));
					try
					{
						return SqlHelper.ExecuteReader(SqlContext.Current, CommandType.StoredProcedure, tempSpName, sb.Script.Parameters.ToArray());
					}
					catch
					{
						RemoveTempSp(tempSpName);
						throw;
					}
				}
				else
				{
					return SqlHelper.ExecuteReader(SqlContext.Current, CommandType.Text, sb.Script.ToString(), sb.Script.Parameters.ToArray());
				}
			}
		}

		/// <exception cref="ArgumentNullException">Parameter tableName must not be null.</exception>
		public static IDataReader List(string tableName, FilterElementCollection filters, SortingElementCollection sorting)
		{
			return List(tableName, Int32.MaxValue, filters, sorting);
		}

		/// <exception cref="ArgumentNullException">Parameter tableConfig must not be null.</exception>
		public static IDataReader List(TableConfig tableConfig, int maxCount, FilterElementCollection filters, SortingElementCollection sorting)
		{
			if (tableConfig == null) throw new ArgumentNullException("tableConfig");

			using (SelectCommandBuilder sb = new SelectCommandBuilder(tableConfig, filters, sorting))
			{
				sb.MaxCount = maxCount;			// limit row numbers

				sb.Build();

				if (UseSpOptimization)
				{
					string tempSpName = GetTempSpListName(sb);
					CheckTempSp(tempSpName, sb.Script.GetCreateSpScript(tempSpName));
					try
					{
						return SqlHelper.ExecuteReader(SqlContext.Current, CommandType.StoredProcedure, tempSpName, sb.Script.Parameters.ToArray());
					}
					catch
					{
						RemoveTempSp(tempSpName);
						throw;
					}
				}
				else
				{
					return SqlHelper.ExecuteReader(SqlContext.Current, CommandType.Text, sb.Script.ToString(), sb.Script.Parameters.ToArray());
				}
			}
		}

		/// <exception cref="ArgumentNullException">Parameter tableConfig must not be null.</exception>
		public static IDataReader List(TableConfig tableConfig, FilterElementCollection filters, SortingElementCollection sorting)
		{
			return List(tableConfig, Int32.MaxValue, filters, sorting);
		}

		/// <exception cref="ArgumentNullException">Parameter tableName must not be null.</exception>
		public static IDataReader List(string tableName, int maxCount, params FilterElement[] filters)
		{
			if (tableName == null) throw new ArgumentNullException("tableName");

			return List(tableName, maxCount, new FilterElementCollection(filters), new SortingElementCollection());
		}

		/// <exception cref="ArgumentNullException">Parameter tableName must not be null.</exception>
		public static IDataReader List(string tableName, params FilterElement[] filters)
		{
			return List(tableName, Int32.MaxValue, filters);
		}

		/// <exception cref="ArgumentNullException">Parameter tableConfig must not be null.</exception>
		public static IDataReader List(TableConfig tableConfig, int maxCount, params FilterElement[] filters)
		{
			if (tableConfig == null) throw new ArgumentNullException("tableConfig");

			return List(tableConfig, maxCount, new FilterElementCollection(filters), new SortingElementCollection());
		}

		/// <exception cref="ArgumentNullException">Parameter tableConfig must not be null.</exception>
		public static IDataReader List(TableConfig tableConfig, params FilterElement[] filters)
		{
			return List(tableConfig, Int32.MaxValue, filters);
		}
		#endregion
		#endregion

		#region GetDataTable()
		/// <exception cref="ArgumentNullException">Parameter tableName must not be null.</exception>
		public static DataTable GetDataTable(string tableName)
		{
			if (tableName == null) throw new ArgumentNullException("tableName");
			// Closing brackets are doubled so that the name stays inside one bracketed identifier.
			// For example, a]b becomes [a]]b].
			DataSet ds = SqlHelper.ExecuteDataset(SqlContext.Current, CommandType.Text, "SELECT * FROM [" + tableName.Replace("]", "]]") + "]");
			return ds.Tables[0];
		}

		/// <exception cref="ArgumentNullException">Parameter tableConfig must not be null.</exception>
		public static DataTable GetDataTable(TableConfig tableConfig)
		{
			if (tableConfig == null) throw new ArgumentNullException("tableConfig");

			return GetDataTable(tableConfig, new FilterElement[] { });
		}

		/// <exception cref="ArgumentNullException">Parameter tableName must not be null.</exception>
		public static DataTable GetDataTable(string tableName, params FilterElement[] filters)
		{
			if (tableName == null) throw new ArgumentNullException("tableName");

			using (SelectCommandBuilder sb = new SelectCommandBuilder(tableName, new FilterElementCollection(filters), new SortingElementCollection()))
			{
				sb.Build();

				if (UseSpOptimization)
				{
					string tempSpName = GetTempSpListName(sb);
					CheckTempSp(tempSpName, sb.Script.GetCreateSpScript(tempSpName));
					try
					{
						DataSet ds = SqlHelper.ExecuteDataset(SqlContext.Current, CommandType.StoredProcedure, tempSpName, sb.Script.Parameters.ToArray());
						return ds.Tables[0];
					}
					catch
					{
						RemoveTempSp(tempSpName);
						throw;
					}
				}
				else
				{
					DataSet ds = SqlHelper.ExecuteDataset(SqlContext.Current, CommandType.Text, sb.Script.ToString(), sb.Script.Parameters.ToArray());
					return ds.Tables[0];
				}
			}
		}

		/// <exception cref="ArgumentNullException">Parameter tableConfig must not be null.</exception>
		public static DataTable GetDataTable(TableConfig tableConfig, params FilterElement[] filters)
		{
			if (tableConfig == null) throw new ArgumentNullException("tableConfig");

			using (SelectCommandBuilder sb = new SelectCommandBuilder(tableConfig, new FilterElementCollection(filters), new SortingElementCollection()))
			{
				sb.Build();

				if (UseSpOptimization)
				{
					string tempSpName = GetTempSpListName(sb);
					CheckTempSp(tempSpName, sb.Script.GetCreateSpScript(tempSpName));
					try
					{
						DataSet ds = SqlHelper.ExecuteDataset(SqlContext.Current, CommandType.StoredProcedure, tempSpName, sb.Script.Parameters.ToArray());
						return ds.Tables[0];
					}
					catch
					{
						RemoveTempSp(tempSpName);
						throw;
					}
				}
				else
				{
					DataSet ds = SqlHelper.ExecuteDataset(SqlContext.Current, CommandType.Text, sb.Script.ToString(), sb.Script.Parameters.ToArray());
					return ds.Tables[0];
				}
			}
		}
		#endregion

		#region Select()
		/// <exception cref="ArgumentNullException">Parameter tableName must not be null.</exception>
		/// <exception cref="ArgumentNullException">Parameter keyName must not be null.</exception>
		public static IDataReader Select(string tableName, string keyName, int key)
		{
			if (tableName == null) throw new ArgumentNullException("tableName");
			if (keyName == null) throw new ArgumentNullException("keyName");

			// The procedure name is built by convention. For table "Users" and key "UserId", this
			// calls mc_UsersSelect with parameter @UserId.
			return SqlHelper.ExecuteReader(SqlContext.Current, CommandType.StoredProcedure,
				"mc_" + tableName + "Select", SqlHelper.SqlParameter('@' + keyName, SqlDbType.Int, key));
		}

		/// <exception cref="ArgumentNullException">Parameter tableName must not be null.</exception>
		/// <exception cref="ArgumentNullException">Parameter keyName must not be null.</exception>
		/// <exception cref="ArgumentNullException">Parameter key must not be null.</exception>
		public static IDataReader Select(string tableName, string keyName, SqlDbType dbType, object key)
		{
			if (tableName == null) throw new ArgumentNullException("tableName");
			if (keyName == null) throw new ArgumentNullException("keyName");
			if (key == null) throw new ArgumentNullException("key");

			return SqlHelper.ExecuteReader(SqlContext.Current, CommandType.StoredProcedure,
				"mc_" + tableName + "Select", SqlHelper.SqlParameter('@' + keyName, dbType, key));
		}
		#endregion

		#region Update()
		#region old update methods
		/// <exception cref="ArgumentNullException">Parameter tableName must not be null.</exception>
		/// <exception cref="ArgumentNullException">Parameter parameters must not be null.</exception>
		public static void Update(string tableName, params SqlParameter[] parameters)
		{
			if (tableName == null) throw new ArgumentNullException("tableName");
			if (parameters == null) throw new ArgumentNullException("parameters");

			SqlHelper.ExecuteNonQuery(SqlContext.Current, CommandType.StoredProcedure,
				"mc_" + tableName + "Update", parameters);
		}
		#endregion

		/// <exception cref="ArgumentNullException">Parameter config must not be null.</exception>
		/// <exception cref="ArgumentNullException">Parameter values must not be null.</exception>
		public static void Update(TableConfig config, Dictionary<string, object> values)
		{
			if (config == null) throw new ArgumentNullException("config");
			if (values == null) throw new ArgumentNullException("values");

			using (UpdateCommandBuilder sb = new UpdateCommandBuilder(config))
			{
				sb.Build(values);

				if (UseSpOptimization)
				{
					string tempSpName = GetTempSpUpdateName(sb);
					CheckTempSp(tempSpName, sb.Script.GetCreateSpScript(tempSpName));
					try
					{
						SqlHelper.ExecuteNonQuery(SqlContext.Current, CommandType.StoredProcedure, tempSpName, sb.Script.Parameters.ToArray());
					}
					catch
					{
						RemoveTempSp(tempSpName);
						throw;
					}
				}
				else
				{
					SqlHelper.ExecuteNonQuery(SqlContext.Current, CommandType.Text, sb.Script.ToString(), sb.Script.Parameters.ToArray());
				}
			}
		}
		#endregion

		#region Insert()
		#region old insert methods
		/// <exception cref="ArgumentNullException">Parameter tableName must not be null.</exception>
		/// <exception cref="ArgumentNullException">Parameter keyName must not be null.</exception>
		/// <exception cref="ArgumentNullException">Parameter parameters must not be null.</exception>
		public static PrimaryKeyId Insert(string tableName, string keyName, params SqlParameter[] parameters)
		{
			if (tableName == null) throw new ArgumentNullException("tableName");
			if (keyName == null) throw new ArgumentNullException("keyName");
			if (parameters == null) throw new ArgumentNullException("parameters");

			SqlParameter key = FindParam('@' + keyName, parameters);

			// A uniqueidentifier key that is passed as DBNull gets a new Guid on the client side.
			// An int key is switched to output so that the procedure can return the generated
			// value. Any key type other than Guid ends up cast to int below.
			if (key.SqlDbType == SqlDbType.UniqueIdentifier && key.Value == DBNull.Value)
				key.Value = Guid.NewGuid();
			else if (key.SqlDbType == SqlDbType.Int)
				key.Direction = ParameterDirection.Output;

			SqlHelper.ExecuteNonQuery(SqlContext.Current, CommandType.StoredProcedure,
				"mc_" + tableName + "Insert", parameters);

			// The Guid or int is converted implicitly into PrimaryKeyId.
			if (key.SqlDbType == SqlDbType.UniqueIdentifier) return (Guid) key.Value;
			else return (int)key.Value;
		}

		/// <exception cref="ArgumentNullException">Parameter tableName must not be null.</exception>
		/// <exception cref="ArgumentNullException">Parameter parameters must not be null.</exception>
		public static void Insert(string tableName, params SqlParameter[] parameters)
		{
			if (tableName == null) throw new ArgumentNullException("tableName");
			if (parameters == null) throw new ArgumentNullException("parameters");

			SqlHelper.ExecuteNonQuery(SqlContext.Current, CommandType.StoredProcedure,
				"mc_" + tableName + "Insert", parameters);
		}
		#endregion

		/// <exception cref="ArgumentNullException">Parameter config must not be null.</exception>
		/// <exception cref="ArgumentNullException">Parameter values must not be null.</exception>
		public static PrimaryKeyId Insert(TableConfig config, Dictionary<string, object> values)
		{
			if (config == null) throw new ArgumentNullException("config");
			if (values == null) throw new ArgumentNullException("values");

			using (InsertCommandBuilder sb = new InsertCommandBuilder(config))
			{
				//add primary key with value to input parameters
				Column primaryKey = config.Primary.PrimaryKey;
				// Only uniqueidentifier keys are filled in here. Other key types are left for the
				// builder and the database to supply.
				if (primaryKey != null)
				{
					//if primary key type is uniqueidentifier and input value is null then get new guid
					if (primaryKey.SqlDbType == SqlDbType.UniqueIdentifier)
					{
						// This changes the caller's dictionary. A key that is present but null,
						// and a key that is missing, both get a fresh Guid. A non-null value
						// supplied by the caller is kept.
						if (values.ContainsKey(primaryKey.Name) && values[primaryKey.Name] == null)
							values[primaryKey.Name] = Guid.NewGuid();

						if (!values.ContainsKey(primaryKey.Name))
							values.Add(primaryKey.Name, Guid.NewGuid());
					}
				}
				
				sb.Build(values);

				if (UseSpOptimization)
				{
					string tempSpName = GetTempSpInsertName(sb);
					CheckTempSp(tempSpName, sb.Script.GetCreateSpScript(tempSpName));
					try
					{
						SqlHelper.ExecuteNonQuery(SqlContext.Current, CommandType.StoredProcedure, tempSpName, sb.Script.Parameters.ToArray());
					}
					catch
					{
						RemoveTempSp(tempSpName);
						throw;
					}
				}
				else
				{
					SqlHelper.ExecuteNonQuery(SqlContext.Current, CommandType.Text, sb.Script.ToString(), sb.Script.Parameters.ToArray());
				}

				// The builder reports the key after execution, and this throws if it has no value.
				return sb.PrimaryKeyId.Value;
			}
		}
		#endregion

		#region Delete()
		#region old delete methods
		/// <exception cref="ArgumentNullException">Parameter tableName must not be null.</exception>
		/// <exception cref="ArgumentNullException">Parameter keyName must not be null.</exception>
		public static void Delete(string tableName, string keyName, PrimaryKeyId key)
		{
			if (tableName == null) throw new ArgumentNullException("tableName");
			if (keyName == null) throw new ArgumentNullException("keyName");

			// The SQL type is chosen from the key's inner type: Guid maps to uniqueidentifier, and
			// anything else maps to int.
			SqlHelper.ExecuteNonQuery(SqlContext.Current, CommandType.StoredProcedure,
				"mc_" + tableName + "Delete", SqlHelper.SqlParameter('@' + keyName, key.InnerType == PrimaryKeyId.ValueType.Guid ? SqlDbType.UniqueIdentifier : SqlDbType.Int, key));
		}

		/// <exception cref="ArgumentNullException">Parameter tableName must not be null.</exception>
		/// <exception cref="ArgumentNullException">Parameter keyName must not be null.</exception>
		/// <exception cref="ArgumentNullException">Parameter key must not be null.</exception>
		public static void Delete(string tableName, string keyName, SqlDbType dbType, object key)
		{
			if (tableName == null) throw new ArgumentNullException("tableName");
			if (keyName == null) throw new ArgumentNullException("keyName");
			if (key == null) throw new ArgumentNullException("key");

			SqlHelper.ExecuteNonQuery(SqlContext.Current, CommandType.StoredProcedure,
				"mc_" + tableName + "Delete", SqlHelper.SqlParameter('@' + keyName, dbType, key));
		}
		#endregion

		/// <exception cref="ArgumentNullException">Parameter config must not be null.</exception>
		/// <exception cref="ArgumentNullException">Parameter values must not be null.</exception>
		public static void Delete(TableConfig config, Dictionary<string, object> values)
		{
			if (config == null) throw new ArgumentNullException("config");
			if (values == null) throw new ArgumentNullException("values");

			using (DeleteCommandBuilder sb = new DeleteCommandBuilder(config))
			{
				sb.Build(values);

				if (UseSpOptimization)
				{
					string tempSpName = GetTempSpDeleteName(sb);
					CheckTempSp(tempSpName, sb.Script.GetCreateSpScript(tempSpName));
					try
					{
						SqlHelper.ExecuteNonQuery(SqlContext.Current, CommandType.StoredProcedure, tempSpName, sb.Script.Parameters.ToArray());
					}
					catch
					{
						RemoveTempSp(tempSpName);
						throw;
					}
				}
				else
				{
					SqlHelper.ExecuteNonQuery(SqlContext.Current, CommandType.Text, sb.Script.ToString(), sb.Script.Parameters.ToArray());
				}
			}
		}
		#endregion

		/// <exception cref="ArgumentNullException">Parameter tableName must not be null.</exception>
		public static int GetTotalCount(string tableName, params FilterElement[] filters)
		{
			if (tableName == null) throw new ArgumentNullException("tableName");

			using (SelectCommandBuilder sb = new SelectCommandBuilder(tableName, new FilterElementCollection(filters), null))
			{
				// COUNT(*) replaces the column list, so the script returns one scalar, which is
				// cast to int below.
				sb.CustomSelectedField = "COUNT(*)";
				sb.Build();

				if (UseSpOptimization)
				{
					string tempSpName = GetTempSpListName(sb);
					CheckTempSp(tempSpName, sb.Script.GetCreateSpScript(tempSpName));
					try
					{
						return (int)SqlHelper.ExecuteScalar(SqlContext.Current, CommandType.StoredProcedure, tempSpName, sb.Script.Parameters.ToArray());
					}
					catch
					{
						RemoveTempSp(tempSpName);
						throw;
					}
				}
				else
				{
					return (int)SqlHelper.ExecuteScalar(SqlContext.Current, CommandType.Text, sb.Script.ToString(), sb.Script.Parameters.ToArray());					
				}
			}
		}

		#region Public properties
		public static bool UseSpOptimization
		{
			get
			{
				// The configured value is cached only when the section exists. If the section is
				// missing, the result is false and the configuration is read again on every call.
				if (_useSpOptimization == null)
				{
					MetaObjectSection section = (MetaObjectSection)ConfigurationManager.GetSection("mediachase.velbero.data/metaObject");

					if (section != null)
					{
						_useSpOptimization = section.UseSpOptimization;
						return _useSpOptimization.Value;
					}
					else
						return false;
				}

				return _useSpOptimization.Value;
			}
			set
			{
				// Setting a value overrides the configuration for the whole process, and it is
				// used by every connection.
				_useSpOptimization = value;
			}
		}

		public static int TempSpExpiration
		{
			get
			{
				// As with UseSpOptimization, the default is not cached when the section is
				// missing.
				if (_spItemExpiration == null)
				{
					MetaObjectSection section = (MetaObjectSection)ConfigurationManager.GetSection("mediachase.velbero.data/metaObject");

					if (section != null)
					{
						_spItemExpiration = section.SpItemExpiration;
						return _spItemExpiration.Value;
					}
					else
						return 10080;
				}

				return _spItemExpiration.Value;
			}
			set
			{
				_spItemExpiration = value;
			}
		}

		/// <summary>
		/// This turns the expiry in minutes into a cutoff point in the past. For example, with
		/// 10080 at 12:00 on a given day, the cutoff is 12:00 seven days earlier. A zero or
		/// negative expiry gives the earliest SQL datetime as the cutoff, so nothing expires.
		/// </summary>
		static DateTime GetTempSpExpirationDate()
		{
			if (TempSpExpiration > 0)
				return DateTime.Now.AddMinutes( -1 * TempSpExpiration);
			else
				return System.Data.SqlTypes.SqlDateTime.MinValue.Value;
		}
		#endregion

		#region GetTempSpName
		/// <exception cref="ArgumentNullException">
		/// Parameter sb must not be null.<br/> 
		/// </exception>
		public static string GetTempSpInsertName(InsertCommandBuilder sb)
		{
			if (sb == null) throw new ArgumentNullException("sb");

			// The name combines the operation, the primary table name and the script's hash code
			// in lowercase hex. For example, for table Orders and hash 255 it is
			// tempsp_Insert_Orders_ff. A negative hash is formatted as its two's-complement bits,
			// so -1 gives ffffffff. Two scripts that differ but have an equal hash would get the
			// same name.
			return String.Format(CultureInfo.InvariantCulture, "tempsp_Insert_{0}_{1}", sb.TableConfig.Primary.Name, sb.Script.GetHashCode().ToString("x"));
		}

		/// <exception cref="ArgumentNullException">
		/// Parameter sb must not be null.<br/> 
		/// </exception>
		public static string GetTempSpUpdateName(UpdateCommandBuilder sb)
		{
			if (sb == null) throw new ArgumentNullException("sb");

			return String.Format(CultureInfo.InvariantCulture, "tempsp_Update_{0}_{1}", sb.TableConfig.Primary.Name, sb.Script.GetHashCode().ToString("x"));
		}

		/// <exception cref="ArgumentNullException">
		/// Parameter sb must not be null.<br/> 
		/// </exception>
		public static string GetTempSpDeleteName(DeleteCommandBuilder sb)
		{
			if (sb == null) throw new ArgumentNullException("sb");

			return String.Format(CultureInfo.InvariantCulture, "tempsp_Delete_{0}_{1}", sb.TableConfig.Primary.Name, sb.Script.GetHashCode().ToString("x"));
		}

		/// <exception cref="ArgumentNullException">
		/// Parameter sb must not be null.<br/> 
		/// </exception>
		public static string GetTempSpListName(SelectCommandBuilder sb)
		{
			if (sb == null) throw new ArgumentNullException("sb");

			return String.Format(CultureInfo.InvariantCulture, "tempsp_List_{0}_{1}", sb.TableConfig.Primary.Name, sb.Script.GetHashCode().ToString("x"));
		}

		/// <exception cref="ArgumentNullException">
		/// Parameter primaryTableName must not be null.<br/> 
		/// </exception>
		public static string GetTempSpListName(string primaryTableName, int scriptHashCode)
		{
			if (primaryTableName == null) throw new ArgumentNullException("primaryTableName");

			// This must produce exactly the same format as the builder-based overload so that both
			// resolve to the same procedure.
			return String.Format(CultureInfo.InvariantCulture, "tempsp_List_{0}_{1}", primaryTableName, scriptHashCode.ToString("x"));
		}
		#endregion

		#region CheckTempSp()
		/// <summary>
		/// Makes sure a temporary procedure with the given name exists, and creates it from the
		/// script if it does not. Returns true when the name was already known, and false when the
		/// procedure was created by this call.
		/// </summary>
		public static bool CheckTempSp(string tempSpName, string tempSpCreateScript)
		{
			// This runs on the first use for each connection string. Expired procedures are
			// removed first, and then the surviving names are loaded from the database, so that
			// existing procedures are not created again.
			if (InnerCache == null)
			{
				CleanUpTempSp();

				// The type lock is the same one that CleanUpTempSp takes, so a load and a cleanup
				// never run at the same time in this process. The null check is repeated inside
				// the lock so that only one thread loads the names.
				lock (typeof(DataHelper))
				{
					if (InnerCache == null)
					{
						// The new table is filled before it is published, so another thread never
						// sees it partly loaded.
						Hashtable loaded = Hashtable.Synchronized(new Hashtable());
						using (IDataReader reader = SqlHelper.ExecuteReader(SqlContext.Current, CommandType.StoredProcedure, "mc_tempsp_List"))
						{
							while (reader.Read())
							{
								loaded.Add((string)reader["name"], null);
							}
						}
						InnerCache = loaded;
					}
				}
			}

			// This lookup without a lock is the fast path. The check is repeated under the lock so
			// that two threads never run the same create script.
			if (InnerCache.ContainsKey(tempSpName))
				return true;

			lock (InnerCache.SyncRoot)
			{
				if (InnerCache.ContainsKey(tempSpName))
					return true;

				SqlHelper.ExecuteScript(SqlContext.Current, tempSpCreateScript);

				// The procedure may be created inside an ambient transaction. If that transaction
				// rolls back, the procedure is gone, so the callback removes the name again.
				if (SqlContext.Current.TransactionScope != null)
					SqlContext.Current.TransactionScope.AddCallback(OnTransactionCompleted, tempSpName);
				// The name is added only after the script succeeds. If the create script throws,
				// nothing is cached and the next call tries again.
				InnerCache.Add(tempSpName, null);
			}

			return false;
		}

		/// <summary>
		/// This removes the name only from this process's cache for the current connection. The
		/// procedure itself stays in the database.
		/// </summary>
		public static void RemoveTempSp(string tempSpName)
		{
			lock (InnerCache.SyncRoot)
			{
				InnerCache.Remove(tempSpName);
			}
		}
		#endregion

		#region CleanUpTempSp()
		public static void CleanUpTempSp()
		{
			CleanUpTempSp(GetTempSpExpirationDate());
		}

		/// <summary>
		/// Passes the cutoff to mc_tempsp_Remove under the same type lock that guards the first
		/// load in CheckTempSp.
		/// </summary>
		public static void CleanUpTempSp(DateTime expirationDate)
		{
			lock (typeof(DataHelper))
			{
				SqlHelper.ExecuteNonQuery(SqlContext.Current, CommandType.StoredProcedure,
					"mc_tempsp_Remove", new SqlParameter("@ExpirationDate", expirationDate));
			}
		}
		#endregion

		#region OnTransactionCompleted()
		/// <summary>
		/// Transaction callback registered by CheckTempSp. After a rollback it forgets the
		/// procedure name so that the procedure is created again next time. After a commit the name
		/// stays cached.
		/// </summary>
		static void OnTransactionCompleted(bool isSuccessful, object tempSpName)
		{
			if (!isSuccessful)
			{
				lock (InnerCache.SyncRoot)
				{
					InnerCache.Remove((string)tempSpName);
				}
			}
		}
		#endregion
	}
}
