/*
 * Exposes an array of T as a forward-only, single-result-set IDataReader, where each public
 * property of T is a column and each array element is a row. The property list is loaded once, in
 * the constructor, and maps column ordinals to PropertyInfo objects. Read moves a cursor that
 * starts at -1. GetValue reads the chosen property from the current element by reflection, and the
 * typed getters and indexers all go through it. Close drops the array reference, and a null array
 * is what IsClosed checks, so a reader built on a null array starts out closed.
 */
using System;
using System.Data;
using System.Reflection;

namespace Mediachase.Velbero.Data
{
	public class ObjectArrayDataReader<T> : System.Data.IDataReader, IDisposable, System.Data.IDataRecord
	{
		/// <summary>
		/// Cursor position; -1 means Read has not been called, so calling GetValue before Read
		/// fails on InnerArray[-1].
		/// </summary>
		private int _index = -1;

		private T[] _array = null;

		private PropertyInfo[] _fields = null;

		public ObjectArrayDataReader(T[] array)
		{
			_array = array;

			LoadProperties(typeof(T));
		}

		private void LoadProperties(Type type)
		{
			_fields = type.GetProperties();
		}

		protected PropertyInfo[] GetProperties()
		{
			return _fields;
		}

		protected T[] InnerArray
		{
			get { return _array; }
		}

		protected int Index
		{
			get { return _index; }
		}

		protected bool GetNextIndex()
		{
			_index++;
			// The index keeps growing past the end: for a two-element array, the first two calls
			// return true, and the third sets the index to 2 and returns false.
			if (_index < _array.Length == false)
				return false;
			return true;
		}

		protected void ThrowIfDataReaderWasClosed()
		{
			if (IsClosed == true)
				throw new InvalidOperationException("DataReader is closed.");
		}

		#region IDataReader Members

		/// <summary>
		/// Only the array is released; the property list stays, so FieldCount still works after
		/// closing.
		/// </summary>
		public void Close()
		{
			_array = null;
		}

		public int Depth
		{
			get 
			{ 
				ThrowIfDataReaderWasClosed();
				return 0;
			}
		}

		public DataTable GetSchemaTable()
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public bool IsClosed
		{
			get { return _array == null; }
		}

		public bool NextResult()
		{
			ThrowIfDataReaderWasClosed();
			return false;
		}

		public bool Read()
		{
			ThrowIfDataReaderWasClosed();
			return GetNextIndex();
		}

		public int RecordsAffected
		{
			get 
			{ 
				ThrowIfDataReaderWasClosed();
				return 0;
			}
		}

		#endregion

		#region IDisposable Members

		protected virtual void Dispose(bool disposing)
		{
			// Closes only when still open, so a second Dispose call does nothing.
			if (disposing)
			{
				if (IsClosed == false)
					Close();		
			}
		}

		public void Dispose()
		{
			// Take yourself off the Finalization queue 
			// to prevent finalization code for this object
			// from executing a second time.
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		#endregion

		#region IDataRecord Members

		public int FieldCount
		{
			get { return GetProperties().Length; }
		}

		public bool GetBoolean(int i)
		{
			// Each typed getter casts the boxed value, so the property's type must match exactly;
			// for example, GetInt64 on an int property throws InvalidCastException.
			return (bool)GetValue(i);
		}

		public byte GetByte(int i)
		{
			return (byte)GetValue(i);
		}

		public long GetBytes(int i, long fieldOffset, byte[] buffer, int bufferoffset, int length)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public char GetChar(int i)
		{
			return (char)GetValue(i);
		}

		public long GetChars(int i, long fieldoffset, char[] buffer, int bufferoffset, int length)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public IDataReader GetData(int i)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public Type GetFieldType(int i)
		{
			ThrowIfDataReaderWasClosed();

			PropertyInfo fi = GetProperties()[i];
			return fi.PropertyType;
		}

		public string GetDataTypeName(int i)
		{
			// Gives the CLR type's full name, such as "System.Int32", not a SQL type name.
			return GetFieldType(i).ToString();
		}

		public DateTime GetDateTime(int i)
		{
			return (DateTime)GetValue(i);
		}

		public decimal GetDecimal(int i)
		{
			return (decimal)GetValue(i);
		}

		public double GetDouble(int i)
		{
			return (double)GetValue(i);
		}

		public float GetFloat(int i)
		{
			return (float)GetValue(i);
		}

		public Guid GetGuid(int i)
		{
			return (Guid)GetValue(i);
		}

		public Int16 GetInt16(int i)
		{
			return (Int16)GetValue(i);
		}

		public int GetInt32(int i)
		{
			return (int)GetValue(i);
		}

		public long GetInt64(int i)
		{
			return (long)GetValue(i);
		}

		public string GetName(int i)
		{
			ThrowIfDataReaderWasClosed();

			PropertyInfo fi = GetProperties()[i];
			return fi.Name;
		}

		public int GetOrdinal(string name)
		{
			// Exact, case-sensitive match that returns the first property with that name; it does
			// not check whether the reader is closed.
			for(int i = 0; i < GetProperties().Length; i++)
			{
				PropertyInfo fi = GetProperties()[i];
				if (fi.Name == name)
					return i;
			}
			throw new IndexOutOfRangeException();
		}

		public string GetString(int i)
		{
			return (string)GetValue(i);
		}

		public object GetValue(int i)
		{
			ThrowIfDataReaderWasClosed();

			object item = InnerArray[Index];
			PropertyInfo fi = GetProperties()[i];
			return fi.GetValue(item, null);
		}

		public int GetValues(object[] values)
		{
			if (values == null)
				throw new ArgumentNullException("values");
            
			// Fills only as many slots as both sides allow: a 3-slot buffer with 5 fields copies 3
			// values and returns 3.
			int count = Math.Min(values.Length, FieldCount);

			for(int i = 0 ; i < count; i++)
			{
				values[i] = GetValue(i);
			}
			return count;
		}

		public bool IsDBNull(int i)
		{
			// Only a property holding DBNull.Value returns true; a property holding null returns
			// false.
			return (GetValue(i) == DBNull.Value);
		}

		public object this[string name]
		{
			get { return GetValue(GetOrdinal(name)); }
		}

		public object this[int i]
		{
			get { return GetValue(i); }
		}
		#endregion
	}
}
