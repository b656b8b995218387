/*
 * Holds a chosen province and city with their coordinates, a location method number and three
 * on/off settings; reminders start enabled, while audio and topmost start disabled.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace PrayerWidget
{
    public class SavedLocation
    {
        public string ProvinceName { get; set; } = "";
        public string CityName { get; set; } = "";
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public int LocationMethod { get; set; }
        public bool IsReminderMasterEnabled { get; set; } = true;
        public bool IsAudioEnabled { get; set; } = false;
        public bool IsTopmostEnabled { get; set; } = false;
    }
}
