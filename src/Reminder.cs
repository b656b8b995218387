/*
 * Holds one reminder's trigger time, message, repeat kind, fired flag and sound path, and builds
 * the text shown for it with the date in the Persian calendar.
 */
using System;
using System.Globalization;

namespace PrayerWidget
{
    public class Reminder
    {
        public DateTime TriggerTime { get; set; }
        public string Message { get; set; } = "";
        public string RepeatType { get; set; } = "None"; // "None", "Daily", "Monthly", "Yearly"
        public bool IsTriggered { get; set; }
        public string SoundPath { get; set; } = "";

        public string FormattedTime
        {
            get
            {
                // The date is shown in the Persian (Shamsi) calendar.
                PersianCalendar pc = new PersianCalendar();
                // Month and day are zero-padded to two digits, so Shamsi month 3, day 5 prints as
                // 03/05.
                string dateStr = $"{pc.GetYear(TriggerTime)}/{pc.GetMonth(TriggerTime):00}/{pc.GetDayOfMonth(TriggerTime):00}";
                string timeStr = $"{TriggerTime.Hour:00}:{TriggerTime.Minute:00}";
                // Only an exact, case-sensitive match of "Daily", "Monthly" or "Yearly" adds a
                // tag; "None" and any other value add nothing.
                string repeatTag = RepeatType == "Daily" ? " (روزانه)" : (RepeatType == "Monthly" ? " (ماهانه)" : (RepeatType == "Yearly" ? " (سالانه)" : ""));
                return dateStr + " - " + timeStr + repeatTag;
            }
        }
    }
}
