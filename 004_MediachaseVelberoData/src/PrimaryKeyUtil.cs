using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Mediachase.Velbero.Data.Meta.Management;
using Mediachase.Velbero.Data.Sql;
using Mediachase.Velbero.Data.Sql.Management;

namespace Mediachase.Velbero.Data
{
	public static class PrimaryKeyUtil
	{
		/// <summary>
		/// Converts the meta class PK.
		/// </summary>
		/// <param name="metaClassName">Name of the meta class.</param>
		/// <param name="pkType">Type of the pk.</param>
		public static void ConvertMetaClassPK(string metaClassName, PrimaryKeyId.ValueType pkType)
		{
			MetaClass mc = DataContext.Current.MetaModel.MetaClasses[metaClassName];
			ConvertMetaClassPK(mc, pkType);
		}

		/// <summary>
		/// Converts the meta class PK.
		/// </summary>
		/// <param name="mc">The mc.</param>
		/// <param name="pkType">Type of the pk.</param>
		public static void ConvertMetaClassPK(MetaClass mc, PrimaryKeyId.ValueType pkType)
		{
			// No work when the class already has the requested key type, so calling this twice
			// leaves the schema unchanged.
			if (mc.PrimaryKeyType == pkType)
				return;

			// Get old references
			List<Sql.Management.Relationship> relations = new List<Sql.Management.Relationship>();
			// For change type
			List<MetaClass> mcList = new List<MetaClass>();
			mcList.Add(mc);

			TableConfig tableConfig = mc.GetTableConfig();

			// PrimaryKeys
			Column pkOld = tableConfig.Primary.PrimaryKey;
			// Guid keys become uniqueidentifier of length 16 with a newid() default; integer keys
			// become a 4-byte identity with no default, so the database fills the temporary column
			// for existing rows.
			SqlDbType tmpSqlDbType = (pkType == PrimaryKeyId.ValueType.Guid) ? SqlDbType.UniqueIdentifier : SqlDbType.Int;
			int tmpLength = (pkType == PrimaryKeyId.ValueType.Guid) ? 16 : 4;
			bool tmpIdentity = (pkType == PrimaryKeyId.ValueType.Integer);
			string tmpDefValue = (pkType == PrimaryKeyId.ValueType.Guid) ? "newid()" : String.Empty;

			// Create tmp column
			Column pkTmp = new Column(GetTmpPrimaryKeyName(pkOld.Name), tmpSqlDbType, false, tmpLength, tmpDefValue,
				tmpIdentity, false);

			Table table = tableConfig.Primary;
			// All schema and metadata steps run inside one edit scope and are persisted only by
			// SaveChanges at the end.
			using (MetaClassManagerEditScope scope = DataContext.Current.MetaModel.BeginEdit())
			{
				// Add tmp column
				table.AddColumn(pkTmp);

				// Create new sp
				Database.ExecuteTableSPCreateScript(tableConfig);

				// Find Realtions from this table
				foreach (Sql.Management.Relationship rel in FindRelationByTableColumn(tableConfig.Primary, tableConfig.Primary.PrimaryKey))
				{
					// Drop Relationship
					// Drop Foreign Key
					// Convert column in "Referenced" table
					// Convert column in "Referenced" metafield table
					// recreate new foreign key reference
					MetaClass refMc = ConvertByRealtionship(rel);
					// A relation whose foreign table belongs to no meta class still has its column
					// converted but adds nothing to the list of classes whose procedures are
					// regenerated.
					if (refMc != null)
					{
						mcList.Add(refMc);
					}

					relations.Add(rel);
				}

				// Drop old column
				tableConfig.Primary.DropColumn(pkOld);

				// Convert pkTMP => pkOld
				RenameColumn(tableConfig.Primary.Name, table.Name, pkTmp.Name, pkOld.Name);

				// Refresh Columns
				tableConfig.Primary.RefreshColumns();
				table.RefreshColumns();

				// Set Primary Key
				SetColumnAsPrimaryKey(tableConfig.Primary.Name, pkOld.Name);

				// Restore Relations
				foreach (Sql.Management.Relationship rel in relations)
				{
					// Relations are rebuilt only after the renamed key is made primary again,
					// because the foreign key must reference a primary key. Only the first foreign
					// key column is used, so composite relations come back as single-column ones.
					SqlContext.Current.Database.CreateRelation(SqlContext.Current.GetTable(rel.PrimaryKeyTable), SqlContext.Current.GetTable(rel.ForeignKeyTable),
						rel.ForeignKeyColumns[0], rel.CascadeDelete);
				}

				// Change for all MetaClasses SP data
				foreach (MetaClass rmc in mcList)
				{
					// Procedures are regenerated for the converted class and every referencing
					// class, since their parameter types changed with the columns.
					Database.ExecuteTableSPCreateScript(rmc.GetTableConfig());
				}

				// Change for MetaClass Fields
				MetaField f = GetPrimaryKeyMetaField(mc);
				// Only Guid and Integer set a type name; any other value leaves the field's
				// metadata type unchanged.
				switch (pkType)
				{
					case PrimaryKeyId.ValueType.Guid:
						f.TypeName = "Guid";
						break;
					case PrimaryKeyId.ValueType.Integer:
						f.TypeName = "Integer";
						break;
				}

				scope.SaveChanges();
			}
		}

