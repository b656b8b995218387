/*
 * View-ready forecast rows whose text fields start with placeholders, so an unfilled row shows a
 * default icon and dashes instead of empty or null text.
 */
namespace PrayerWidget;

public class WeatherHourlyItem
{
    public string Time { get; set; } = "";
    public string IconText { get; set; } = "🌤️";
    public string TempText { get; set; } = "--°";
    public string RainText { get; set; } = "";
}

public class WeatherDailyItem
{
    public string DayName { get; set; } = "";
    public string IconText { get; set; } = "🌤️";
    public string Condition { get; set; } = "";
    public string MaxTempText { get; set; } = "--";
    public string MinTempText { get; set; } = "--";
}
