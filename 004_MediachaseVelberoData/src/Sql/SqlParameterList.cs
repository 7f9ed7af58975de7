using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Collections;

namespace Mediachase.Velbero.Data.Sql
{

	/// <summary>
	/// Represents collection of parameters of SQL statements
	/// </summary>
	public class SqlParameterList : CollectionBase
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="SqlParameterList"/> class.
		/// </summary>
		public SqlParameterList()
		{
		}

		/// <summary>
		/// Adds the specified param.
		/// </summary>
		/// <param name="param">The param.</param>
		public virtual int Add(SqlParameter param)
		{
			// No check for duplicate names is made. Lookups by name return the first match.
			return InnerList.Add(param);
		}

		/// <summary>
		/// Adds the specified parameter name.
		/// </summary>
		/// <param name="parameterName">Name of the parameter.</param>
		/// <param name="value">The value.</param>
		public virtual SqlParameter Add(string parameterName, object value)
		{
			SqlParameter param = new SqlParameter(parameterName, value);
			InnerList.Add(param);
			return param;
		}

		/// <summary>
		/// Adds the specified parameter name.
		/// </summary>
		/// <param name="parameterName">Name of the parameter.</param>
		/// <param name="dbType">Type of the db.</param>
		public virtual SqlParameter Add(string parameterName, System.Data.SqlDbType dbType)
		{
			SqlParameter param = new SqlParameter(parameterName, dbType);
			InnerList.Add(param);
			return param;
		}

		/// <summary>
		/// Adds the specified parameter name.
		/// </summary>
		/// <param name="parameterName">Name of the parameter.</param>
		/// <param name="dbType">Type of the db.</param>
		/// <param name="value">The value.</param>
		public virtual SqlParameter Add(string parameterName, System.Data.SqlDbType dbType, object value)
		{
			SqlParameter param = new SqlParameter(parameterName, dbType);
			param.Value = value;
			InnerList.Add(param);
			return param;
		}

		/// <summary>
		/// Adds the specified db type.
		/// </summary>
		/// <param name="dbType">Type of the db.</param>
		/// <param name="value">The value.</param>
		public virtual SqlParameter Add(System.Data.SqlDbType dbType, object value)
		{
			// The generated name is based on the count before the add. For example, two parameters
			// already present give "@AutoParam3". That name can already be taken if a parameter
			// was added with it explicitly or if one was removed earlier.
			SqlParameter param = new SqlParameter(String.Format("@AutoParam{0}", Count + 1), dbType);
			param.Value = value;
			InnerList.Add(param);
			return param;
		}

		/// <summary>
		/// Adds the specified parameter name.
		/// </summary>
		/// <param name="parameterName">Name of the parameter.</param>
		/// <param name="dbType">Type of the db.</param>
		/// <param name="size">The size.</param>
		/// <param name="value">The value.</param>
		public virtual SqlParameter Add(string parameterName, System.Data.SqlDbType dbType, int size, object value)
		{
			// Size limits the length of variable-length types such as NVarChar. Use it when the
			// value is longer or the type requires a length.
			SqlParameter param = new SqlParameter(parameterName, dbType, size);
			param.Value = value;
			InnerList.Add(param);
			return param;
		}

		/// <summary>
		/// Removes the specified param.
		/// </summary>
		/// <param name="param">The param.</param>
		public virtual void Remove(SqlParameter param)
		{
			InnerList.Remove(param);
		}

		/// <summary>
		/// Gets or sets the <see cref="SqlParameter"/> at the specified index.
		/// </summary>
		public virtual SqlParameter this[int index]
		{
			get { return (SqlParameter)InnerList[index]; }
			set { InnerList[index] = value; }
		}

		/// <summary>
		/// Converts to array.
		/// </summary>
		public SqlParameter[] ToArray()
		{
			return ToArray(null);
		}

		/// <summary>
		/// Returns collection as array for using directly in method DataProvider.DoStoredProcedure
		/// </summary>
		public virtual SqlParameter[] ToArray(params SqlParameter[] addParams)
		{
			// Extra parameters come first, then this list's items. A call like ToArray(null) is
			// treated the same as passing no extras.
			ArrayList parameterList = new ArrayList((addParams == null ? 0 : addParams.Length) + Count);
			if (addParams != null)
			{
				parameterList.AddRange(addParams);
			}

			parameterList.AddRange(InnerList);
			// Fails with InvalidCastException if any item in the list is not a SqlParameter, for
			// example one set through the indexer.
			return (SqlParameter[])parameterList.ToArray(typeof(SqlParameter));
		}

		/// <summary>
		/// Checks if parameter exists
		/// </summary>
		/// <param name="paramName"></param>
		public bool Contains(string paramName)
		{
			foreach (SqlParameter p in this)
			{
				// Matches names exactly and case-sensitively, so "@Id" and "@ID" are treated as
				// different.
				if (p.ParameterName == paramName)
					return true;
			}

			return false;
		}

		/// <summary>
		/// Gets the index of the param.
		/// </summary>
		/// <param name="paramName">Name of the param.</param>
		public int IndexOf(string paramName)
		{
			for (int i = 0; i < Count; i++)
			{
				SqlParameter p = this[i];
				if (p.ParameterName == paramName)
					return i;
			}

			return -1;
		}

		/// <summary>
		/// Gets the <see cref="SqlParameter"/> with the specified param name.
		/// </summary>
		public SqlParameter this[string paramName]
		{
			get
			{
				for (int i = 0; i < Count; i++)
				{
					SqlParameter p = this[i];
					if (p.ParameterName == paramName)
						return p;
				}

				return null;
			}
		}
	}
}