		private static Relationship ConvertReference(MetaField reference)
		{
			Relationship oldRelation = null;

			TableConfig tc = reference.Owner.GetTableConfig();
			Table dstTable = DataContext.Current.SqlContext.GetTable(reference.DataSource.Table);

			// The temporary foreign key goes into the last extended table when the class has one,
			// otherwise into the primary table.
			Table actTable = (tc.Extended.Count == 0) ? tc.Primary : tc.Extended[tc.Extended.Count - 1];

			// Tabla in Referenced MetaClass
			TableConfig rtc = reference.ReferenceToMetaClass.GetTableConfig();
			string tmpPrimaryKeyName = GetTmpPrimaryKeyName(rtc.Primary.PrimaryKey.Name);
			Table rTable = rtc.Primary;
			Column rColumnPrimary = rTable.Columns[tmpPrimaryKeyName];
			Column dColumn = dstTable.Columns[reference.DataSource.Columns[0]];

			// new Tmp ForeignKey
			Column dColumnTmp = new Column(dColumn.Name + "_tmp", rColumnPrimary.SqlDbType, dColumn.IsNullable,
				rColumnPrimary.Length, dColumn.DefaultValue, false, false);

			// DropFK referenced_table => refenced metaclass
			foreach (Sql.Management.Relationship rel in FindRelationByTableColumn(rtc.Primary, rtc.Primary.PrimaryKey))
			{
				// Only the first relation from the referenced primary key is dropped and returned;
				// any others stay in place.
				oldRelation = rel;
				DataContext.Current.SqlContext.Database.DropRelation(oldRelation);
				break;
			}

			// Create new column (cannot identity)
			actTable.AddColumn(dColumnTmp);

			// Change for MetaClass SP data
			Database.ExecuteTableSPCreateScript(tc);

			// Update connections
			StringBuilder sb = new StringBuilder();
			// Fills the new-type foreign key from the referenced table's temporary key, matched
			// through the old key values, so that temporary column must already exist.
			sb.AppendFormat("UPDATE [{0}] SET [{0}].[{2}] = [{1}].[{3}] ", actTable.Name, rTable.Name, dColumnTmp.Name, rColumnPrimary.Name);
			sb.AppendFormat("FROM [{0}] INNER JOIN [{1}] ON ([{1}].[{2}] = [{0}].[{3}])", rTable.Name, dstTable.Name, dColumn.Name, rTable.PrimaryKey.Name);

			SqlHelper.ExecuteNonQuery(SqlContext.Current, CommandType.Text, sb.ToString());

			// search index for dColumn(delete)
			TableIndex dColumnIndex = FindIndexByColumn(dstTable.Name, dColumn.Name);

			// Remove index frm dColumn
			if (dColumnIndex != null && !dColumnIndex.IsPrimaryKeyIndex)
				dColumnIndex.DropIndex();

			// Drop old column
			dstTable.DropColumn(dColumn);

			// rename tmp column to old name
			RenameColumn(dstTable.Name, actTable.Name, dColumnTmp.Name, dColumn.Name);

			// refresh columns
			dstTable.RefreshColumns();
			actTable.RefreshColumns();

			// The index is recreated after the rename, so it again covers the column under its old
			// name with the new type.
			if (dColumnIndex != null)
				dColumnIndex.CreateIndex();

			return oldRelation;
		}

