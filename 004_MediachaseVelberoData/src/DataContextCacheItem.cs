namespace Mediachase.Velbero.Data
{
	using System;

    /// <summary>
    /// Defines how long and on which expiration policy to keep instance of <see cref="DataContextCacheItem"/> in <see cref="DataContextCache"/>.
    /// </summary>
	public class DataContextCacheItem
	{
		#region Private members
		private object _object;
		/// <summary>
		/// Taken from local time when the instance is built; Created has no setter, so it cannot be
		/// changed afterwards.
		/// </summary>
		private DateTime _created = System.DateTime.Now;
		/// <summary>
		/// With MaxValue, an item built by the parameterless constructor never expires until
		/// AbsoluteExpiration is set.
		/// </summary>
		private DateTime _absoluteExpiration = DateTime.MaxValue;
		#endregion
		#region Public Properties
        /// <summary>
        /// Gets the date and time when cache item was created.
        /// </summary>
        /// <value>The created.</value>
		public DateTime Created
		{
			get { return _created; }
		}

        /// <summary>
        /// Gets or sets the object cached.
        /// </summary>
        /// <value>The object.</value>
		public object Object
		{
			get { return _object; }
			set { _object = value; }
		}

        /// <summary>
        /// Gets or sets the absolute expiration time.
        /// </summary>
        /// <value>The absolute expiration.</value>
		public DateTime AbsoluteExpiration
		{
			get { return _absoluteExpiration; }
			set { _absoluteExpiration = value; }
		}

        /// <summary>
        /// Gets a value indicating whether this instance is expired.
        /// </summary>
        /// <value><c>true</c> if this instance is expired; otherwise, <c>false</c>.</value>
		public bool IsExpired
		{
			get
			{
				// AbsoluteExpiration is compared with local DateTime.Now, so it must be given in
				// local time. The comparison is strict, so the item still counts as live at the
				// exact expiration instant.
				return DateTime.Now > AbsoluteExpiration;
			}
		}
		#endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="DataContextCacheItem"/> class.
        /// </summary>
        public DataContextCacheItem()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DataContextCacheItem"/> class. In such case this object will never expire.
        /// </summary>
        /// <param name="newObject">The new object.</param>
        public DataContextCacheItem(object newObject)
		{
			_object = newObject;
			// Uses the cache's own no-expiration value instead of the field default.
			_absoluteExpiration = DataContextCache.NoAbsoluteExpiration;
		}

        /// <summary>
        /// Initializes a new instance of the <see cref="DataContextCacheItem"/> class.
        /// </summary>
        /// <param name="newObject">The new object.</param>
        /// <param name="absoluteExpiration">The absolute expiration.</param>
        public DataContextCacheItem(object newObject, DateTime absoluteExpiration)
        {
            _object = newObject;
            _absoluteExpiration = absoluteExpiration;
        }
	}
}
