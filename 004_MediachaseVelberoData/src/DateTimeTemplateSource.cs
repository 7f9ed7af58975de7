using System;

namespace Mediachase.Velbero.Data
{
	/// <summary>
	/// Provides template sources for DateTime specific keys.
	/// </summary>
	public class DateTimeTemplateSource : ITemplateSource
	{
		#region constructors
		/// <summary>
		/// Initializes a new instance of the <see cref="DateTimeTemplateSource"/> class.
		/// </summary>
		public DateTimeTemplateSource()
		{ }
		#endregion

		#region public methods

		/// <summary>
		/// Gets the value that is sources for specified key.
		/// </summary>
		/// <param name="key">The key.</param>
		/// <returns>Source.</returns>
		public virtual object GetValue(string key)
		{
			// Each start key has a bare alias, for example Today and TodayStart. Ends are
			// exclusive: TodayEnd is tomorrow at midnight.
			switch (key)
			{
				#region "Start Dates"
				case "Today":
				case "TodayStart":
					return System.DateTime.Today;

				case "Yesterday":
				case "YesterdayStart":
					return System.DateTime.Today.AddDays(-1);

				case "ThisWeek":
				case "ThisWeekStart":
					// The week starts on Monday and ends on Sunday (0 in DayOfWeek). Today and Now
					// are read separately and can straddle midnight.
					return System.DateTime.Today.AddDays(-(((int)System.DateTime.Now.DayOfWeek + 6) % 7));

				case "LastWeek":
				case "LastWeekStart":
					return System.DateTime.Today.AddDays(-(((int)System.DateTime.Now.DayOfWeek + 6) % 7) - 7);

				case "ThisMonth":
				case "ThisMonthStart":
					return System.DateTime.Today.AddDays(1 - System.DateTime.Now.Day);

				case "LastMonth":
				case "LastMonthStart":
					// Example: on 15 March, the first of March minus one month gives 1 February.
					return System.DateTime.Today.AddDays(1 - System.DateTime.Now.Day).AddMonths(-1);

				case "ThisYear":
				case "ThisYearStart":
					return System.DateTime.Today.AddDays(1 - System.DateTime.Now.DayOfYear);

				case "LastYear":
				case "LastYearStart":
					return System.DateTime.Today.AddDays(1 - System.DateTime.Now.DayOfYear).AddYears(-1);
				#endregion
				#region "End Dates"
				case "TodayEnd":
					return System.DateTime.Today.AddDays(1);

				case "YesterdayEnd":
					return System.DateTime.Today;

				// The this-period end keys all give tomorrow at midnight, so the range stops at
				// today instead of the end of the period.
				case "ThisWeekEnd":
					return System.DateTime.Today.AddDays(1);

				case "LastWeekEnd":
					return System.DateTime.Today.AddDays(-(((int)System.DateTime.Now.DayOfWeek + 6) % 7));

				case "ThisMonthEnd":
					return System.DateTime.Today.AddDays(1);

				case "LastMonthEnd":
					return System.DateTime.Today.AddDays(1 - System.DateTime.Now.Day);

				case "ThisYearEnd":
					return System.DateTime.Today.AddDays(1);	// this works but it's not what want

				case "LastYearEnd":
					return System.DateTime.Today.AddDays(1 - System.DateTime.Now.DayOfYear);	// this works but it's not what want
				#endregion

				default:
					throw new NotSupportedException(String.Format("Not supported parameter of DateTime template source, named '{0}'.", key));
			}
		}
		#endregion

		#region ITemplateSource Members

		object ITemplateSource.GetValue(string key)
		{
			return GetValue(key);
		}

		#endregion
	}
}