		/// <summary>
		/// Moves one foreign key column to the new key type and returns the meta class owning the
		/// foreign table, or null when none owns it.
		/// </summary>
		private static MetaClass ConvertByRealtionship(Sql.Management.Relationship relation)
		{
			Table primaryTable = DataContext.Current.SqlContext.GetTable(relation.PrimaryKeyTable);
			Table foreignTable = DataContext.Current.SqlContext.GetTable(relation.ForeignKeyTable);

			Column primaryColl = primaryTable.Columns[relation.PrimaryKeyColumns[0]];
			// Depends on the caller having already added the temporary primary key column named by
			// GetTmpPrimaryKeyName.
			Column primaryCollTmp = primaryTable.Columns[GetTmpPrimaryKeyName(primaryColl.Name)];
			Column foreignColl = foreignTable.Columns[relation.ForeignKeyColumns[0]];
			Column foreignCollTmp = new Column(foreignColl.Name + "_foreigntmp", primaryCollTmp.SqlDbType, foreignColl.IsNullable, primaryCollTmp.Length,
				foreignColl.DefaultValue, foreignColl.Identity, false, foreignColl.Precision,	foreignColl.Scale);

			MetaClass mc = GetMetaClassByDataSource(foreignTable.Name);

			// Drop Foreign Key
			DataContext.Current.SqlContext.Database.DropRelation(relation);

			// Create new column (cannot identity)
			foreignTable.AddColumn(foreignCollTmp);

			#region Update connections

			// Find Index and remove and refresh
			StringBuilder sb = new StringBuilder();
			// Copies old keys into the new-type column by joining on the old primary key, e.g. a
			// row whose foreign key held 7 gets the temporary key value of the primary row whose
			// key is 7. This must run while both old columns still exist.
			sb.AppendFormat("UPDATE [{0}] SET [{0}].[{2}] = [{1}].[{3}] ", foreignTable.Name, primaryTable.Name, foreignCollTmp.Name, primaryCollTmp.Name);
			sb.AppendFormat("FROM [{0}] INNER JOIN [{1}] ON ([{1}].[{2}] = [{0}].[{3}])", primaryTable.Name, foreignTable.Name, foreignColl.Name, primaryColl.Name);

			SqlHelper.ExecuteNonQuery(SqlContext.Current, CommandType.Text, sb.ToString());

			// search index for dColumn(delete)
			TableIndex dColumnIndex = FindIndexByColumn(foreignTable.Name, foreignColl.Name);

			// Remove index frm dColumn
			if (dColumnIndex != null && !dColumnIndex.IsPrimaryKeyIndex)
				dColumnIndex.DropIndex();

			// Drop old column
			foreignTable.DropColumn(foreignColl);

			// rename tmp column to old name
			RenameColumn(foreignTable.Name, foreignTable.Name, foreignCollTmp.Name, foreignColl.Name);

			// A foreign key that was also its table's primary key, as in a one-to-one extension
			// table, gets its primary key constraint back after the rename.
			if (foreignColl.IsPrimaryKey)
			{
				SetColumnAsPrimaryKey(foreignTable.Name, foreignColl.Name);
			}

			// Refresh Columns
			foreignTable.RefreshColumns();

			// The index is recreated only after the old column was dropped and the new one
			// renamed, so it lands on the converted column.
			if (dColumnIndex != null && !dColumnIndex.IsPrimaryKeyIndex)
				dColumnIndex.CreateIndex();

			#endregion

			return mc;
		}

		private static void SetColumnAsPrimaryKey(string tableName, string columnName)
		{
			StringBuilder sb = new StringBuilder();
			sb.Append(String.Format("ALTER TABLE {0} ", tableName));
			// The constraint is always named PK_ followed by the table name, so any other primary
			// key constraint on the table must already be gone.
			sb.Append(String.Format("ADD CONSTRAINT PK_{0} PRIMARY KEY CLUSTERED", tableName));
			sb.Append(String.Format("({0})", columnName));
			sb.Append(String.Format("WITH( STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]"));

			SqlHelper.ExecuteNonQuery(DataContext.Current.SqlContext, System.Data.CommandType.Text, sb.ToString());
		}

		private static MetaClass GetMetaClassByDataSource(string tableName)
		{
			MetaClass mc = null;

			foreach (MetaClass mci in DataContext.Current.MetaModel.MetaClasses)
			{
				// Matches a table against both the primary and extended tables of every class. The
				// inner break leaves only the extended-table loop, so a later class owning the
				// same table name would replace this match.
				if (mci.DataSource.PrimaryTable == tableName)
				{
					mc = mci;
					break;
				}

				foreach (string tableNameCi in mci.DataSource.ExtendedTables)
				{
					if (tableNameCi == tableName)
					{
						mc = mci;
						break;
					}
				}
			}

			return mc;
		}

