/*
 * Carries one surah's record: its Persian and Arabic names, place of revelation, other names,
 * positions in the mushaf and in revelation order, descriptive texts, virtues, ayah count and a
 * source reference, plus a list title.
 */
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace PrayerWidget
{
    public class SurahItem
    {
        public int id { get; set; }
        public string name_fa { get; set; } = "";
        public string name_ar { get; set; } = "";
        public string revelation_place { get; set; } = "";
        public List<string> other_names { get; set; } = new List<string>();
        public int order_mushaf { get; set; }
        /// <summary>
        /// Revelation order is nullable, so a record may lack it, while mushaf order always holds a
        /// number.
        /// </summary>
        public int? order_revelation { get; set; }
        public string importance { get; set; } = "";
        public string reason_of_revelation { get; set; } = "";
        public string objectives { get; set; } = "";
        public List<string> virtues { get; set; } = new List<string>();
        public int ayah_count { get; set; }
        public string source_ref { get; set; } = "";
        
        /// <summary>
        /// For id 2 and a name_fa of "X", the title reads "2. X".
        /// </summary>
        public string DisplayTitle => $"{id}. {name_fa}";
    }
}
