using System;
using System.Runtime.InteropServices;

namespace Mediachase.Velbero.Data
{
	/// <summary>
	/// A daylight or standard time transition rule as stored in the registry's TZI data (the
	/// SYSTEMTIME layout): in Month, the Day-th (1 to 5, 5 meaning the last) DayOfWeek at the given
	/// time. A Month of 0 means that the zone has no transition.
	/// </summary>
	[StructLayout(LayoutKind.Sequential), Serializable]
	public struct DaylightLimit
	{
		public UInt16 Year;
		public UInt16 Month;
		public UInt16 DayOfWeek;
		public UInt16 Day;
		public UInt16 Hour;
		public UInt16 Minute;
		public UInt16 Second;
		public UInt16 Milliseconds;

		public DaylightLimit(UInt16 month, UInt16 dayOfWeek, UInt16 day, UInt16 hour)
		{
			Year = 0;
			Month = month;
			DayOfWeek = dayOfWeek;
			Day = day;
			Hour = hour;
			Minute = 0;
			Second = 0;
			Milliseconds = 0;
		}

		/// <summary>
		/// Gets a value indicating whether the rule is set.
		/// </summary>
		public bool Enabled
		{
			get { return Month != 0; }
		}
	}
}