		/// <summary>
		/// Find Relationship with selected table and primary column of specified table
		/// </summary>
		/// <param name="table">specified primary table with Primary Key</param>
		/// <param name="column">PK Column</param>
		/// <returns>Founds or null</returns>
		private static IEnumerable<Sql.Management.Relationship> FindRelationByTableColumn(Table table, Column column)
		{
			Sql.Management.Relationship[] rels = table.GetRelationships();

			foreach (Sql.Management.Relationship rel in rels)
			{
				// Only relations where this table is the referenced side and the given column is
				// the first referenced column are yielded.
				if (rel.PrimaryKeyTable == table.Name && rel.PrimaryKeyColumns[0] == column.Name)
				{
					yield return rel;
				}
			}
		}

		private static TableIndex FindIndexByColumn(string tableName, string column)
		{
			TableIndex tableIndex = null;

			TableIndex[] dColumnIndexes = TableIndex.GetTableIndex(tableName);
			foreach (TableIndex index in dColumnIndexes)
			{
				// The break leaves only the key loop, so when several indexes contain the column,
				// the last one found is returned.
				foreach (string cri in index.IndexKeys.Keys)
				{
					if (cri == column)
					{
						tableIndex = index;
						break;
					}
				}
			}

			return tableIndex;
		}

		private static void RenameColumn(string dstTableName, string srcTableName, string oldColl, string newColl)
		{
			// With the same table a plain sp_rename is enough. Otherwise the column is rebuilt in
			// the destination table, filled by joining the two tables' primary keys, and dropped
			// from the source.
			if (dstTableName == srcTableName)
			{
				// Single column

				SqlParameter[] prms = new SqlParameter[] {
				Sql.SqlHelper.SqlParameter("@objname", SqlDbType.NVarChar, String.Format("[{0}].[{1}]", dstTableName, oldColl)),
				Sql.SqlHelper.SqlParameter("@newname", SqlDbType.NVarChar, String.Format("{0}", newColl)),
				Sql.SqlHelper.SqlParameter("@objtype", SqlDbType.NVarChar, "COLUMN")
			};

				// Rename old column to new					
				Sql.SqlHelper.ExecuteNonQuery(SqlContext.Current, CommandType.StoredProcedure, "sp_rename", prms);
			}
			else
			{
				// Genetare column name						
				Table srcTable = DataContext.Current.SqlContext.GetTable(srcTableName);
				Table dstTable = DataContext.Current.SqlContext.GetTable(dstTableName);
				Column srcColumn = srcTable.Columns[oldColl];
				Column dstColumn = new Column(newColl, srcColumn.SqlDbType, srcColumn.IsNullable, srcColumn.Length, srcColumn.DefaultValue, srcColumn.Identity, srcColumn.IsPrimaryKey,
					srcColumn.Precision, srcColumn.Scale);

				// Insert
				dstTable.AddColumn(dstColumn);

				// Update Columns
				StringBuilder sb = new StringBuilder();
				sb.AppendFormat("UPDATE [{0}] SET [{0}].[{2}] = [{1}].[{3}]", dstTable.Name, srcTable.Name, dstColumn.Name, srcColumn.Name);
				sb.AppendFormat("FROM [{0}] INNER JOIN [{1}] ON ([{0}].[{2}] = [{1}].[{3}])", srcTable.Name, dstTable.Name, srcTable.PrimaryKey.Name, dstTable.PrimaryKey.Name);
				SqlHelper.ExecuteNonQuery(DataContext.Current.SqlContext, CommandType.Text, sb.ToString());

				// Delete
				srcTable.DropColumn(srcColumn);
			}
		}

		/// <summary>
		/// Gets the name of the TMP primary key.
		/// </summary>
		/// <param name="pkName">Name of the pk.</param>
		private static string GetTmpPrimaryKeyName(string pkName)
		{
			// The same suffix is used to create and to look up the temporary key column, so the
			// two must stay in step.
			return pkName + "_tmp";
		}

		/// <summary>
		/// Gets the primary key meta field.
		/// </summary>
		/// <param name="mc">The mc.</param>
		private static MetaField GetPrimaryKeyMetaField(MetaClass mc)
		{
			MetaField mfOut = null;
			foreach (MetaField mf in mc.Fields)
			{
				// Returns the first field in the primary key, or null when no field is marked as
				// part of it.
				if (mf.InPrimaryKey)
				{
					mfOut = mf;
					break;
				}
			}

			return mfOut;
		}
	}
}
