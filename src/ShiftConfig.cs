/*
 * Describes a repeating shift rotation with a start date kept as separate year, month and day
 * numbers, a flag for showing it in the calendar, and an ordered list of parts, each with a label,
 * a short code and a count.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace PrayerWidget
{
    public class ShiftPart
    {
        public string Type { get; set; } = "روزکار (ر)";
        public string Code { get; set; } = "R";
        public int Count { get; set; } = 1;
    }

    public class ShiftConfig
    {
        public int StartYear { get; set; }
        public int StartMonth { get; set; }
        public int StartDay { get; set; }
        public bool ShowInCalendar { get; set; } = true;
        /// <summary>
        /// A new instance starts with two parts: one R entry, then one O entry.
        /// </summary>
        public List<ShiftPart> Pattern { get; set; } = new List<ShiftPart>
        {
            new ShiftPart { Type = "روزکار (ر)", Code = "R", Count = 1 },
            new ShiftPart { Type = "استراحت (ا)", Code = "O", Count = 1 }
        };
    }
}
