using System.Globalization;
using System.Text.Json;
using Xunit;

namespace PrayerWidget.Tests;

public class PlacesAndDataTests
{
    [Theory]
    [InlineData(36.2605, 59.6168, true)]  // Mashhad
    [InlineData(37.5527, 45.0761, true)]  // Urmia
    [InlineData(34.3482, 62.1997, false)] // Herat
    [InlineData(33.3152, 44.3661, false)] // Baghdad
    public void IranIsToldFromItsNeighbours(double lat, double lng, bool inside)
    {
        Assert.Equal(inside, GeoHelper.IsInsideIran(lat, lng));
    }

    [Fact]
    public void CountryGivesTheClockWhereLongitudeAloneWouldNot()
    {
        Assert.Equal("ES", GeoHelper.DetectCountryCode(40.4168, -3.7038));
        Assert.Equal(1, GeoHelper.GetTimezoneByCountry("ES"));
        Assert.Equal(0, GeoHelper.DetectTimezoneOffset(40.4168, -3.7038));
        // A point in open sea gives an empty code, not the nearest country's.
        Assert.Equal("", GeoHelper.DetectCountryCode(20.0, 62.0)); // Arabian Sea
    }

    [Theory]
    [InlineData(36.2605, 59.6168)] // Mashhad, in Turkmenistan's box
    [InlineData(34.3142, 47.0650)] // Kermanshah, in Iraq's box
    [InlineData(29.5918, 52.5837)] // Shiraz, in Saudi Arabia's box
    public void IranianPlacesGetIransOffsetBeforeANeighboursBox(double lat, double lng)
    {
        // These cities fall inside a neighbour's bounding box, so Iran has to be tested before the
        // neighbours.
        Assert.Equal(3.5, GeoHelper.DetectTimezoneOffset(lat, lng));
    }

    [Fact]
    public void OccasionsAreFoundOnTheirSolarAndLunarDays()
    {
        Assert.Contains("عید نوروز", EventManager.GetEventsForDate(new DateTime(2025, 3, 21)));

        var hijri = new HijriCalendar();
        // 1 Shawwal 1446, as the .NET HijriCalendar converts it.
        var eidAlFitr = hijri.ToDateTime(1446, 10, 1, 0, 0, 0, 0);
        Assert.Contains("عید سعید فطر", EventManager.GetEventsForDate(eidAlFitr));

        // A day with no occasion gives an empty list, not null.
        Assert.Empty(EventManager.GetEventsForDate(new DateTime(2025, 5, 5)));
    }

    [Fact]
    public void TodaysHadithFollowsTheDayOfTheYearAroundTheList()
    {
        var all = JsonSerializer.Deserialize<List<HadithItem>>(
            File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Data", "Hadis.json")))!;
        int day = DateTime.Now.DayOfYear;

        var (current, next) = HadithManager.GetTodayHadiths();

        // Day of year D takes item (D - 1) mod count and the next one D mod count. With 365 items,
        // day 365 gives item 364 and then item 0.
        Assert.Equal(all[(day - 1) % all.Count].id, current!.id);
        Assert.Equal(all[day % all.Count].id, next!.id);
    }

    [Fact]
    public void ReminderShowsThePersianDateTimeAndRepeat()
    {
        var reminder = new Reminder { TriggerTime = new DateTime(2024, 3, 20, 8, 5, 0), RepeatType = "Daily" };
        // The trigger day is 1403/01/01 in the Persian calendar. "Daily" adds its Persian label,
        // and "None" drops the bracket.
        Assert.Equal("1403/01/01 - 08:05 (روزانه)", reminder.FormattedTime);
        reminder.RepeatType = "None";
        Assert.Equal("1403/01/01 - 08:05", reminder.FormattedTime);
    }
}
