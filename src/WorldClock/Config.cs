/*
 * Wraps the application's isolated storage settings with typed store and read helpers, and uses
 * them to expose three chosen time zones and their titles. Each zone is stored only as its Id.
 * Reading one goes through GetTimeZoneInfo, which looks the Id up in TimeZones.LstTimeZones and
 * picks a default when no Id is stored or the list lacks it. Titles fall back to the zone's
 * ShortName, so reading a title can also trigger a zone lookup. Results depend on
 * TimeZones.FillList having run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.IO.IsolatedStorage;
using WordClock;

namespace WorldClock
{
    public static class Config
    {

        static IsolatedStorageSettings Settings = IsolatedStorageSettings.ApplicationSettings;
        /// <summary>
        /// Help appends page names directly to this base, so it needs its trailing slash.
        /// </summary>
        public static string SiteAddress = "http://timeapp.example/";

        /// <summary>
        /// Adds or replaces the value and saves to storage on every call, so each change is written
        /// at once.
        /// </summary>
        public static void StoreSetting<TValue>(string settingName, TValue value)
        {
            if (Settings.Contains(settingName) == false)
            {
                Settings.Add(settingName, value);
            }
            else
            {
                Settings[settingName] = value;
            }

            Settings.Save();

        }

        /// <summary>
        /// The cast throws InvalidCastException when the stored value has another type, e.g.
        /// reading an int setting as a string.
        /// </summary>
        public static bool TryGetSetting<TValue>(string settingName, out TValue value)
        {
            if (Settings.Contains(settingName))
            {
                value = (TValue)Settings[settingName];
                return true;
            }

            value = default(TValue);
            return false;
        }

        public static TValue GetSettingOrReturnDefault<TValue>(string settingName, TValue defaultvalue)
        {
            if (Settings.Contains(settingName))
            {
                return (TValue)Settings[settingName];
            }

            return defaultvalue;
        }

        /// <summary>
        /// The getter does not return null: an empty list yields a placeholder, and a stored Id is
        /// used only when the list contains it. The setter keeps only value.Id, so a null value
        /// throws.
        /// </summary>
        public static TimeZones.WorldClockTimeZoneInfo TimeZone1
        {
            get
            {
                return GetTimeZoneInfo("TimeZone1",1); //middle one
            }
            set
            {
                StoreSetting<int>("TimeZone1", value.Id);
            }
        }

        public static TimeZones.WorldClockTimeZoneInfo TimeZone2
        {
            get
            {
                // GetTimeZoneInfo clamps 50 to the last index, so with fewer than 51 zones this is
                // the last zone in sorted order.
                return GetTimeZoneInfo("TimeZone2", 50); //top one
            }
            set
            {
                StoreSetting<int>("TimeZone2", value.Id);
            }
        }

        public static TimeZones.WorldClockTimeZoneInfo TimeZone3
        {
            get
            {
                return GetTimeZoneInfo("TimeZone3",2); //bottom one
            }
            set
            {
                StoreSetting<int>("TimeZone3", value.Id);
            }
        }

        public static string Title1
        {
            get
            {
                string str = string.Empty;
                if (!TryGetSetting<string>("Title1", out str))
                {

                    // With no stored title, the zone's ShortName is used.
                    return TimeZone1.ShortName;
                }
                return str;
            }
            set
            {

                StoreSetting<string>("Title1", value);


            }
        }

        public static string Title2
        {
            get
            {
                string str = string.Empty;
                if (!TryGetSetting<string>("Title2", out str))
                {
                    return TimeZone2.ShortName;
                }
                return str;
            }
            set
            {

                StoreSetting<string>("Title2", value);


            }
        }

        public static string Title3
        {
            get
            {
                string str = string.Empty;
                if (!TryGetSetting<string>("Title3", out str))
                {
                    return TimeZone3.ShortName;
                }
                return str;
            }
            set
            {

                StoreSetting<string>("Title3", value);


            }
        }


        /// <summary>
        /// Returns the zone whose Id is stored under name. Failing that, TimeZone1 tries to match
        /// the phone's local zone, and the others take the zone at defaultindex.
        /// </summary>
        private static TimeZones.WorldClockTimeZoneInfo GetTimeZoneInfo(string name, int defaultindex)
        {
            if (TimeZones.LstTimeZones == null || TimeZones.LstTimeZones.Count == 0)
            {
                // Placeholder built from the phone's local zone, with Id -1, Offset 0 and no
                // daylight saving, so DayLightSavingDelta returns 0 for it.
                return new TimeZones.WorldClockTimeZoneInfo { DisplayName = TimeZoneInfo.Local.DisplayName, UTC = TimeZoneInfo.Local.StandardName, ShortName = TimeZoneInfo.Local.StandardName, DayLightSaving = false, Id = -1, Offset = 0 };
            }

            // With 10 zones, a defaultindex of 50 becomes 9.
            if (defaultindex > TimeZones.LstTimeZones.Count - 1) defaultindex = TimeZones.LstTimeZones.Count - 1;
            int tz = -1;
            // A stored Id that the list lacks, such as the placeholder's -1, counts as none stored.
            if (TryGetSetting<int>(name, out tz) == false || !TimeZones.LstTimeZones.Any(o => o.Id == tz))
            {
                if (name == "TimeZone1")
                {
                    TimeZoneInfo info = TimeZoneInfo.Local;

                   // Offset is matched in minutes, e.g. a phone at UTC+8 has TotalMinutes 480.
                   // BaseUtcOffset leaves daylight saving out.
                   List<TimeZones.WorldClockTimeZoneInfo> sameOffset = TimeZones.LstTimeZones.Where(o => o.Offset == info.BaseUtcOffset.TotalMinutes).ToList();
                    if (sameOffset.Count > 0)
                    {
                        // A zone with the same display name is preferred; otherwise the first zone
                        // with that offset in sorted order is used.
                        List<TimeZones.WorldClockTimeZoneInfo> sameName = sameOffset.Where(o => o.DisplayName == info.DisplayName).ToList();
                        if (sameName.Count() > 0)
                        {
                            return sameName.First();
                        }
                        else
                        {
                            return sameOffset.First();

                        }
                    }
                    else
                    {
                        return TimeZones.LstTimeZones[defaultindex];
                    }


                }
                else
                {
                    return TimeZones.LstTimeZones[defaultindex];
                }
            }
            else
            {

                // The Any check above guarantees a match here, so the result is not null.
                return TimeZones.LstTimeZones.Where(o => o.Id == tz).FirstOrDefault();

            }


        }
    }
}
