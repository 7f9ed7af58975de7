using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Text;

namespace Mediachase.Velbero.Data.Sql
{
	/// <summary>
	/// Reads and writes a varbinary(max) column of one table row as a stream. The row is found by
	/// the key parameters: a parameter named @Name matches column Name. Each Read and Write runs
	/// its own statement on <see cref="SqlContext.Current"/>, inside its transaction when one is open.
	/// </summary>
	public class SqlBlobStream : Stream
	{
		#region fields
		private string _tableName;
		private string _columnName;
		private SqlBlobAccess _access;
		private SqlParameter[] _keys;
		private string _where;
		private long _position = 0;
		#endregion

		#region constructors
		/// <summary>
		/// Opens the column value of the row. Opening with Write access only empties the value;
		/// ReadWrite access keeps it, and a NULL value becomes empty so it can be written.
		/// </summary>
		/// <param name="tableName">Name of the table.</param>
		/// <param name="columnName">Name of the column.</param>
		/// <param name="access">The access.</param>
		/// <param name="keys">The key parameters.</param>
		public SqlBlobStream(string tableName, string columnName, SqlBlobAccess access, params SqlParameter[] keys)
		{
			if (tableName == null)
				throw new ArgumentNullException("tableName");
			if (columnName == null)
				throw new ArgumentNullException("columnName");
			if (keys == null || keys.Length == 0)
				throw new ArgumentNullException("keys");

			_tableName = tableName.Replace("]", "]]");
			_columnName = columnName.Replace("]", "]]");
			_access = access;
			_keys = keys;

			StringBuilder where = new StringBuilder();
			foreach (SqlParameter key in keys)
			{
				if (where.Length > 0)
					where.Append(" AND ");
				where.Append("[");
				where.Append(key.ParameterName.TrimStart('@').Replace("]", "]]"));
				where.Append("] = ");
				where.Append(key.ParameterName);
			}
			_where = where.ToString();

			if (access == SqlBlobAccess.Write)
				ExecuteNonQuery("UPDATE [" + _tableName + "] SET [" + _columnName + "] = 0x WHERE " + _where);
			else if (access == SqlBlobAccess.ReadWrite)
				ExecuteNonQuery("UPDATE [" + _tableName + "] SET [" + _columnName + "] = ISNULL([" + _columnName + "], 0x) WHERE " + _where);
		}
		#endregion

		#region Stream properties
		public override bool CanRead
		{
			get { return (_access & SqlBlobAccess.Read) != 0; }
		}

		public override bool CanWrite
		{
			get { return (_access & SqlBlobAccess.Write) != 0; }
		}

		public override bool CanSeek
		{
			get { return true; }
		}

		/// <summary>
		/// Gets the length of the value in bytes; a NULL value has length 0.
		/// </summary>
		public override long Length
		{
			get
			{
				object length = SqlHelper.ExecuteScalar(SqlContext.Current, CommandType.Text,
					"SELECT DATALENGTH([" + _columnName + "]) FROM [" + _tableName + "] WHERE " + _where, _keys);

				return length == null || length == DBNull.Value ? 0 : Convert.ToInt64(length);
			}
		}

		public override long Position
		{
			get { return _position; }
			set { _position = value; }
		}
		#endregion

		#region Stream methods
		public override int Read(byte[] buffer, int offset, int count)
		{
			if (!CanRead)
				throw new NotSupportedException();
			if (count == 0)
				return 0;

			// SUBSTRING counts from 1.
			object data = ExecuteScalar("SELECT SUBSTRING([" + _columnName + "], @BlobOffset, @BlobCount) FROM [" + _tableName + "] WHERE " + _where,
				SqlHelper.SqlParameter("@BlobOffset", SqlDbType.BigInt, _position + 1),
				SqlHelper.SqlParameter("@BlobCount", SqlDbType.Int, count));

			byte[] bytes = data as byte[];
			if (bytes == null)
				return 0;

			Array.Copy(bytes, 0, buffer, offset, bytes.Length);
			_position += bytes.Length;
			return bytes.Length;
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			if (!CanWrite)
				throw new NotSupportedException();
			if (count == 0)
				return;

			byte[] data = new byte[count];
			Array.Copy(buffer, offset, data, 0, count);

			// Replaces count bytes at the position, or appends what runs past the end.
			ExecuteNonQuery("UPDATE [" + _tableName + "] SET [" + _columnName + "].WRITE(@BlobData, @BlobOffset, @BlobLength) WHERE " + _where,
				SqlHelper.SqlParameter("@BlobData", SqlDbType.VarBinary, -1, data),
				SqlHelper.SqlParameter("@BlobOffset", SqlDbType.BigInt, _position),
				SqlHelper.SqlParameter("@BlobLength", SqlDbType.BigInt, (long)count));

			_position += count;
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			switch (origin)
			{
				case SeekOrigin.Begin:
					_position = offset;
					break;
				case SeekOrigin.Current:
					_position += offset;
					break;
				case SeekOrigin.End:
					_position = Length + offset;
					break;
			}
			return _position;
		}

		/// <summary>
		/// Does nothing: every Write is sent at once.
		/// </summary>
		public override void Flush()
		{
		}

		public override void SetLength(long value)
		{
			throw new NotSupportedException();
		}
		#endregion

		#region private methods
		private void ExecuteNonQuery(string commandText, params SqlParameter[] parameters)
		{
			SqlHelper.ExecuteNonQuery(SqlContext.Current, CommandType.Text, commandText, Combine(parameters));
		}

		private object ExecuteScalar(string commandText, params SqlParameter[] parameters)
		{
			return SqlHelper.ExecuteScalar(SqlContext.Current, CommandType.Text, commandText, Combine(parameters));
		}

		/// <summary>
		/// Returns the key parameters followed by the given ones.
		/// </summary>
		private SqlParameter[] Combine(SqlParameter[] parameters)
		{
			SqlParameter[] result = new SqlParameter[_keys.Length + parameters.Length];
			_keys.CopyTo(result, 0);
			parameters.CopyTo(result, _keys.Length);
			return result;
		}
		#endregion
	}
}
