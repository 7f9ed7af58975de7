namespace Mediachase.Velbero.Data
{
	using System;
	using System.Xml.Serialization;

	/// <summary>
	/// A single element of FilterElement Collection
	/// </summary>
	[Serializable]
	public class FilterElement
	{
        /// <summary>
        /// The primary key field name, like "PrimaryKeyId"
        /// </summary>
        public const string PrimaryKeyFieldName = "PrimaryKeyId";

		/// <summary>
		/// Initializes a new instance of the <see cref="FilterElement"/> class.
		/// </summary>
        public FilterElement()
        {
            
        }

		/// <summary>
		/// Initializes a new instance of the <see cref="FilterElement"/> class.
		/// </summary>
		/// <param name="Source">The source.</param>
		/// <param name="Type">The type.</param>
		/// <param name="Value">The value.</param>
		public FilterElement(string Source, FilterElementType Type, object Value)
		{
			_source = Source;
			_type = Type;
			_value = Value;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="FilterElement"/> class.
		/// </summary>
		/// <param name="Source">The source.</param>
		/// <param name="Type">The type.</param>
		/// <param name="Value">The value.</param>
		/// <param name="ValueIsTemplate">if set to <c>true</c> [value is template].</param>
		public FilterElement(string Source, FilterElementType Type, object Value, bool ValueIsTemplate)
		{
			_source = Source;
			_type = Type;
			_value = Value;
			_valueIsTemplate = ValueIsTemplate;
		}

		/// <summary>
		/// Every element draws a fresh Guid, so two elements built with the same arguments are not
		/// equal under Equals. Find also relies on Uid to pick one element out of a tree.
		/// </summary>
		private Guid _uid = Guid.NewGuid();
		private string _source = string.Empty;
		private FilterElementType _type = FilterElementType.Equal;
		private object _value = null;
		private bool _valueIsTemplate = false;

        /// <summary>
        /// Gets empty <see cref="FilterElement"/>.
        /// </summary>
		public static readonly FilterElement Empty;

        /// <summary>
        /// Empty gets Guid.Empty as its Uid, while every other element gets a new Guid. Because
        /// Equals compares Uid, an ordinary element will not equal Empty.
        /// </summary>
        static FilterElement()
        {
            Empty = new FilterElement();
            Empty.Uid = Guid.Empty;
        }

		/// <summary>
        /// Gets or sets the UID.
		/// </summary>
		/// <value>The UID.</value>
		public virtual Guid Uid
		{
			get { return _uid; }
			set { _uid = value; }
		}

		/// <summary>
        /// Gets or sets the source of the filter, i.e. field name.
		/// </summary>
		/// <value>The source.</value>
		public virtual string Source
		{
			get { return _source; }
			set { _source = value; }
		}

		/// <summary>
		/// Gets or sets the type of the filter.
		/// </summary>
		/// <value>The type.</value>
		public virtual FilterElementType Type
		{
			get { return _type; }
			set { _type = value; }
		}

		/// <summary>
		/// Gets or sets the value.
		/// </summary>
		/// <value>The value.</value>
		public virtual object Value
		{
			get { return _value; }
			set { _value = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether [value is template].
		/// </summary>
		/// <value><c>true</c> if [value is template]; otherwise, <c>false</c>.</value>
		public bool ValueIsTemplate
		{
			get { return _valueIsTemplate; }
			set { _valueIsTemplate = value; }
		}

        /// <summary>
        /// Gets the child elements. Used by derived classes. Not serializable.
        /// </summary>
        /// <value>The child elements.</value>
		[XmlIgnore()]
		public virtual FilterElementCollection ChildElements
		{
			// Base elements have no children. A derived class that returns a collection here makes
			// HasChildElements, Find, Equals and GetHashCode descend into it.
			get { return null; }
		}

        /// <summary>
        /// Gets a value indicating whether this instance has child elements.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance has child elements; otherwise, <c>false</c>.
        /// </value>
		public bool HasChildElements
		{
			get { return ChildElements != null && ChildElements.Count > 0; }
		}

        /// <summary>
        /// Finds the <see cref="FilterElement"/> by specified UID.
        /// </summary>
        /// <param name="Uid">The UID.</param>
        /// <returns></returns>
		public FilterElement Find(Guid Uid)
		{
			if (this.Uid == Uid)
				return this;
			else if (HasChildElements)
			{
				// Children are searched only when this element itself does not match, so a parent
				// wins over any child that has the same Uid.
				return this.ChildElements.Find(Uid);
			}
			return null;
		}

        /// <summary>
        /// Clones this instance.
        /// </summary>
        /// <returns></returns>
		public FilterElement Clone()
		{
			// Makes a shallow copy. The clone keeps the same Uid, so it compares equal to the
			// original, and a reference-type Value is shared between the two.
			return (FilterElement)MemberwiseClone();
		}

		/// <summary>
		/// Implements the operator ==.
		/// </summary>
		/// <param name="field1">The first element.</param>
		/// <param name="field2">The second element.</param>
		/// <returns>The result of the operator.</returns>
		public static bool operator ==(FilterElement field1, FilterElement field2)
		{
			// object.Equals settles nulls first: two nulls are equal and a single null is not.
			// Otherwise it calls the virtual Equals, which also uses this operator to compare
			// children.
			return object.Equals(field1, field2);
		}

		/// <summary>
		/// Implements the operator !=.
		/// </summary>
		/// <param name="field1">The first element.</param>
		/// <param name="field2">The second element.</param>
		/// <returns>The result of the operator.</returns>
		public static bool operator !=(FilterElement field1, FilterElement field2)
		{
			return !(field1 == field2);
		}

		/// <summary>
		/// Determines whether the specified <see cref="object"/> is equal to this instance.
		/// </summary>
		/// <param name="obj">The <see cref="object"/> to compare with this instance.</param>
		/// <returns>
		/// 	<c>true</c> if the specified <see cref="object"/> is equal to this instance; otherwise, <c>false</c>.
		/// </returns>
		public override bool Equals(object obj)
		{
			if (obj == null)
				return false;

			FilterElement el = obj as FilterElement;
			if (el == null)
				return false;


			// Do new Child Elements appear in this element ?
			if (this.HasChildElements && el.HasChildElements)
			{
				// Children must match in count and in position. When only one side has children,
				// this block is skipped and the fields below decide alone.
				if (this.ChildElements.Count == el.ChildElements.Count)
				{
					for (int i = 0; i < this.ChildElements.Count; i++)
					{
						if (this.ChildElements[i] != el.ChildElements[i])
							return false;
					}
				}
				else
					return false;
			}

			// ValueIsTemplate plays no part in equality. Value is compared with object.Equals, so
			// a boxed 5 equals another boxed 5 but does not equal the string "5".
			return this.Uid == el.Uid
				&& this.Source == el.Source
				&& this.Type == el.Type
				&& object.Equals(this.Value, el.Value);
		}

		/// <summary>
		/// Serves as a hash function for a particular type.
		/// </summary>
		/// <returns>
		/// A hash code for the current <see cref="object"/>.
		/// </returns>
		public override int GetHashCode()
		{
			// Uid is left out of the hash, which still gives equal elements equal hashes. Source
			// must not be null here. Because of the XOR, two children with the same hash cancel
			// each other out.
			int v = this.Source.GetHashCode() ^ this.Type.GetHashCode() ^ (this.Value == null ? 0 : this.Value.GetHashCode());
			if (HasChildElements)
			{
				for (int i = 0; i < ChildElements.Count; i++)
				{
					v ^= (int)ChildElements[i].GetHashCode();
				}
			}
			return v;
		}

		#region Static Helper Methods

		/// <summary>
		/// Ints the filter.
		/// </summary>
		/// <param name="source">The source.</param>
		/// <param name="value">The value.</param>
		/// <returns></returns>
        [Obsolete("Use FilterElement.EqualElement method.")]
		public static FilterElement IntFilter(string source, int value)
		{
			// Stores the value as its decimal text, so 5 becomes "5". EqualElement keeps the
			// original type.
			return new FilterElement(source, FilterElementType.Equal, value.ToString());
		}

        /// <summary>
        /// Equals to element.
        /// </summary>
        /// <param name="source">The source. I.e. field name.</param>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        public static FilterElement EqualElement(string source, object value)
        {
            return new FilterElement(source, FilterElementType.Equal, value);
        }

        /// <summary>
        /// Is null element.
        /// </summary>
        /// <param name="source">The source. I.e. field name.</param>
        /// <returns></returns>
        public static FilterElement IsNullElement(string source)
        {
            // Value stays null, because the IsNull type alone carries the condition.
            return new FilterElement(source, FilterElementType.IsNull, null);
        }

        /// <summary>
        /// Is not null element.
        /// </summary>
        /// <param name="source">The source. I.e. field name.</param>
        /// <returns></returns>
        public static FilterElement IsNotNullElement(string source)
        {
            return new FilterElement(source, FilterElementType.IsNotNull, null);
        }

		#endregion
	}
}
