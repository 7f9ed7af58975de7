using System;
using System.Data;
using System.Data.SqlClient;

namespace Mediachase.Velbero.Data.Sql
{
	/// <summary>
	/// Calls the SQL Server catalog procedures that describe the tables, columns and keys of the
	/// connection's current database.
	/// </summary>
	public static class SystemStoredProcedure
	{
		/// <summary>
		/// Lists the tables and views (sp_tables).
		/// </summary>
		/// <returns></returns>
		public static SqlDataReader ExecuteSpTables()
		{
			return SqlHelper.ExecuteReader(SqlContext.Current, CommandType.StoredProcedure, "sp_tables");
		}

		/// <summary>
		/// Lists the columns of the table (sp_columns).
		/// </summary>
		/// <param name="tableName">Name of the table.</param>
		/// <returns></returns>
		public static SqlDataReader ExecuteSpColumns(string tableName)
		{
			return SqlHelper.ExecuteReader(SqlContext.Current, CommandType.StoredProcedure, "sp_columns",
				SqlHelper.SqlParameter("@table_name", SqlDbType.NVarChar, 384, tableName));
		}

		/// <summary>
		/// Lists the primary key columns of the table (sp_pkeys).
		/// </summary>
		/// <param name="tableName">Name of the table.</param>
		/// <returns></returns>
		public static SqlDataReader ExecuteSpPKeys(string tableName)
		{
			return SqlHelper.ExecuteReader(SqlContext.Current, CommandType.StoredProcedure, "sp_pkeys",
				SqlHelper.SqlParameter("@table_name", SqlDbType.NVarChar, 128, tableName));
		}

		/// <summary>
		/// Lists the foreign key columns (sp_fkeys) from the primary table to the foreign table;
		/// a null name matches any table.
		/// </summary>
		/// <param name="pkTableName">Name of the primary key table.</param>
		/// <param name="fkTableName">Name of the foreign key table.</param>
		/// <returns></returns>
		public static SqlDataReader ExecuteSpFKeys(string pkTableName, string fkTableName)
		{
			return SqlHelper.ExecuteReader(SqlContext.Current, CommandType.StoredProcedure, "sp_fkeys",
				SqlHelper.SqlParameter("@pktable_name", SqlDbType.NVarChar, 128, pkTableName),
				SqlHelper.SqlParameter("@fktable_name", SqlDbType.NVarChar, 128, fkTableName));
		}
	}
}
