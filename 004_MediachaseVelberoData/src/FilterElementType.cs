using System;

namespace Mediachase.Velbero.Data
{
	/// <summary>
	/// Represents the type of <c>FilterElement</c>.
	/// </summary>
	[Serializable]
	public enum FilterElementType
	{
		/// <summary>
		/// Abstract element.
		/// </summary>
		Abstract,
		/// <summary>
		/// Element: field = value.
		/// </summary>
		Equal,
		/// <summary>
		/// Element: field != value.
		/// </summary>
		NotEqual,
		/// <summary>
		/// Element: field &lt; value.
		/// </summary>
		Less,
		/// <summary>
		/// Element field &lt;= value.
		/// </summary>
		LessOrEqual,
		/// <summary>
		/// Element field &gt; value.
		/// </summary>
		Greater,
		/// <summary>
		/// Element field &gt;= value.
		/// </summary>
		GreaterOrEqual,
		/// <summary>
		/// Element: field is null.
		/// </summary>
		IsNull,
		/// <summary>
		/// Element: field is not null.
		/// </summary>
		IsNotNull,
		/// <summary>
		/// Element field in (values).
		/// </summary>
		In,
		/// <summary>
		/// Element field not in (values).
		/// </summary>
		NotIn,
		/// <summary>
		/// Element: field like pattern.
		/// </summary>
		Like,
		/// <summary>
		/// Element: field not like pattern.
		/// </summary>
		NotLike,
		/// <summary>
		/// Element field between leftValue and rightValue.
		/// </summary>
		Between,
		/// <summary>
		/// Element exists (select field, ...).
		/// </summary>
		Exists,
		/// <summary>
		/// Element not exists (select field, ...).
		/// </summary>
		NotExists,
		/// <summary>
		/// Block, combined with ||.
		/// </summary>
		OrBlock,
		/// <summary>
		/// Block, combined with &amp;&amp;.
		/// </summary>
		AndBlock,
		/// <summary>
		/// Custom element.
		/// </summary>
		Custom,
		/// <summary>
		/// Element: field like %pattern%.
		/// </summary>
		Contains,
		/// <summary>
		/// Element: field not like %pattern%.
		/// </summary>
		NotContains,
		/// <summary>
		/// Element: field like pattern%.
		/// </summary>
		StartsWith,
		/// <summary>
		/// Element: field not like pattern%.
		/// </summary>
		NotStartsWith,
		/// <summary>
		/// Element: field like %pattern.
		/// </summary>
		EndsWith,
		/// <summary>
		/// Element: field not like %pattern.
		/// </summary>
		NotEndsWith
	}

}
