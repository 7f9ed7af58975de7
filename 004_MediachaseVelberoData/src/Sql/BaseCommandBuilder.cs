/*
 * Base for builders that produce a SqlScript for one table's configuration. Build runs three steps
 * in order: first WriteQuery, which is empty here and meant to be overridden, then the prefixes
 * and postfixes are wrapped around the script text.
 */
using System;
using System.Collections.Specialized;
using Mediachase.Velbero.Data.Sql.Management;

namespace Mediachase.Velbero.Data.Sql
{
	public class BaseCommandBuilder : IDisposable
	{
		private Mediachase.Velbero.Data.Sql.Management.TableConfig _config = null;
		private SqlScript _script = new SqlScript();
		private StringCollection _spBodyPrefix = new StringCollection();
		private StringCollection _spBodyPostfix = new StringCollection();

		public BaseCommandBuilder()
		{
		}

		/// <summary>
		/// Looks the table up by name in SqlContext.Current and wraps it in a new TableConfig.
		/// </summary>
		public BaseCommandBuilder(string table)
			: this(new Mediachase.Velbero.Data.Sql.Management.TableConfig(SqlContext.Current.GetTable(table)))
		{ }

		public BaseCommandBuilder(Mediachase.Velbero.Data.Sql.Management.TableConfig config)
		{
			if (config == null)
				throw new ArgumentNullException("config");

			_config = config;
		}

		public StringCollection Prefixes
		{
			get { return _spBodyPrefix; }
			protected set { _spBodyPrefix = value; }
		}

		public StringCollection Postfixes
		{
			get { return _spBodyPostfix; }
			protected set { _spBodyPostfix = value; }
		}

		public Mediachase.Velbero.Data.Sql.Management.TableConfig TableConfig
		{
			get { return _config; }
			protected set { _config = value; }
		}

		public SqlScript Script
		{
			get { return _script; }
			set { _script = value; }
		}

		public virtual void Clear()
		{
			Script.Clear();
			Prefixes.Clear();
			Postfixes.Clear();
		}

		public void Build()
		{
			WriteQuery();
			InsertPrefixes();
			InsertPostfix();
		}

		protected virtual void WriteQuery()
		{
		}

		/// <summary>
		/// Each prefix is inserted at position 0, so the last one ends up first: prefixes A then B
		/// give text starting with BA.
		/// </summary>
		protected virtual void InsertPrefixes()
		{
			foreach (string val in Prefixes)
				Script.Text.Insert(0, val);
		}

		protected virtual void InsertPostfix()
		{
			foreach (string val in Postfixes)
				Script.Text.Append(val);
		}

		/// <summary>
		/// Disposes the script and drops every reference, so the builder is not usable after
		/// Dispose.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (_script != null)
					_script.Dispose();

				_script = null;
				_config = null;
				_spBodyPrefix = null;
				_spBodyPostfix = null;
			}
		}

		#region IDisposable Members
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		#endregion
	}
}
