using System;
using System.Xml.Serialization;
using System.Collections;
using System.Collections.Generic;

namespace Mediachase.Velbero.Data
{
	[Serializable]
	public class ValidatorCollection : CollectionBase
	{
		/// <summary>
		/// The object that every field validator in this collection is pointed at. It may be null,
		/// in which case validators are bound to null.
		/// </summary>
		object _owner = null;

		/// <summary>
		/// Initializes a new instance of the <see cref="ValidatorCollection"/> class.
		/// </summary>
		public ValidatorCollection()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ValidatorCollection"/> class.
		/// </summary>
		/// <param name="owner">The owner.</param>
		public ValidatorCollection(object owner)
		{
			_owner = owner;
		}

		private object Owner
		{
			get { return _owner; }
		}

		/// <summary>
		/// Adds the specified validator.
		/// </summary>
		/// <param name="validator">The validator.</param>
		public void Add(IValidator validator)
		{
			// Goes through List so CollectionBase runs the insert hooks that bind the validator to
			// the owner.
			this.List.Add(validator);
		}

		/// <summary>
		/// Removes the specified validator.
		/// </summary>
		/// <param name="validator">The validator.</param>
		public void Remove(IValidator validator)
		{
			this.List.Remove(validator);
		}

		public IValidator this[int index]
		{
			get { return (IValidator)this.List[index]; }
		}

		public int IndexOf(IValidator validator)
		{
			return this.List.IndexOf(validator);
		}

		public bool Contains(IValidator validator)
		{
			return this.List.Contains(validator);
		}

		/// <summary>
		/// Called when [insert complete].
		/// </summary>
		/// <param name="index">The index.</param>
		/// <param name="value">The value.</param>
		protected override void OnInsertComplete(int index, object value)
		{
			// Only IFieldValidator instances are bound. Other validators are stored untouched.
			if (value is IFieldValidator)
			{
				((IFieldValidator)value).ObjectToValidate = Owner;
			}
		}

		/// <summary>
		/// Called when [set complete].
		/// </summary>
		/// <param name="index">The index.</param>
		/// <param name="oldValue">The old value.</param>
		/// <param name="newValue">The new value.</param>
		protected override void OnSetComplete(int index, object oldValue, object newValue)
		{
			// On replacement, the old validator is detached before the new one is bound, so a
			// validator moved out never keeps pointing at this owner.
			if (oldValue is IFieldValidator)
				((IFieldValidator)oldValue).ObjectToValidate = null;
			if (newValue is IFieldValidator)
				((IFieldValidator)newValue).ObjectToValidate = Owner;
		}

		/// <summary>
		/// Called when [remove complete].
		/// </summary>
		/// <param name="index">The index.</param>
		/// <param name="value">The value.</param>
		protected override void OnRemoveComplete(int index, object value)
		{
			// Detaches on removal, so a removed validator no longer refers to the owner.
			if (value is IFieldValidator)
				((IFieldValidator)value).ObjectToValidate = null;
		}

		/// <summary>
		/// Called when [clear].
		/// </summary>
		protected override void OnClear()
		{
			// Runs in OnClear, before the list is emptied, because afterwards the items to detach
			// would be gone.
			for (int i = 0; i < this.List.Count; i++)
			{
				if (this.List[i] is IFieldValidator)
					((IFieldValidator)this.List[i]).ObjectToValidate = null;
			}
		}
	}
}
