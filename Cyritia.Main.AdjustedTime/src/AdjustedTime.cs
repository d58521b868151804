/*
 * Supplies the program's current time and converts between UTC and local time, optionally through
 * one process-wide override zone held in a static field. When the override is null, members fall
 * back to the machine's local zone through the framework. When it is set, Now, the UTC conversions
 * and the Cyritia helpers treat local time as the override zone. Tests can pin Now per async flow
 * and set the override without any check.
 */
using Microsoft.Extensions.DependencyInjection;
using NodaTime;
using System;
using System.Threading;

namespace Cyritia.Main.AdjustedTime
{
    public static class ServicesConfiguration
    {
        public static void RegisterServices(IServiceCollection services)
        {
        }
    }

    public class Time
    {
        /// <summary>
        /// Override zone shared by all callers. Null means the machine's local zone is used.
        /// </summary>
        private static TimeZoneInfo __timeZoneInfo = null;

        public static TimeZoneInfo InternalTimeZoneInfo
        {
            get
            {
                return __timeZoneInfo;
            }
        }

        public static TimeZoneInfo TimeZoneInfo
        {
            // Never null. With no override this falls back to UTC, not to the machine zone as Now
            // does.
            get { return __timeZoneInfo ?? TimeZoneInfo.Utc; }
        }

        public static void SetTimezoneInfo(TimeZoneInfo timeZoneInfo)
        {
            // validate only for current date
            DateTime dateToCheck = Now;

            // DateTime equality compares ticks only. The override is therefore kept only when Now
            // equals its UTC conversion. For a Local value from DateTime.Now, that means the
            // machine offset is zero at this moment. A pinned test time of kind Utc passes
            // unchanged. Otherwise, or when the argument is null, the override is cleared.
            if (timeZoneInfo == null ||
                dateToCheck != dateToCheck.ToUniversalTime())
            {
                __timeZoneInfo = null;
            }
            else
            {
                __timeZoneInfo = timeZoneInfo;
            }
        }

        public static void SetTimeZoneInfoForTests(TimeZoneInfo tzi)
        {
            __timeZoneInfo = tzi;
        }

        /// <summary>
        /// AsyncLocal keeps the pinned time per async flow, so a value set inside one test's flow
        /// is not seen by unrelated flows.
        /// </summary>
        private static readonly AsyncLocal<DateTime?> __fixedNowForTests = new AsyncLocal<DateTime?>();

        public static void SetFixedNowForTests(DateTime fixedNow)
        {
            __fixedNowForTests.Value = fixedNow;
        }

        public static void ClearFixedNowForTests()
        {
            __fixedNowForTests.Value = null;
        }

        public static DateTime Now
        {
            get
            {
                // A pinned test time wins over both zone paths and keeps whatever Kind the caller
                // gave it.
                if (__fixedNowForTests.Value.HasValue)
                {
                    return __fixedNowForTests.Value.Value;
                }

                if (InternalTimeZoneInfo == null)
                {
                    return DateTime.Now;
                }
                else
                {
                    return TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, InternalTimeZoneInfo);
                }
            }
        }

        public static LocalDate TodayLocalDate
        {
            get
            {
                return new LocalDate(Today.Year, Today.Month, Today.Day);
            }
        }

        public static DateTime NowHourAndMinutes
        {
            // Drops seconds and sub-second ticks, so 14:37:52.3 becomes 14:37:00.
            get { return new DateTime(Now.Year, Now.Month, Now.Day, Now.Hour, Now.Minute, 0); }
        }

        public static DateTime Today
        {
            get { return Now.Date; }
        }

        public static DateTime UtcNow
        {
            get { return DateTime.UtcNow; }
        }

        public static string FormatAsTimePlusDaysRelativeToNow(DateTime? dt)
        {
            if (!dt.HasValue) { return ""; }

            // This is the whole-day difference between calendar dates, ignoring the time of day. A
            // value at 00:10 tomorrow gives 1 even if it is only minutes away.
            var daysFromNow = dt.Value.Date.Subtract(Today).Days;

            if (daysFromNow > 0) { return dt.Value.ToShortTimeString() + " +" + daysFromNow.ToString() + "d"; }
            // The negative number supplies its own minus sign, so two days ago yields the time
            // followed by " -2d".
            if (daysFromNow < 0) { return dt.Value.ToShortTimeString() + " " + daysFromNow.ToString() + "d"; }

            return dt.Value.ToShortTimeString();
        }

