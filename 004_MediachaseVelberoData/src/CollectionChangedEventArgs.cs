namespace Mediachase.Velbero.Data
{
	using System;

	/// <summary>
    /// Holds information about the change in collection.
	/// </summary>
	public class CollectionChangedEventArgs<T> : EventArgs
	{
		/// <summary>
		/// All three values can be changed through their setters after construction, so the
		/// instance reports whatever was last assigned rather than what the constructor received.
		/// </summary>
		private CollectionChangeType _changeType;
		private T _changedItem = default(T);
		private T _replacedWith = default(T);

		#region Constructor
		/// <summary>
		/// <see cref="CollectionChangedEventArgs{T}"/> class contains information about what was changed with Item of type T.
		/// </summary>
		/// <param name="change"></param>
		public CollectionChangedEventArgs(CollectionChangeType change, T item, T replacement)
		{
			_changeType = change;
			_changedItem = item;
			_replacedWith = replacement;
		}
		#endregion

		#region public Properties
		/// <summary>Describes what type of change happened with Item.</summary>
		public CollectionChangeType ChangeType
		{
			get
			{
				return _changeType;
			}
			set
			{
				_changeType = value;
			}
		}

		/// <summary>Item that was changed of type T.</summary>
		public T ChangedItem
		{
			get
			{
				return _changedItem;
			}
			set
			{
				_changedItem = value;
			}
		}

		/// <summary>
		/// Holds the replacement given to the constructor, or default(T) when none was passed.
		/// </summary>
		public T ReplacedWith
		{
			get { return _replacedWith; }
			set { _replacedWith = value; }
		}
		#endregion
	}
}
