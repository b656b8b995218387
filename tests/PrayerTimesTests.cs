/*
 * Checks PrayerTimesCalculator through two entry points. GetPrayerTimesForDate gives a day with
 * Persian keys and Persian-digit times for set coordinates. GetPrayerTimes is the query form: it
 * takes a city name or coordinates plus text for the date, method and Asr school, and answers
 * Latin keys with a status code. Query hides the out value these tests do not check.
 */
using Xunit;

namespace PrayerWidget.Tests;

public class PrayerTimesTests
{
    /// <summary>
    /// This is the key order expected from the query form; it is compared with the result's Keys in
    /// sequence.
    /// </summary>
    private static readonly string[] LatinKeys =
        { "Roozeh", "Azan Sobh", "Tolooe Khorshid", "Azan Zohr", "Azan Asr", "Azan Maghreb", "Azan Eshae", "Nimeh Shab" };

    private static PrayerTimesCalculator Tehran() => new() { Latitude = 35.6892, Longitude = 51.3890 };

    private static Dictionary<string, string>? Query(string city, double? lat, double? lng, string date, string method, string asr, out int code) =>
        new PrayerTimesCalculator().GetPrayerTimes(city, lat, lng, date, method, asr, out _, out code);

    [Fact]
    public void DayTimesForTehranComeInTheWidgetsOrderWithPersianDigits()
    {
        var times = Tehran().GetPrayerTimesForDate(new DateTime(2024, 3, 20), PrayTime.Tehran, PrayTime.Shafii);

        Assert.Equal(new[] { "احتیاط روزه", "اذان صبح", "طلوع آفتاب", "اذان ظهر", "اذان عصر", "اذان مغرب", "اذان عشاء", "نیمه شب" }, times.Keys);
        Assert.Equal("۱۲:۱۲", times["اذان ظهر"]);
        Assert.Equal("۰۶:۰۸", times["طلوع آفتاب"]);
        Assert.Equal("۰۴:۴۴", times["اذان صبح"]);
        // In this case the fasting-caution time sits ten minutes before Fajr: 04:34 against 04:44.
        Assert.Equal("۰۴:۳۴", times["احتیاط روزه"]);
        Assert.Equal(PrayerKeys.All, times.Keys.Select(PrayerKeys.FromAdhan).Where(k => k != ""));

        var hanafi = Tehran().GetPrayerTimesForDate(new DateTime(2024, 3, 20), PrayTime.Tehran, PrayTime.Hanafi);
        // The times have the same width and Persian digits ascend by code point, so an ordinal
        // compare orders them. The Hanafi shadow rule gives the later Asr.
        Assert.True(string.CompareOrdinal(hanafi["اذان عصر"], times["اذان عصر"]) > 0);
    }

    [Fact]
    public void TomorrowsFajrIsTheFajrOfTomorrowsDay()
    {
        var tomorrow = Tehran().GetPrayerTimesForDate(DateTime.Today.AddDays(1), PrayTime.Karachi, PrayTime.Hanafi);
        Assert.Equal(tomorrow["اذان صبح"], Tehran().GetTomorrowFajr(PrayTime.Karachi, PrayTime.Hanafi));
    }

    [Fact]
    public void CityQueryAnswersTheTimesOfItsCoordinates()
    {
        // Query dates are Persian-calendar text with Latin digits and slashes.
        var byName = Query("مشهد", null, null, "1403/01/01", "tehran", "", out int code);
        Assert.Equal(200, code);
        Assert.Equal(LatinKeys, byName!.Keys);
        Assert.Equal(byName, Query("", 36.2605, 59.6168, "1403/01/01", "tehran", "", out _));
        // A name that is not found does not give Madrid's coordinates Iran's clock.
        Assert.Equal(Query("", 40.4168, -3.7038, "1403/01/01", "tehran", "", out _),
            Query("ناکجاآباد", 40.4168, -3.7038, "1403/01/01", "tehran", "", out _));

        // Arabic yeh and kaf find the Persian entries.
        Assert.Equal(Query("شیراز", null, null, "", "", "", out _), Query("شيراز", null, null, "", "", "", out code));
        Assert.Equal(200, code);
        Assert.NotNull(Query("كرمان", null, null, "", "", "", out code));
        Assert.Equal(200, code);
    }

    [Theory]
    [InlineData("", null, null, "", "", 400)]
    [InlineData("ناکجاآباد", null, null, "", "", 404)]
    [InlineData("", 91.0, 51.0, "", "", 400)]
    [InlineData("تهران", null, null, "1403-01-01", "", 400)]
    [InlineData("تهران", null, null, "۱۴۰۳/۰۱/۰۱", "", 400)]
    [InlineData("تهران", null, null, "1402/12/30", "", 400)]
    [InlineData("تهران", null, null, "1403/12/30", "", 200)]
    [InlineData("تهران", null, null, "1403/13/01", "", 400)]
    [InlineData("تهران", null, null, "", "hanbali", 400)]
    public void CityQueryRefusesWhatItCannotAnswer(string city, double? lat, double? lng, string date, string method, int expected)
    {
        Query(city, lat, lng, date, method, "", out int code);
        Assert.Equal(expected, code);
    }

    [Fact]
    public void ExplicitAsrSchoolOverridesTheMethodsDefault()
    {
        string Asr(string method, string asr) => Query("تهران", null, null, "1403/01/01", method, asr, out _)!["Azan Asr"];

        // Every method defaults to the Hanafi shadow, so shafii gives an earlier Asr and hanafi the same.
        Assert.True(string.CompareOrdinal(Asr("jafari", "shafii"), Asr("jafari", "")) < 0);
        Assert.Equal(Asr("jafari", ""), Asr("jafari", "hanafi"));
        // The text maliki gives the same Asr as leaving the school empty.
        Assert.Equal(Asr("jafari", ""), Asr("jafari", "maliki"));
    }
}