        public static string FormatAsTimeYesterdayOrDate(DateTime? dt)
        {
            if (!dt.HasValue) { return ""; }

            var daysFromNow = dt.Value.Date.Subtract(Today).Days;

            // Only a date exactly one day back gets a suffix. Every other date, past or future,
            // returns just the time.
            if (daysFromNow == -1) { return dt.Value.ToShortTimeString() + " yesterday"; }

            return dt.Value.ToShortTimeString();
        }

        public static DateTime? ConvertTime(DateTime? dateTime, TimeZoneInfo sourceTimeZone, TimeZoneInfo destinationTimeZone)
        {
            // Null passes straight through as null, as in the other nullable overloads.
            if (!dateTime.HasValue) { return null; }
            return ConvertTime(dateTime.Value, sourceTimeZone, destinationTimeZone);
        }

        public static DateTime ConvertTime(DateTime dateTime, TimeZoneInfo sourceTimeZone, TimeZoneInfo destinationTimeZone)
        {
            return TimeZoneInfo.ConvertTime(dateTime, sourceTimeZone, destinationTimeZone);
        }

        public static DateTime? ConvertTimeFromUtc(DateTime? dateTime, TimeZoneInfo destinationTimeZone)
        {
            if (!dateTime.HasValue) { return null; }
            return ConvertTimeFromUtc(dateTime.Value, destinationTimeZone);
        }

        public static DateTime ConvertTimeFromUtc(DateTime dateTime, TimeZoneInfo destinationTimeZone)
        {
            if (InternalTimeZoneInfo == null)
            {
                return TimeZoneInfo.ConvertTimeFromUtc(dateTime, destinationTimeZone);
            }

            // Resetting Kind to Unspecified lets ConvertTime accept the ticks with a UTC source. A
            // Local-kind value paired with a UTC source would make it throw.
            DateTime dateTimeUnspecified = new DateTime(dateTime.Ticks, DateTimeKind.Unspecified);

            // A request for the machine zone is redirected to the override, so Local means the
            // override zone here.
            if (destinationTimeZone == TimeZoneInfo.Local)
            {
                return TimeZoneInfo.ConvertTime(dateTimeUnspecified, TimeZoneInfo.Utc, InternalTimeZoneInfo);
            }

            return TimeZoneInfo.ConvertTime(dateTimeUnspecified, TimeZoneInfo.Utc, destinationTimeZone);
        }

        public static DateTime? ConvertTimeToUtc(DateTime? dateTime, TimeZoneInfo sourceTimeZone)
        {
            if (!dateTime.HasValue) { return null; }
            return ConvertTimeToUtc(dateTime.Value, sourceTimeZone);
        }

        public static DateTime ConvertTimeToUtc(DateTime dateTime, TimeZoneInfo sourceTimeZone)
        {
            return TimeZoneInfo.ConvertTimeToUtc(dateTime, sourceTimeZone);
        }

        public static DateTime? ConvertTimeToUtc(DateTime? dateTime)
        {
            if (!dateTime.HasValue) { return null; }
            return ConvertTimeToUtc(dateTime.Value);
        }

        public static DateTime ConvertTimeToUtc(DateTime dateTime)
        {
            if (InternalTimeZoneInfo == null)
            {
                return TimeZoneInfo.ConvertTimeToUtc(dateTime);
            }

            // Utc values need no conversion. Any other Kind has its ticks read as wall time in the
            // override zone.
            if (dateTime.Kind == DateTimeKind.Utc) { return dateTime; }

            DateTime dateTimeUnspecified = new DateTime(dateTime.Ticks, DateTimeKind.Unspecified);

            return TimeZoneInfo.ConvertTime(dateTimeUnspecified, InternalTimeZoneInfo, TimeZoneInfo.Utc);
        }

        // Cyritia specific methods that convert to the system time zone and are needed to unit test with unharmed conversion methods

        public static DateTime CyritiaToLocalTime(DateTime dateTime, bool forceUTC = false)
        {
            if (InternalTimeZoneInfo == null)
            {
                return dateTime.ToLocalTime();
            }

            // for optimization
            if (!forceUTC && dateTime.Kind == DateTimeKind.Local)
            {
                return dateTime;
            }

            return ConvertTimeFromUtc(dateTime, TimeZoneInfo.Local);
        }

        public static DateTime CyritiaToUniversalTime(DateTime dateTime)
        {
            if (InternalTimeZoneInfo == null)
            {
                // Without an override the framework treats Unspecified values as machine local
                // time.
                return dateTime.ToUniversalTime();
            }

            if (dateTime.Kind == DateTimeKind.Utc) { return dateTime; }

            return ConvertTimeToUtc(dateTime);
        }
    }
}
