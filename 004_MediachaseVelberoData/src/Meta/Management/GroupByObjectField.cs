using System;
using Mediachase.Velbero.Data.Meta.Management;
using System.Xml.Serialization;

namespace Mediachase.Velbero.Data.Meta.Management
{
	#region GroupByObjectField
	/// <summary>
	/// Describes how one field is shown in a grouped row: by a literal or by an aggregate function.
	/// </summary>
	[Serializable()]
	public class GroupByObjectField
	{
		public const string MinFunction = "MIN";
		public const string MaxFunction = "MAX";
		public const string SumFunction = "SUM";
		public const string AvgFunction = "AVG";
		public const string CountFunction = "COUNT";

		private string _name;
		/// <summary>
		/// Gets or sets the name.
		/// </summary>
		/// <value>The name.</value>
		public string Name
		{
			get { return _name; }
			set { _name = value; }
		}

		private string _valueSource = String.Empty;
		/// <summary>
		/// Gets or sets the value source.
		/// </summary>
		/// <value>The value source.</value>
		public string ValueSource
		{
			get { return _valueSource; }
			set { _valueSource = value; }
		}

		ValueSourceType _valueSourceType = ValueSourceType.None;
		/// <summary>
		/// Gets or sets the type of the value source.
		/// </summary>
		/// <value>The type of the value source.</value>
		public ValueSourceType ValueSourceType
		{
			// If the type is unset, it is inferred: any of the five function names
			// (case-sensitive, e.g. "SUM") means Function, and anything else, including an empty
			// string, means Custom (the source text is the value).
			get
			{
				if (_valueSourceType == ValueSourceType.None)
					return ValueParameterIsFunction(ValueSource) ? ValueSourceType.Function : ValueSourceType.Custom;
				else
					return _valueSourceType;
			}
			set { _valueSourceType = value; }
		}

		bool _hideChildValues = false;
		/// <summary>
		/// Gets or sets a value indicating whether [hide child values].
		/// </summary>
		/// <value>
		/// 	<c>true</c> if [hide child values]; otherwise, <c>false</c>.
		/// </value>
		public bool HideChildValues
		{
			get { return _hideChildValues; }
			set { _hideChildValues = value; }
		}

		/// <summary>
		/// Values the parameter is function.
		/// </summary>
		/// <param name="valueParameter">The value parameter.</param>
		/// <returns></returns>
		static bool ValueParameterIsFunction(string valueParameter)
		{
			// A null value matches no case and is treated as a literal.
			switch (valueParameter)
			{
				case MinFunction:
				case MaxFunction:
				case SumFunction:
				case CountFunction:
				case AvgFunction:
					return true;
			}
			return false;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="GroupByObjectField"/> class.
		/// </summary>
		public GroupByObjectField() { }
		/// <summary>
		/// Initializes a new instance of the <see cref="GroupByObjectField"/> class.
		/// </summary>
		/// <param name="fieldName">Name of the field.</param>
		public GroupByObjectField(string fieldName)
		{
			_name = fieldName;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="GroupByObjectField"/> class.
		/// </summary>
		/// <param name="fieldName">Name of the field.</param>
		/// <param name="valueSourceType">Type of the value source.</param>
		/// <param name="valueSource">The value source.</param>
		public GroupByObjectField(string fieldName, ValueSourceType valueSourceType, string valueSource)
		{
			_name = fieldName;
			_valueSourceType = valueSourceType;
			_valueSource = valueSource;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="GroupByObjectField"/> class.
		/// </summary>
		/// <param name="fieldName">Name of the field.</param>
		/// <param name="valueSourceType">Type of the value source.</param>
		/// <param name="valueSource">The value source.</param>
		/// <param name="hideChildValues">if set to <c>true</c> [hide child values].</param>
		public GroupByObjectField(string fieldName, ValueSourceType valueSourceType, string valueSource, bool hideChildValues)
		{
			_name = fieldName;
			_valueSourceType = valueSourceType;
			_valueSource = valueSource;
			_hideChildValues = hideChildValues;
		}
 
	}
	#endregion
}
