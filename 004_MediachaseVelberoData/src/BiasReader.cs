/*
 * Reads bias values from a TimeZoneInfo object, either loaded from raw bytes or handed in, and
 * turns its minute counts into TimeSpans with the sign flipped. GetDaylightChanges builds a year's
 * daylight window from the DaylightDate and StandardDate rules.
 */
using System;
using System.Globalization;

namespace Mediachase.Velbero.Data
{
	[Serializable]
	public class BiasReader
	{
		private TimeZoneInfo _data;
		private TimeSpan _tmpZoneBias = TimeSpan.Zero;
		private int _tmpZoneBiadKey = 0;

		public BiasReader(byte[] rawData)
		{
			if (rawData == null)
				throw new ArgumentNullException("rawData");

			TimeZoneInfo = TimeZoneInfo.LoadFromRawData(rawData);
		}

		internal BiasReader(TimeZoneInfo timeZoneInfo)
		{
			TimeZoneInfo = timeZoneInfo;
		}

		public BiasReader()
		{
		}

		internal TimeZoneInfo TimeZoneInfo
		{
			get { return _data; }
			set { _data = value; }
		}

		/// <summary>
		/// Recomputes only when Bias differs from the cached key, so a Bias of 300 minutes gives a
		/// span of minus five hours. The initial key of 0 already matches the initial zero span.
		/// </summary>
		public virtual TimeSpan ZoneBias
		{
			[System.Diagnostics.DebuggerStepThrough]
			get
			{
				if (_tmpZoneBiadKey == TimeZoneInfo.Bias)
					return _tmpZoneBias;
				else
				{
					_tmpZoneBiadKey = TimeZoneInfo.Bias;
					_tmpZoneBias = new TimeSpan(0, -TimeZoneInfo.Bias, 0);
					return _tmpZoneBias;
				}
			}
		}

		public virtual TimeSpan DaylightBias
		{
			[System.Diagnostics.DebuggerStepThrough]
			get { return new TimeSpan(0, -TimeZoneInfo.DaylightBias, 0); }
		}

		public virtual DaylightTime GetDaylightChanges(int year)
		{
			DateTime daylightStart = GetParticularDay(year, TimeZoneInfo.DaylightDate);
			DateTime daylightEnd = GetParticularDay(year, TimeZoneInfo.StandardDate);

			if (daylightStart == DateTime.MinValue || daylightEnd == DateTime.MinValue)
			{
				return new DaylightTime(DateTime.MinValue, DateTime.MinValue, TimeSpan.Zero);
			}
			else
				return new DaylightTime(daylightStart, daylightEnd, DaylightBias);
		}

		/// <summary>
		/// Finds the rule's Day-th occurrence of its DayOfWeek in the month. For a month starting
		/// on a Friday with Sunday wanted, i = 0 - 5 + 7 = 2, which gives the 3rd. Day 5 then adds
		/// 28 days to reach the 31st. In a 30-day month that spills into the next month, so the
		/// result steps back to the 24th.
		/// </summary>
		internal DateTime GetParticularDay(int year, DaylightLimit rule)
		{
			if (!rule.Enabled)
				return DateTime.MinValue;

			DateTime day = new DateTime(year, rule.Month, 1, rule.Hour, rule.Minute, rule.Second, rule.Milliseconds, DateTimeKind.Local);
			int i = rule.DayOfWeek - (int)day.DayOfWeek;
			if (i < 0)
				i += 7;
			day = day.AddDays(i);
			day = day.AddDays((rule.Day - 1) * 7);
			if (day.Month == rule.Month)
				return day;
			return day.AddDays(-7);
		}
	}
}
