using System;

namespace Mediachase.Velbero.Data
{
	/// <summary>
	/// Represents the primary key of a meta object: either an int or a Guid. A default instance
	/// holds neither and has <see cref="InnerType"/> Unknown.
	/// </summary>
	[Serializable]
	public struct PrimaryKeyId
	{
		/// <summary>
		/// Represents the type of value held by <see cref="PrimaryKeyId"/>.
		/// </summary>
		public enum ValueType
		{
			/// <summary>
			/// No value.
			/// </summary>
			Unknown,
			/// <summary>
			/// An int value.
			/// </summary>
			Integer,
			/// <summary>
			/// A Guid value.
			/// </summary>
			Guid
		}

		#region Fields
		private ValueType _innerType;
		private int _intValue;
		private Guid _guidValue;
		#endregion

		#region Constructors
		/// <summary>
		/// Initializes a new instance of the <see cref="PrimaryKeyId"/> struct with an int value.
		/// </summary>
		/// <param name="value">The value.</param>
		public PrimaryKeyId(int value)
		{
			_innerType = ValueType.Integer;
			_intValue = value;
			_guidValue = System.Guid.Empty;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="PrimaryKeyId"/> struct with a Guid value.
		/// </summary>
		/// <param name="value">The value.</param>
		public PrimaryKeyId(Guid value)
		{
			_innerType = ValueType.Guid;
			_intValue = 0;
			_guidValue = value;
		}
		#endregion

		#region Properties
		/// <summary>
		/// Gets the type of the value held.
		/// </summary>
		/// <value>The type of the inner value.</value>
		public ValueType InnerType
		{
			get { return _innerType; }
		}

		/// <summary>
		/// Gets the value held as an int or a Guid, or null when there is none.
		/// </summary>
		/// <value>The inner value.</value>
		internal object InnerValue
		{
			get
			{
				if (_innerType == ValueType.Integer)
					return _intValue;
				if (_innerType == ValueType.Guid)
					return _guidValue;
				return null;
			}
		}
		#endregion

		#region Conversions
		/// <summary>
		/// Converts an int to a <see cref="PrimaryKeyId"/>.
		/// </summary>
		public static implicit operator PrimaryKeyId(int value)
		{
			return new PrimaryKeyId(value);
		}

		/// <summary>
		/// Converts a Guid to a <see cref="PrimaryKeyId"/>.
		/// </summary>
		public static implicit operator PrimaryKeyId(Guid value)
		{
			return new PrimaryKeyId(value);
		}

		/// <summary>
		/// Converts a <see cref="PrimaryKeyId"/> holding an int to the int.
		/// </summary>
		/// <exception cref="InvalidCastException">The key does not hold an int.</exception>
		public static implicit operator int(PrimaryKeyId value)
		{
			if (value._innerType != ValueType.Integer)
				throw new InvalidCastException(string.Format("PrimaryKeyId of type {0} cannot be converted to Int32.", value._innerType));
			return value._intValue;
		}

		/// <summary>
		/// Converts a <see cref="PrimaryKeyId"/> holding a Guid to the Guid.
		/// </summary>
		/// <exception cref="InvalidCastException">The key does not hold a Guid.</exception>
		public static implicit operator Guid(PrimaryKeyId value)
		{
			if (value._innerType != ValueType.Guid)
				throw new InvalidCastException(string.Format("PrimaryKeyId of type {0} cannot be converted to Guid.", value._innerType));
			return value._guidValue;
		}
		#endregion

		#region Equality
		/// <summary>
		/// Implements the operator ==.
		/// </summary>
		public static bool operator ==(PrimaryKeyId x, PrimaryKeyId y)
		{
			return x._innerType == y._innerType && x._intValue == y._intValue && x._guidValue == y._guidValue;
		}

		/// <summary>
		/// Implements the operator !=.
		/// </summary>
		public static bool operator !=(PrimaryKeyId x, PrimaryKeyId y)
		{
			return !(x == y);
		}

		/// <summary>
		/// Determines whether the specified <see cref="object"/> is an equal <see cref="PrimaryKeyId"/>.
		/// </summary>
		public override bool Equals(object obj)
		{
			return obj is PrimaryKeyId && this == (PrimaryKeyId)obj;
		}

		/// <summary>
		/// Returns the hash code of the inner value.
		/// </summary>
		public override int GetHashCode()
		{
			return _innerType == ValueType.Guid ? _guidValue.GetHashCode() : _intValue.GetHashCode();
		}

		/// <summary>
		/// Returns the inner value as a string, or an empty string when there is none.
		/// </summary>
		public override string ToString()
		{
			object value = InnerValue;
			return value == null ? string.Empty : value.ToString();
		}
		#endregion
	}
}
