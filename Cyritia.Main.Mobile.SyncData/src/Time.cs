using System;
using NodaTime;

// ReSharper disable once CheckNamespace
namespace Cyritia.Main.Mobile.SyncData
{
#pragma warning disable CA2211

  /// <summary>
  /// Uses <see cref="Cyritia.Main.AdjustedTime.Time"/> as its base, because it sometimes adjusts time with Adjusted.Now for time travelling,
  /// (for testing purposes) but it tries not to use Adjusted.Now in other places, so a method which uses dateTime.Date, must use adjusted
  /// dateTime.Date. But to add Time Zone functionality, this class uses <see cref="DateTime.Now"/>, instead of <see cref="Cyritia.Main.AdjustedTime.Time.Now"/> as
  /// the base. This REST call is on Anti-freeze, so found that a day schedule is shown starting 4 hours early.
  /// </summary>
  public class Time
  {
    private static TimeZoneInfo? _timeZoneInfo;

    /// <summary>
    /// Bookmark - this is the current time zone for the user.
    /// This TimeZoneInfo is derived from the UserLog data in the REST call. Each time the user logs in, the time zone id of the
    /// time zone might have changed, because the user might be in a different country. The User.WebInterFace needs to
    /// call this setter each so that the whole application's DateTime data is adjusted for the current location of the
    /// user.
    /// </summary>
    public static TimeZoneInfo? TimeZoneInfo
    {
      get => _timeZoneInfo;
      set
      {
        if (_timeZoneInfo != value)
        {
          DateTime now = Now;
          if (value is null || now != now.ToUniversalTime())
          {
            _timeZoneInfo = null;
            return;
          }

          _timeZoneInfo = value;
        }
      }
    }

    public static void SetTimeZoneInfoForTests(TimeZoneInfo tzi)
    {
      _timeZoneInfo = tzi;
    }

    /// <summary>
    /// Bookmark Now - should only be accessed by sync data.  It converts the LAD's UTC time to LocalTime using the
    /// LAD's ccountry's time zone.
    /// </summary>
    public static DateTime Now => _timeZoneInfo is null
      ? DateTime.Now
      : TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, _timeZoneInfo);

    public static LocalDate TodayLocalDate => new LocalDate(Today.Year, Today.Month, Today.Day);

    public static DateTime NowHourAndMinutes => new DateTime(Now.Year, Now.Month, Now.Day, Now.Hour, Now.Minute, 0);

    /// <summary>
    /// base: Now.Date since the base Adjusted.Now.Date might have have hours and seconds with value
    /// </summary>
    public static DateTime Today => Now.Date;

    public static DateTime UtcNow => DateTime.UtcNow;

    public static string FormatAsTimePlusDaysRelativeToNow(DateTime? dt)
    {
      if (dt is null)
        return "";

      int n;
      DateTime dtDateOnlyValue = dt.Value.Date;
      n = dtDateOnlyValue.Subtract(Cyritia.Main.AdjustedTime.Time.Today).Days;
      if (n > 0)
      {
        dtDateOnlyValue = dt.Value;
        return dtDateOnlyValue.ToShortTimeString() + " +" + n.ToString() + "d";
      }
      else if (n < 0)
      {
        dtDateOnlyValue = dt.Value;
        return dtDateOnlyValue.ToShortTimeString() + " " + n.ToString() + "d";
      }
      dtDateOnlyValue = dt.Value;
      return dtDateOnlyValue.ToShortTimeString();
    }

    public static string FormatAsTimeYesterdayOrDate(DateTime? dt)
    {
      if (dt is null)
        return "";

      DateTime dtDateOnlyValue = dt.Value.Date;
      if (dtDateOnlyValue.Subtract(Cyritia.Main.AdjustedTime.Time.Today).Days == -1)
      {
        dtDateOnlyValue = dt.Value;
        return dtDateOnlyValue.ToShortTimeString() + " yesterday";
      }
      else
      {
        dtDateOnlyValue = dt.Value;
        return dtDateOnlyValue.ToShortTimeString();
      }
    }

    #region Time Zone Adjustment related methods

    public static DateTime? ConvertTime(DateTime? dateTime, TimeZoneInfo sourceTimeZone, TimeZoneInfo destinationTimeZone)
    {
      if (dateTime is null)
        return null;
      return ConvertTime(dateTime.Value, sourceTimeZone, destinationTimeZone);
    }

    public static DateTime ConvertTime(DateTime dateTime, TimeZoneInfo sourceTimeZone, TimeZoneInfo destinationTimeZone)
    {
      return TimeZoneInfo.ConvertTime(dateTime, sourceTimeZone, destinationTimeZone);
    }

