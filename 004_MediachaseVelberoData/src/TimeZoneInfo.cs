using System;
using System.Runtime.InteropServices;

namespace Mediachase.Velbero.Data
{
	#region TimeZoneInfo
	/// <summary>
	/// Time Zone Information
	/// </summary>
	[StructLayout(LayoutKind.Sequential), Serializable]
	internal struct TimeZoneInfo
	{
		public TimeZoneInfo(int bias, int standardBias, int daylightBias, DaylightLimit standardDate, DaylightLimit daylightDate)
		{
			Bias = bias;
			StandardBias = standardBias;
			DaylightBias = daylightBias;
			StandardDate = standardDate;
			DaylightDate = daylightDate;
		}
		/// <summary>
		/// Loads time zone from the registry data
		/// </summary>
		/// <param name="rawData">Raw registry data</param>
		/// <returns>time zone information</returns>
		public static TimeZoneInfo LoadFromRawData(byte[] rawData)
		{
			// Validate the raw data
			TimeZoneInfo timeZoneInfo = new TimeZoneInfo();
			// The raw bytes must match the marshalled size of the struct exactly, or an
			// ArgumentException is thrown before any copy.
			if (rawData.Length != Marshal.SizeOf(timeZoneInfo))
				throw new ArgumentException(null, "rawData");

			// Place the TZ information into our TimeZoneInformation structure
			GCHandle pinnedRawData = GCHandle.Alloc(rawData, GCHandleType.Pinned);
			// The array is pinned so the GC cannot move it while PtrToStructure reads from its
			// address. The finally block always frees the handle, even when the copy throws.
			try
			{
				// The fields are copied in declaration order because of LayoutKind.Sequential.
				// Reordering or adding fields changes the size check and the byte mapping.
				timeZoneInfo = (TimeZoneInfo) Marshal.PtrToStructure(pinnedRawData.AddrOfPinnedObject(), typeof(TimeZoneInfo));
			}
			finally
			{
				pinnedRawData.Free();
			}

			// return the results
			return timeZoneInfo;
		}

		/// <summary>
		/// The current bias for local time translation on this computer, in minutes. 
		/// The bias is the difference, in minutes, between Coordinated Universal Time (UTC) and local time. 
		/// All translations between UTC and local time are based on the following formula: UTC = local time + bias
		/// </summary>
		public Int32 Bias;
		/// <summary>
		/// Bias value to be used during local time translations that occur during standard time. 
		/// This member is ignored if a value for the StandardDate member is not supplied.
		/// </summary>
		public Int32 StandardBias;
		/// <summary>
		/// Bias value to be used during local time translations that occur during daylight saving time. 
		/// This member is ignored if a value for the DaylightDate member is not supplied.
		/// </summary>
		public Int32 DaylightBias;
		/// <summary>
		/// A DaylightLimit structure that contains a date and local time that describe when the transition from daylight time to standard time occurs on this operating system. 
		/// If this date is not specified, the wMonth member in the DaylightLimit structure must be zero. 
		/// If this date is specified, the DaylightDate value in the DaylightLimit structure must not be zero.
		/// </summary>
		public DaylightLimit StandardDate;
		/// <summary>
		/// A DaylightLimit structure that contains a date and local time that describe when the transition from standard time to daylight time occurs on this operating system. 
		/// If this date is not specified, the wMonth member in the DaylightLimit structure must be zero. 
		/// If this date is specified, the StandardDate value in the DaylightLimit structure must not be zero.
		/// </summary>
		public DaylightLimit DaylightDate;
	}
	#endregion
}
