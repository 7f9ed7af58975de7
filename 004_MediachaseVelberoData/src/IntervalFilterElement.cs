using System;
using System.Xml.Serialization;

namespace Mediachase.Velbero.Data
{
	/// <summary>
	/// represents FilterElement contained complex condition.
	/// This class could contain only two child FilterElement.
	/// First element of condition is greater than and second may
	/// be only less than. 
	/// By deafult makes interval [first, second].
	/// Property source refer to first FilterElement.
	/// </summary>
	[Serializable]
	public class IntervalFilterElement : AbstractFilterElement
	{
		/// <summary>
		/// Initialize new instance of IntervalFilterElement
		/// </summary>
		public IntervalFilterElement() : base(FilterElementType.Between)
		{		
		}	

		/// <summary>
		/// Initialize new instance of IntervalFilterElement with specified filtering source name and interval bounds
		/// </summary>
		public IntervalFilterElement(string source, object startOfInterval, object endOfInterval) : base(
			FilterElementType.Between, new FilterElement(source, FilterElementType.GreaterOrEqual, startOfInterval), new FilterElement(source, FilterElementType.LessOrEqual, endOfInterval))
		{		
		}

		/// <summary>
		/// Initialize new instance of IntervalFilterElement with specified filtering source name, interval bounds and their openness
		/// </summary>
		public IntervalFilterElement(string source, object startOfInterval, bool isLeftOpenInterval, 
			object endOfInterval, bool isRightOpenInterval) : this(source, startOfInterval, endOfInterval)
		{
			// These run after the chained constructor has created both children, so they only
			// change operators on elements that already exist.
			IsLeftOpenInterval = isLeftOpenInterval;
			IsRightOpenInterval = isRightOpenInterval;
		}

		/// <summary>
		/// Initialize new instance of IntervalFilterElement with specified filter elements
		/// </summary>
		public IntervalFilterElement(FilterElement Start, FilterElement End) : base(FilterElementType.Between, Start, End)
		{
		}

		/// <summary>
		/// Gets or sets filter Source value
		/// </summary>
		[XmlIgnore]
		public override string Source
		{
			get
			{
				// Both children are assumed to share one Source, so the first child's value is
				// returned. This throws if there are no children.
				return this.ChildElements[0].Source;
			}
			set
			{
				// Nothing is assigned when there are fewer than two children, for example after
				// the parameterless constructor. This keeps the two bounds from getting different
				// sources.
				if (this.ChildElements.Count>1)
				{
					this.ChildElements[0].Source = value;
					this.ChildElements[1].Source = value;
				}
			}
		}

		/// <summary>
		/// Gets or sets fiter open operator value.
		/// true - greater than (contains &gt; operator).
		/// false - greater or equal than (contains &gt;= operator).
		/// By deafult first element have greater or equal operator (false).
		/// </summary>
		[XmlIgnore]
		public bool IsLeftOpenInterval
		{
			get
			{
				// Only Greater counts as open. Any other type on the first child, including
				// GreaterOrEqual, reads as closed.
				return this.ChildElements[0].Type == FilterElementType.Greater;
			}
			set
			{
				if (value)
					this.ChildElements[0].Type = FilterElementType.Greater;
				else
					this.ChildElements[0].Type = FilterElementType.GreaterOrEqual;
			}
		}

		/// <summary>
		/// Gets or sets fiter close operator value.
		/// true - less than (contains &lt; operator).
		/// false - less or equal than (contains &lt;= operator).
		/// By deafult second element have less or equal operator (false).
		/// </summary>
		[XmlIgnore]
		public bool IsRightOpenInterval
		{
			get
			{
				// Only Less counts as open. LessOrEqual or any other type reads as closed.
				return this.ChildElements[1].Type == FilterElementType.Less;
			}
			set
			{
				if (value)
					this.ChildElements[1].Type = FilterElementType.Less;
				else
					this.ChildElements[1].Type = FilterElementType.LessOrEqual;
			}
		}

		/// <summary>
		/// Gets or sets interval start value.
		/// </summary>
		[XmlIgnore]
		public object StartOfInterval
		{
			get
			{
				return this.ChildElements[0].Value;
			}
			set
			{
				this.ChildElements[0].Value = value;
			}
		}

		/// <summary>
		/// Gets or sets interval end value.
		/// </summary>
		[XmlIgnore]
		public object EndOfInterval
		{
			get
			{
				return this.ChildElements[1].Value;
			}
			set
			{
				this.ChildElements[1].Value = value;
			}
		}
	}
}