    public static DateTime? ConvertTimeFromUtc(DateTime? dateTime, TimeZoneInfo destinationTimeZone)
    {
      if (dateTime is null)
        return null;
      return ConvertTimeFromUtc(dateTime.Value, destinationTimeZone);
    }

    public static DateTime ConvertTimeFromUtc(DateTime dateTime, TimeZoneInfo destinationTimeZone)
    {
      if (_timeZoneInfo is null)
      {
#if DEBUG
        throw new Exception("_timeZone == null");
#else
        return TimeZoneInfo.ConvertTimeFromUtc(dateTime, destinationTimeZone);
#endif
      }

      // Return _timeZone.convert(datetime)
      // https://stackoverflow.com/questions/3028421/timezoneinfo-converttime-from-est-to-central-standard-time
      DateTime dt = new(dateTime.Ticks, DateTimeKind.Unspecified);
      if (destinationTimeZone == System.TimeZoneInfo.Local)
        return TimeZoneInfo.ConvertTime(dt, TimeZoneInfo.Utc, _timeZoneInfo);
      else
        return TimeZoneInfo.ConvertTime(dt, TimeZoneInfo.Utc, destinationTimeZone);
    }

    public static DateTime? ConvertTimeToUtc(DateTime? dateTime, TimeZoneInfo sourceTimeZone)
    {
      if (dateTime is null)
        return null;
      return ConvertTimeToUtc(dateTime.Value, sourceTimeZone);
    }

    public static DateTime ConvertTimeToUtc(DateTime dateTime, TimeZoneInfo sourceTimeZone)
    {
      return TimeZoneInfo.ConvertTimeToUtc(dateTime, sourceTimeZone);
    }

    public static DateTime? ConvertTimeToUtc(DateTime? dateTime)
    {
      if (dateTime is null)
        return null;
      return ConvertTimeToUtc(dateTime.Value);
    }

    public static DateTime ConvertTimeToUtc(DateTime dateTime)
    {
      if (_timeZoneInfo is null)
      {
#if DEBUG
        throw new Exception("_timeZone == null");
#else
        return TimeZoneInfo.ConvertTimeToUtc(dateTime);
#endif
      }

      if (dateTime.Kind == DateTimeKind.Utc)
        return dateTime;
      DateTime dt = new(dateTime.Ticks, DateTimeKind.Unspecified);
      return TimeZoneInfo.ConvertTime(dt, _timeZoneInfo, TimeZoneInfo.Utc);
    }

    /// <summary>
    /// If forceUTC = false (default) - Convert a DateTime to local time, incorrectly reported as UTC, to LocalTime. The Sync REST calls all return
    /// LocalTime values incorrectly reported as UTC values. With forceUTC = false, uses <see cref="ConvertTimeFromUtc(System.DateTime, System.TimeZoneInfo)"/>
    /// to perform the conversion.
    /// If forceUTC = true - Convert a DateTime to local time, IF the Kind is UTC and return the LocalTime using <see cref="ConvertTimeFromUtc(System.DateTime, System.TimeZoneInfo)"/>
    /// </summary>
    public static DateTime CyritiaToLocalTime(DateTime dateTime, bool forceUTC = false)
    {
      if (_timeZoneInfo is null)
      {
#if DEBUG
        throw new Exception("_timeZone == null");
#else
        return dateTime.ToLocalTime();
#endif
      }

      if (!forceUTC && dateTime.Kind == DateTimeKind.Local)
        return dateTime;

      // Return _timeZone.convert(datetime)
      // https://stackoverflow.com/questions/3028421/timezoneinfo-converttime-from-est-to-central-standard-time
      return ConvertTimeFromUtc(dateTime, TimeZoneInfo.Local);
    }

    /// <summary>
    /// Convert a DateTime to universal time - but if the DateTime is already converted to Universal time (Kind == Utc)
    /// just return the value.
    /// </summary>
    public static DateTime CyritiaToUniversalTime(DateTime dateTime)
    {
      if (_timeZoneInfo is null)
      {
#if DEBUG
        throw new Exception("_timeZone == null");
#else
        return dateTime.ToUniversalTime();
#endif
      }

      if (dateTime.Kind == DateTimeKind.Utc)
        return dateTime;

      // Return _timeZone.convert(datetime)
      // https://stackoverflow.com/questions/3028421/timezoneinfo-converttime-from-est-to-central-standard-time
      return ConvertTimeToUtc(dateTime);
    }

    #endregion
  }

#pragma warning restore CA2211
}
