/*
 * Checks that a business zone set on Time moves Time.Now to that zone's wall time, and that
 * SetTimezoneInfo stores the zone and clears it with null. Each test restores the zone, and the
 * fixed clock where one was set, in finally so later tests in the collection start clean.
 */
using Cyritia.Main.AdjustedTime;
using Xunit;

namespace Cyritia.Main.Mobile.Tests;

/// <summary>
/// Time keeps its business zone process-wide, so every test that sets it runs in the "Time"
/// collection and puts the zone back to none.
/// </summary>
[Collection("Time")]
public class TimeTests
{
    static readonly TimeZoneInfo PlusThree = TimeZoneInfo.CreateCustomTimeZone("Test+3", TimeSpan.FromHours(3), "Test+3", "Test+3");
    static readonly DateTime UtcNoon = new DateTime(2025, 6, 1, 12, 0, 0, DateTimeKind.Utc);

    [Fact]
    public void Now_InASetZone_IsTheWallTimeOfThatZone()
    {
        try
        {
            Time.SetTimeZoneInfoForTests(PlusThree);
            var offset = Time.Now - DateTime.UtcNow;
            // A minute either side of 180 allows for Time.Now and DateTime.UtcNow being read at
            // slightly different moments.
            Assert.InRange(offset.TotalMinutes, 179, 181);
        }
        finally
        {
            Time.SetTimeZoneInfoForTests(null);
        }
    }

    [Fact]
    public void SetTimezoneInfo_KeepsTheZoneOnAUtcClock_AndClearsItWithNull()
    {
        try
        {
            // A fixed UTC noon is set first so SetTimezoneInfo runs against a known UTC clock.
            Time.SetFixedNowForTests(UtcNoon);
            Time.SetTimezoneInfo(PlusThree);
            Assert.Same(PlusThree, Time.InternalTimeZoneInfo);

            Time.SetTimezoneInfo(null);
            Assert.Null(Time.InternalTimeZoneInfo);
            // With no zone set, TimeZoneInfo gives UTC while InternalTimeZoneInfo stays null.
            Assert.Same(TimeZoneInfo.Utc, Time.TimeZoneInfo);
        }
        finally
        {
            Time.ClearFixedNowForTests();
            Time.SetTimeZoneInfoForTests(null);
        }
    }
}
