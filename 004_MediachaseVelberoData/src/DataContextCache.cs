namespace Mediachase.Velbero.Data
{
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// Keeps objects by key for the lifetime of a <see cref="DataContext"/>. Each object is held in a
	/// <see cref="DataContextCacheItem"/>; an expired item is dropped when it is next looked up.
	/// </summary>
	public class DataContextCache
	{
		#region Const
		/// <summary>
		/// Used as the absolute expiration of an item that never expires.
		/// </summary>
		public static readonly DateTime NoAbsoluteExpiration = DateTime.MaxValue;
		#endregion

		#region Private members
		private Dictionary<string, DataContextCacheItem> _items = new Dictionary<string, DataContextCacheItem>();
		#endregion

		#region Public Properties
		/// <summary>
		/// Gets the cached object with the specified key, or null when the key is missing or its
		/// item has expired.
		/// </summary>
		/// <value>The cached object.</value>
		public object this[string key]
		{
			get
			{
				DataContextCacheItem item = GetItem(key);
				return item == null ? null : item.Object;
			}
		}
		#endregion

		#region Public Methods
		/// <summary>
		/// Adds the object unless an unexpired item with the key is cached already.
		/// </summary>
		/// <param name="key">The key.</param>
		/// <param name="value">The object.</param>
		/// <param name="absoluteExpiration">The absolute expiration.</param>
		/// <returns>The object cached before under the key, or null when the object was added.</returns>
		public object Add(string key, object value, DateTime absoluteExpiration)
		{
			DataContextCacheItem item = GetItem(key);
			if (item != null)
				return item.Object;

			_items[key] = new DataContextCacheItem(value, absoluteExpiration);
			return null;
		}

		/// <summary>
		/// Inserts the object, replacing any item with the same key. The object never expires.
		/// </summary>
		/// <param name="key">The key.</param>
		/// <param name="value">The object.</param>
		public void Insert(string key, object value)
		{
			_items[key] = new DataContextCacheItem(value);
		}

		/// <summary>
		/// Inserts the object, replacing any item with the same key.
		/// </summary>
		/// <param name="key">The key.</param>
		/// <param name="value">The object.</param>
		/// <param name="absoluteExpiration">The absolute expiration.</param>
		public void Insert(string key, object value, DateTime absoluteExpiration)
		{
			_items[key] = new DataContextCacheItem(value, absoluteExpiration);
		}

		/// <summary>
		/// Removes the item with the specified key.
		/// </summary>
		/// <param name="key">The key.</param>
		/// <returns>The removed object, or null when the key is missing or its item has expired.</returns>
		public object Remove(string key)
		{
			DataContextCacheItem item = GetItem(key);
			_items.Remove(key);
			return item == null ? null : item.Object;
		}
		#endregion

		#region Private Methods
		private DataContextCacheItem GetItem(string key)
		{
			DataContextCacheItem item;
			if (!_items.TryGetValue(key, out item))
				return null;

			if (item.IsExpired)
			{
				_items.Remove(key);
				return null;
			}

			return item;
		}
		#endregion
	}
}
