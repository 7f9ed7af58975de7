using System;

namespace Mediachase.Velbero.Data.Meta
{
	/// <summary>
	/// Resolves template filter values of the form "{Source:Key}", for example
	/// "{DateTime:TodayStart}", through the template source named by Source.
	/// </summary>
	public static class TemplateResolver
	{
		#region Resolve
		/// <summary>
		/// Resolves the specified template. A string that is not in braces is returned unchanged.
		/// </summary>
		/// <param name="template">The template.</param>
		/// <returns>The value of the template.</returns>
		public static object Resolve(string template)
		{
			if (template == null)
				throw new ArgumentNullException("template");

			int sepIndex = template.IndexOf(':');
			if (!template.StartsWith("{") || !template.EndsWith("}") || sepIndex == -1)
				return template;

			string sourceName = template.Substring(1, sepIndex - 1);
			string key = template.Substring(sepIndex + 1, template.Length - sepIndex - 2);

			return GetSource(sourceName).GetValue(key);
		}
		#endregion

		#region GetSource
		private static ITemplateSource GetSource(string sourceName)
		{
			switch (sourceName)
			{
				case "DateTime":
					return new DateTimeTemplateSource();
				default:
					throw new NotSupportedException(String.Format("Not supported template source, named '{0}'.", sourceName));
			}
		}
		#endregion
	}
}
