/*
 * Loads a list of hadiths from a JSON file beside the executable and hands out two of them per
 * day, picked by the day of the year. GetTodayHadiths calls Load itself, so callers need no
 * set-up. The list and the loaded flag are static, so every caller shares them.
 */
using System;
using System.Collections.Generic;

namespace PrayerWidget;

public class HadithItem
{
    public int id { get; set; }
    public string arabic { get; set; } = "";
    public string persian { get; set; } = "";
}

public static class HadithManager
{
    private static List<HadithItem> _allHadiths = new List<HadithItem>();
    private static bool _loaded = false;

    public static void Load()
    {
        if (_loaded) return;
        try
        {
            string path = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "Hadis.json");
            // Data\Hadis.json is tried first, then Hadis.json in the executable folder. With
            // neither file, or on any read or parse error, _loaded stays false, so the next call
            // tries again.
            if (!System.IO.File.Exists(path))
            {
                // Fallback directly under executable folder
                string fallback = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Hadis.json");
                if (System.IO.File.Exists(fallback))
                    path = fallback;
                else
                    return;
            }

            string json = System.IO.File.ReadAllText(path);
            if (string.IsNullOrWhiteSpace(json)) return;

            var options = new System.Text.Json.JsonSerializerOptions
            {
                PropertyNameCaseInsensitive = true,
                AllowTrailingCommas = true,
                ReadCommentHandling = System.Text.Json.JsonCommentHandling.Skip
            };
            _allHadiths = System.Text.Json.JsonSerializer.Deserialize<List<HadithItem>>(json, options) ?? new List<HadithItem>();
            _loaded = true;
        }
        catch
        {
            _allHadiths = new List<HadithItem>();
        }
    }

    public static (HadithItem? current, HadithItem? next) GetTodayHadiths()
    {
        Load();
        if (_allHadiths.Count == 0) return (null, null);

        var now = DateTime.Now;
        int dayIndex = now.DayOfYear;
        int count = _allHadiths.Count;
        
        // Days run from 1, so day 1 takes index 0. With 40 hadiths, day 40 gives current 39 and
        // next 0, wrapping to the start.
        int currentIndex = (dayIndex - 1) % count;
        int nextIndex = (dayIndex) % count;
        
        return (_allHadiths[currentIndex], _allHadiths[nextIndex]);
    }
}
