/*
 * Lists the titles of occasions that fall on a given date by comparing the date's Persian solar
 * and Hijri lunar month and day with entries in Data/monasebat.json next to the executable. Each
 * entry names its calendar through date_type, and entries with any other value are ignored. The
 * file is read again on every call. A missing file yields an empty list, and an unreadable or
 * malformed one yields whatever was collected before the failure.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text.Json;
using System.Globalization; // برای تشخیص دقیق ماه‌های شمسی

namespace PrayerWidget
{
    public static class EventManager
    {
        public static List<string> GetEventsForDate(DateTime date)
        {
            var events = new List<string>();
            string jsonPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "monasebat.json");

            if (!File.Exists(jsonPath)) return events;

            try
            {
                // استفاده از تقویم‌های استاندارد دات‌نت برای تعیین تاریخ
                PersianCalendar pc = new PersianCalendar();
                HijriCalendar hc = new HijriCalendar();

                // Both calendars convert the same Gregorian date; HijriCalendar is the .NET
                // tabular calendar, so its day can differ from an observed lunar date.
                int currentSolarMonth = pc.GetMonth(date);
                int currentSolarDay = pc.GetDayOfMonth(date);

                int currentLunarMonth = hc.GetMonth(date);
                int currentLunarDay = hc.GetDayOfMonth(date);

                string json = File.ReadAllText(jsonPath);
                using (JsonDocument doc = JsonDocument.Parse(json))
                {
                    foreach (JsonElement ev in doc.RootElement.EnumerateArray())
                    {
                        // Every entry needs all four properties with the expected types; a missing
                        // one throws, and the catch ends the scan, keeping the events found so
                        // far.
                        string dateType = ev.GetProperty("date_type").GetString();
                        int eventMonth = ev.GetProperty("month").GetInt32();
                        int eventDay = ev.GetProperty("day").GetInt32();
                        string title = ev.GetProperty("title").GetString();

                        if (dateType == "i") // مناسبت قمری
                        {
                            if (eventMonth == currentLunarMonth && eventDay == currentLunarDay)
                            {
                                events.Add(title);
                            }
                        }
                        else if (dateType == "j" || dateType == "p") // مناسبت شمسی
                        {
                            // Entries coded j and p are both matched against the solar month and
                            // day.
                            if (eventMonth == currentSolarMonth && eventDay == currentSolarDay)
                            {
                                events.Add(title);
                            }
                        }
                    }
                }
            }
            catch { /* اگر فایل خراب بود نادیده بگیر */ }

            return events;
        }
    }
}
