/*
 * Provides a TimeZone whose offsets and daylight-saving rules come from a BiasReader, built either
 * from explicit bias and transition values or from a Windows registry time zone entry through
 * LoadFromRegistry. GetDaylightChanges asks GetBiasSettings for the reader that applies to a year
 * and caches the resulting DaylightTime per year. GetUtcOffset builds on it and treats its input
 * as local wall-clock time, while ToLocalTime treats its input as universal time. When the
 * registry entry has a Dynamic DST subkey, GetBiasSettings reads that year's rule from the
 * registry, clamped to the FirstEntry..LastEntry range. Instances sort by zone bias and then by
 * description, and the static WindowsTimeZones property builds a WindowsTimeZoneCollection from
 * the NT Time Zones key once per process.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Serialization;
using Microsoft.Win32;

namespace Mediachase.Velbero.Data
{
	[Serializable()]
	public class UserTimeZone : TimeZone, IComparable<TimeZone>, IComparable, IDeserializationCallback
	{
		#region Const
        private const string WindowsTimeZoneKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Time Zones";
        /// <summary>
        /// Key under HKEY_LOCAL_MACHINE used both for the zone collection and for the per-year
        /// Dynamic DST data.
        /// </summary>
        private const string WindowsNTTimeZoneKey = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Time Zones";

        /// <summary>
        /// Subkey and value names read from one zone's registry entry; TZI holds the binary rule
        /// data handed to BiasReader.
        /// </summary>
        private const string DynamicDSTKey = "Dynamic DST";
        private const string FirstEntryKey = "FirstEntry";
        private const string LastEntryKey = "LastEntry";
        private const string DisplayKey = "Display";
        private const string StdKey = "Std";
        private const string DltKey = "Dlt";
        private const string TZIKey = "TZI";
		#endregion

        private string _displayName;
        private string _description;
        private string _standardName;
        private string _daylightName;
        /// <summary>
        /// Filled by GetDaylightChanges and keyed by year; it is not serialized, and field
        /// initializers do not run during deserialization, so OnDeserialization must recreate it.
        /// </summary>
        [NonSerialized()]
        private Dictionary<int, DaylightTime> cachedDaylightChanges = new Dictionary<int, DaylightTime>();
        private BiasReader _biasReader;
        private bool _isDaylightDynamic;
        /// <summary>
        /// Inclusive year range of the Dynamic DST entries; GetBiasSettings clamps years outside it
        /// to the nearest end.
        /// </summary>
        private int _firstDaylightEntry;
        private int _lastDaylightEntry;

        private string _name = string.Empty;

        /// <summary>
        /// Shared by all instances and assigned once by WindowsTimeZones.
        /// </summary>
        private static WindowsTimeZoneCollection _winTimeZones;

		#region .ctor
        /// <summary>
        /// Default .ctor required for Xml deserialization.
        /// </summary>
        protected UserTimeZone()
		{ }

		/// <summary>
		/// Create a new instance of a basic time zone.
        /// </summary>
        public UserTimeZone(
            string name,
            int bias,
            int daylightBias, int daylightMonth, int daylightDayOfWeek, int daylightDay, int daylightHour,
            int standardBias, int standardMonth, int standardDayOfWeek, int standardDay, int standardHour
            )
		{
            if (name == null)
                throw new ArgumentNullException("name");

            this.Name = name;
            // Both names get the zone name, so StandardName and DaylightName return the same
            // string.
            this.UpdateNames(name, name);

            // TimeZoneInfo takes the standard limit before the daylight limit, the reverse of this
            // constructor's parameter order, and each limit part is cast to UInt16.
            this.BiasReader = new BiasReader(
                new TimeZoneInfo(bias, standardBias, daylightBias,
                new DaylightLimit((UInt16)standardMonth, (UInt16)standardDayOfWeek, (UInt16)standardDay, (UInt16)standardHour),
                new DaylightLimit((UInt16)daylightMonth, (UInt16)daylightDayOfWeek, (UInt16)daylightDay, (UInt16)daylightHour)));
        }

        internal UserTimeZone(string name, TimeZoneInfo timeZoneInfo)
        {
            if (name == null)
                throw new ArgumentNullException("name");

            this.Name = name;
            // Only the standard name is set; _daylightName stays null, so DaylightName falls back
            // to StandardName. IsDaylightDynamic stays false, so GetBiasSettings returns this
            // reader for every year.
            _standardName = name;
            
            this.BiasReader = new BiasReader(timeZoneInfo);
        }

        public static UserTimeZone LoadFromRegistry(string name, RegistryKey data)
        {
            if (name == null)
                throw new ArgumentNullException("name");
            if (data == null)
                throw new ArgumentNullException("data");

            // The protected constructor leaves the fields empty; each one is filled from the
            // registry values below.
            UserTimeZone timeZone = new UserTimeZone();

            timeZone.Name = name;
            timeZone.DisplayName = (string)data.GetValue(DisplayKey);
            timeZone._standardName = (string)data.GetValue(StdKey);
            timeZone._daylightName = (string)data.GetValue(DltKey);
            timeZone.BiasReader = new BiasReader((byte[])data.GetValue(TZIKey));
            timeZone.IsDaylightDynamic = false;
            // Defaults span all years; they only matter once a Dynamic DST subkey sets
            // IsDaylightDynamic.
            timeZone.FirstDaylightEntry = Int32.MinValue;
            timeZone.LastDaylightEntry = Int32.MaxValue;

            // Check if DST is Dynamic
            string[] subkeyNames = data.GetSubKeyNames();

            foreach (string subkeyName in subkeyNames)
            {
                // Ordinal, case-sensitive match against the subkey name.
                if (subkeyName != DynamicDSTKey)
                    continue;

                timeZone.IsDaylightDynamic = true;

                using (RegistryKey dynamicKey = data.OpenSubKey(subkeyName))
                {
                    // Both values are unboxed to int, so the cast throws if either is missing or
                    // is not a DWORD.
                    timeZone.FirstDaylightEntry = (int)dynamicKey.GetValue(FirstEntryKey);
                    timeZone.LastDaylightEntry = (int)dynamicKey.GetValue(LastEntryKey);
                }
            }

            return timeZone;
        }
		#endregion

		#region Public Properties
        public string Name
        {
            [DebuggerStepThrough()]
            get { return this._name; }
            [DebuggerStepThrough()]
            set { this._name = value; }
        }

        public string DisplayName
        {
            [DebuggerStepThrough()]
            get { return this._displayName; }
            [DebuggerStepThrough()]
            set
            {
                this._displayName = value;

                // Takes the text after a "(GMT)" or "(GMT+hh:mm)" prefix and a space, e.g.
                // "(GMT-05:00) Eastern" gives "Eastern"; a name without that prefix leaves
                // Description unchanged.
                Match match = Regex.Match(this._displayName, @"\(GMT(?:[\+\-]\d\d\:\d\d)?\)\s(?<Dscr>.*)");
                if (match.Success)
                    this.Description = match.Groups["Dscr"].Value;
            }
        }

        public string Description
        {
            [DebuggerStepThrough()]
            get { return this._description; }
            [DebuggerStepThrough()]
            set { this._description = value; }
        }
		
		#region Overrides
		
        public override string StandardName
        {
            [DebuggerStepThrough()]
            get { return this._standardName; }
        }

        public override string DaylightName
        {
            [DebuggerStepThrough()]
            get
            {
                // A null or empty daylight name falls back to the standard name.
                if(String.IsNullOrEmpty(_daylightName))
                    return StandardName;
                return _daylightName;
            }
        }
		#endregion

        protected BiasReader BiasReader
        {
            get { return _biasReader; }
            set { _biasReader = value; }
        }

        protected bool IsDaylightDynamic
        {
            get { return _isDaylightDynamic; }
            set { _isDaylightDynamic = value; }
        }

        protected int FirstDaylightEntry
        {
            get { return _firstDaylightEntry; }
            set { _firstDaylightEntry = value; }
        }

        protected int LastDaylightEntry
        {
            get { return _lastDaylightEntry; }
            set { _lastDaylightEntry = value; }
        }
		
		#endregion

        public static WindowsTimeZoneCollection WindowsTimeZones
        {
            [DebuggerStepThrough()]
            get
            {
                // Double-checked locking: the inner check stops a thread that waited on the lock
                // from loading the collection a second time.
                if (_winTimeZones == null)
                    lock (typeof(WindowsTimeZoneCollection))
                    {
                        if (_winTimeZones == null)
                            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(WindowsNTTimeZoneKey))
                            {
                                _winTimeZones = new WindowsTimeZoneCollection(key);
                            }
                    }

                return _winTimeZones;
            }
        }

		#region Public Methods

        public void UpdateNames(string standartName, string daylightName)
        {
            this._standardName = standartName;
            this._daylightName = daylightName;
        }

        public override string ToString()
        {
            return this.Name;
        }

        public override DateTime ToLocalTime(DateTime time)
        {
            // Local values are taken as already in this zone and returned unchanged; Utc and
            // Unspecified values are treated as universal time.
            if (time.Kind == DateTimeKind.Local)
                return time;

            // The offset is chosen using DST bounds shifted to UTC, e.g. 12:00 UTC with a +01:00
            // bias inside DST (delta one hour) gives +02:00 and 14:00 Local.
            TimeSpan offset = this.GetUtcOffsetFromUniversalTime(time);

            long newTicks = time.Ticks + offset.Ticks;
            long maxValueTicks = DateTime.MaxValue.Ticks;

            // This check will not work right for UTC dates close to the maxValue and Local
            // dates close to the MaxValue

            if (newTicks > maxValueTicks)
                return new DateTime(maxValueTicks, DateTimeKind.Local);

            // Results outside the DateTime range are clamped to its ends instead of throwing.
            if (newTicks < 0)
                return new DateTime(0, DateTimeKind.Local);

            return new DateTime(newTicks, DateTimeKind.Local);
        }

        public override DateTime ToUniversalTime(DateTime time)
        {
            // The base TimeZone conversion uses GetUtcOffset, so converting back to UTC follows
            // the local-time rules of GetUtcOffset.
            return base.ToUniversalTime(time);
        }

        public override DaylightTime GetDaylightChanges(int year)
        {
            // Same year range DateTime supports.
            if (year < 1 || year > 9999)
                throw new ArgumentOutOfRangeException("year");

            DaylightTime daylightChanges;

            // The lock makes lookup and insert one step, so concurrent callers compute each year
            // only once per instance.
            lock (this.cachedDaylightChanges)
            {
                daylightChanges = null;
                if (this.cachedDaylightChanges.TryGetValue(year, out daylightChanges))
                    return daylightChanges;

                // For dynamic zones the reader depends on the year, which is why the cache is
                // keyed by year.
                BiasReader biasReader = this.GetBiasSettings(year);
                daylightChanges = biasReader.GetDaylightChanges(year);

                this.cachedDaylightChanges.Add(year, daylightChanges);
                return daylightChanges;
            }
        }

        public override TimeSpan GetUtcOffset(DateTime time)
        {
            // Utc values need no offset; Local and Unspecified values are read as wall-clock time
            // in this zone.
            if (time.Kind == DateTimeKind.Utc)
                return TimeSpan.Zero;

            int timeYear = time.Year;
            DaylightTime daylightChanges = this.GetDaylightChanges(timeYear);
            BiasReader biasReader = this.GetBiasSettings(timeYear);

            // TimeZone.IsDaylightSavingTime tests the time against the year's Start and End as
            // local times.
            if (!IsDaylightSavingTime(time, daylightChanges))
            {
                return biasReader.ZoneBias;
            }

            return biasReader.ZoneBias + daylightChanges.Delta;
        }

        private TimeSpan GetUtcOffsetFromUniversalTime(DateTime time)
        {
            int timeYear = time.Year;
            DaylightTime daylightChanges = this.GetDaylightChanges(timeYear);
            BiasReader biasReader = this.GetBiasSettings(timeYear);

            TimeSpan baseBias = biasReader.ZoneBias;

            // No DST change in that year, so only the base bias applies.
            if (daylightChanges == null || daylightChanges.Delta.Ticks == 0)
                return baseBias;


            // Start is local standard time and End is local daylight time, so End also drops the
            // delta. E.g. bias +1h, delta 1h, Start 02:00 becomes 01:00 UTC and End 03:00 becomes
            // 01:00 UTC.
            DateTime start = daylightChanges.Start - baseBias;
            DateTime end = daylightChanges.End - baseBias - daylightChanges.Delta;

            bool isDst = false;

            if (start > end)
            {
                // In southern hempisphere, the daylight saving time starts later in the
                // year than it ends. In this case, the time range will be reversed (i.e. 
                // will be from january 1st this year until end time, and from start time to
                // the end of the year.
                isDst = time < end || time >= start;
            }
            else
            {
                // In northern hempisphere, the daylight saving time starts sooner in the 
                // year than it ends. In this case, the time range will be correct
                // (i.e. from start time to end time).
                isDst = time >= start && time < end;
            }

            return (isDst) ? baseBias + daylightChanges.Delta : baseBias;
        }

        private BiasReader GetBiasSettings(int year)
        {
            // Fixed rules: the same reader serves every year.
            if (!this.IsDaylightDynamic)
                return this.BiasReader;

            // Years outside the recorded range use the first or last entry's rules.
            if (year < this.FirstDaylightEntry)
                year = this.FirstDaylightEntry;
            else if (year > this.LastDaylightEntry)
                year = this.LastDaylightEntry;

            Dictionary<int, BiasReader> cachedReaders = null;
            string readersCacheKey;

            lock (this.Name)
            {
                readersCacheKey = this.Name + " Dynamic DST data";
                if (cachedReaders == null)
                {
                    cachedReaders = new Dictionary<int, BiasReader>();
                }
            }

            BiasReader bias = null;

            lock (cachedReaders)
            {
                if (cachedReaders.TryGetValue(year, out bias))
                    return bias;

                // The Dynamic DST subkey of this zone holds one value per year, named by the
                // year's decimal digits.
                string registryKey = WindowsNTTimeZoneKey;
                registryKey += string.Format(@"\{0}\Dynamic DST", this.Name);

                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(registryKey))
                {
                    byte[] data = (byte[])key.GetValue(year.ToString());

                    // A year without its own value falls back to the zone's base TZI rules.
                    bias = data == null ? this.BiasReader : new BiasReader(data);
                }

                cachedReaders.Add(year, bias);
            }

            return bias;
        }
		#endregion

        int IComparable.CompareTo(object other)
		{
            // Null sorts before any zone.
            if (other == null)
                return 1;

			// The other object must be of this runtime type or derived from it, otherwise
			// ArgumentException is thrown.
			if (!this.GetType().IsInstanceOfType(other))
				throw new ArgumentException(null, "other");

			UserTimeZone that = (UserTimeZone)other;

            TimeSpan currentZoneBias = BiasReader.ZoneBias;
            TimeSpan zoneBiasOther = that.BiasReader.ZoneBias;

            // Equal biases are ordered by description, case-insensitive under the invariant
            // culture, so sorted lists group by offset and then by name.
            if (currentZoneBias == zoneBiasOther)
                return StringComparer.InvariantCultureIgnoreCase.Compare(this._description, that._description);

			return currentZoneBias.CompareTo(zoneBiasOther);
		}
        int IComparable<TimeZone>.CompareTo(TimeZone other)
        {
            // Shares one ordering with the non-generic CompareTo, including the ArgumentException
            // for a TimeZone that is not of this type.
            return ((IComparable)this).CompareTo(other);
        }

        void IDeserializationCallback.OnDeserialization(object sender)
        {
            // The cache is NonSerialized and would be null after deserialization, making
            // GetDaylightChanges fail on its lock.
            this.cachedDaylightChanges = new Dictionary<int, DaylightTime>();
        }
    }
}
