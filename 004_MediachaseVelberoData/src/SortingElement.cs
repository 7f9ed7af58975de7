namespace Mediachase.Velbero.Data
{
	using System;

	/// <summary>
	/// A single element of SortingElement Collection: the field to order by and the direction.
	/// </summary>
	[Serializable]
	public class SortingElement
	{
		private string _source = string.Empty;
		private SortingElementType _type = SortingElementType.Asc;

		/// <summary>
		/// Gets empty <see cref="SortingElement"/>. Builders skip it.
		/// </summary>
		public static readonly SortingElement Empty = new SortingElement();

		/// <summary>
		/// Initializes a new instance of the <see cref="SortingElement"/> class.
		/// </summary>
		public SortingElement()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="SortingElement"/> class in ascending order.
		/// </summary>
		/// <param name="Source">The source.</param>
		public SortingElement(string Source)
		{
			_source = Source;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="SortingElement"/> class.
		/// </summary>
		/// <param name="Source">The source.</param>
		/// <param name="Type">The type.</param>
		public SortingElement(string Source, SortingElementType Type)
		{
			_source = Source;
			_type = Type;
		}

		/// <summary>
		/// Gets or sets the source of the sorting, i.e. field name.
		/// </summary>
		/// <value>The source.</value>
		public string Source
		{
			get { return _source; }
			set { _source = value; }
		}

		/// <summary>
		/// Gets or sets the sorting direction.
		/// </summary>
		/// <value>The type.</value>
		public SortingElementType Type
		{
			get { return _type; }
			set { _type = value; }
		}

		#region Static Helper Methods
		/// <summary>
		/// Ascending sorting by the specified source.
		/// </summary>
		/// <param name="source">The source. I.e. field name.</param>
		/// <returns></returns>
		public static SortingElement Ascending(string source)
		{
			return new SortingElement(source, SortingElementType.Asc);
		}
		#endregion
	}
}
