using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace PrayerWidget
{
    /// <summary>
    /// کلیدهای داخلی نمازها.
    /// این مقدارها در فایل ذخیره می‌شوند و باید ثابت بمانند.
    /// </summary>
    public static class PrayerKeys
    {
        /// <summary>
        /// The prayer keys also serve as keys in the Qada and Mosque dictionaries stored in the
        /// file.
        /// </summary>
        public const string Fajr    = "fajr";
        public const string Dhuhr   = "dhuhr";
        public const string Asr     = "asr";
        public const string Maghrib = "maghrib";
        public const string Isha    = "isha";

        public static readonly string[] All =
        {
            Fajr, Dhuhr, Asr, Maghrib, Isha
        };

        public static string Label(string key)
        {
            switch (key)
            {
                case Fajr:    return "صبح";
                case Dhuhr:   return "ظهر";
                case Asr:     return "عصر";
                case Maghrib: return "مغرب";
                case Isha:    return "عشاء";
                default:      return key;
            }
        }

        public static string FullLabel(string key)
        {
            return "نماز " + Label(key);
        }

        public static string AdhanKey(string key)
        {
            switch (key)
            {
                case Fajr:    return "اذان صبح";
                case Dhuhr:   return "اذان ظهر";
                case Asr:     return "اذان عصر";
                case Maghrib: return "اذان مغرب";
                case Isha:    return "اذان عشاء";
                default:      return "";
            }
        }

        /// <summary>
        /// FromAdhan is the reverse of AdhanKey and returns "" for labels it does not know,
        /// including the Latin keys returned by GetPrayerTimes.
        /// </summary>
        public static string FromAdhan(string adhanLabel)
        {
            switch (adhanLabel)
            {
                case "اذان صبح":  return Fajr;
                case "اذان ظهر":  return Dhuhr;
                case "اذان عصر":  return Asr;
                case "اذان مغرب": return Maghrib;
                case "اذان عشاء": return Isha;
                default:          return "";
            }
        }
    }

    /// <summary>رکورد یک روز: برای هر نماز یک وضعیت.</summary>
    public class PrayerDayRecord
    {
        public string Date { get; set; } = "";   // YYYY-MM-DD
        /// <summary>
        /// The status is stored as an int, where 0 means not recorded, 1 performed and 2 made up
        /// (qada); the statistics count only 1 and 2.
        /// </summary>
        public int Fajr    { get; set; }
        public int Dhuhr   { get; set; }
        public int Asr     { get; set; }
        public int Maghrib { get; set; }
        public int Isha    { get; set; }

        public int Get(string key)
        {
            switch (key)
            {
                case PrayerKeys.Fajr:    return Fajr;
                case PrayerKeys.Dhuhr:   return Dhuhr;
                case PrayerKeys.Asr:     return Asr;
                case PrayerKeys.Maghrib: return Maghrib;
                case PrayerKeys.Isha:    return Isha;
                // An unknown key reads as Unset, so it counts as missed in AutoQada.
                default:                 return (int)PrayerStatus.Unset;
            }
        }

        public void Set(string key, PrayerStatus status)
        {
            int v = (int)status;
            switch (key)
            {
                case PrayerKeys.Fajr:    Fajr = v;    return;
                case PrayerKeys.Dhuhr:   Dhuhr = v;   return;
                case PrayerKeys.Asr:     Asr = v;     return;
                case PrayerKeys.Maghrib: Maghrib = v; return;
                // Set does nothing for an unknown key.
                case PrayerKeys.Isha:    Isha = v;    return;
            }
        }

        /// <summary>
        /// هر پنج نماز به صورت انجام‌شده ثبت شده باشد.
        /// </summary>
        [JsonIgnore]
        public bool IsComplete => Fajr == (int)PrayerStatus.Done && Dhuhr == (int)PrayerStatus.Done
            && Asr == (int)PrayerStatus.Done && Maghrib == (int)PrayerStatus.Done && Isha == (int)PrayerStatus.Done;

        [JsonIgnore]
        public int PerformedCount
        {
            get
            {
                int[] arr = { Fajr, Dhuhr, Asr, Maghrib, Isha };
                // Made-up prayers count as performed, but IsComplete requires all five to be Done,
                // so a day with any qada breaks the streak.
                return arr.Count(v => v == (int)PrayerStatus.Done || v == (int)PrayerStatus.AsQada);
            }
        }

        /// <summary>روزی که هیچ نمازی ثبت نشده باشد — در فایل نگه داشته نمی‌شود.</summary>
        [JsonIgnore]
        public bool IsEmpty => Fajr == (int)PrayerStatus.Unset && Dhuhr == (int)PrayerStatus.Unset
            && Asr == (int)PrayerStatus.Unset && Maghrib == (int)PrayerStatus.Unset && Isha == (int)PrayerStatus.Unset;

        /// <summary>
        /// آیا این نماز در مسجد خوانده شده؟
        /// </summary>
        public bool IsMosque(string key)
        {
            return Mosque.TryGetValue(key, out var v) && v;
        }

        public void SetMosque(string key, bool value)
        {
            // Only true entries are stored; clearing one removes the key so the file stays small.
            if (value) Mosque[key] = true;
            else Mosque.Remove(key);
        }

        /// <summary>
        /// نمازهایی که در مسجد خوانده شده‌اند.
        /// هرگز آن را null نکنید.
        /// </summary>
        public Dictionary<string, bool> Mosque { get; set; } = new Dictionary<string, bool>();
    }

    /// <summary>فایل کامل ذخیره‌سازی.</summary>
    public class PrayerLogFile
    {
        public int Version { get; set; } = 1;
        public Dictionary<string, PrayerDayRecord> Days { get; set; }
            = new Dictionary<string, PrayerDayRecord>();
        /// <summary>تعداد قضاهای اصلاح‌دستی (مثلاً کاربر قبل از نصب نمازها را قضا کرده).</summary>
        public Dictionary<string, int> Qada { get; set; }
            = new Dictionary<string, int>();
    }

    /// <summary>خواندن/نوشتن فایل قضا + تجمیع آمار.</summary>
    public class PrayerLogStore
    {
        private readonly string _path;
        public PrayerLogFile Data { get; private set; }

        public static PrayerLogStore Shared { get; } = new PrayerLogStore();

        public PrayerLogStore(string? path = null)
        {
            // Shared always uses DefaultPath; other paths exist only for separate instances.
            _path = path ?? DefaultPath;
            Data = Load();
            EnsureQadaDefaults();
        }

        public static string DefaultPath =>
            Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "PrayerWidget",
                "prayer_log.json");

        private PrayerLogFile Load()
        {
            try
            {
                // A missing, unreadable or corrupt file gives an empty log. A bad file is first
                // copied aside (below), so the next Save does not destroy its history.
                if (File.Exists(_path))
                {
                    string json = File.ReadAllText(_path);
                    var file = JsonSerializer.Deserialize<PrayerLogFile>(json);
                    if (file != null)
                    {
                        // The fields are filled in if they come out null after deserialising,
                        // because JSON that contains null overrides the initialisers.
                        file.Days ??= new Dictionary<string, PrayerDayRecord>();
                        file.Qada ??= new Dictionary<string, int>();
                        // فایل‌های قدیمی ممکن است فیلد Mosque نداشته باشند.
                        foreach (var d in file.Days.Values)
                        {
                            if (d is null) continue;
                            d.Mosque ??= new Dictionary<string, bool>();
                        }
                        return file;
                    }
                }
            }
            catch
            {
                // فایل خراب: شروع با فایل خالی
                try { File.Copy(_path, _path + "." + DateTime.Now.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture) + ".bak"); }
                catch { }
            }
            return new PrayerLogFile();
        }

        private void EnsureQadaDefaults()
        {
            // Each prayer gets a manual qada entry of 0 if it is missing, and this is saved on the
            // next Save.
            foreach (var k in PrayerKeys.All)
                if (!Data.Qada.ContainsKey(k))
                    Data.Qada[k] = 0;
        }

        public void Save()
        {
            try
            {
                string dir = Path.GetDirectoryName(_path);
                if (!string.IsNullOrEmpty(dir))
                    Directory.CreateDirectory(dir);
                var opts = new JsonSerializerOptions { WriteIndented = true };
                // Errors during writing are swallowed, so a failed save loses changes without any
                // notice to the caller.
                File.WriteAllText(_path, JsonSerializer.Serialize(Data, opts));
            }
            catch
            {
                // خطای ذخیره نادیده گرفته می‌شود
            }
        }

        private static string KeyOf(DateTime date)
        {
            // The date key uses the invariant Gregorian yyyy-MM-dd format, so the key does not
            // depend on the user's culture.
            return date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        }

        public PrayerDayRecord? FindDay(DateTime date)
        {
            return Data.Days.TryGetValue(KeyOf(date), out var v) ? v : null;
        }

        /// <summary>
        /// GetDay adds a record if none exists; callers that only read should use FindDay so no
        /// empty days are created.
        /// </summary>
        public PrayerDayRecord GetDay(DateTime date)
        {
            string k = KeyOf(date);
            if (Data.Days.TryGetValue(k, out var v))
                return v;
            v = new PrayerDayRecord { Date = k };
            Data.Days[k] = v;
            return v;
        }

        /// <summary>
        /// ثبت وضعیت یک نماز در یک روز.
        /// </summary>
        public void SetStatus(DateTime date, string prayerKey, PrayerStatus status)
        {
            var day = GetDay(date);
            day.Set(prayerKey, status);
            // نماز ثبت‌نشده در مسجد هم نیست.
            if (status == PrayerStatus.Unset)
                day.SetMosque(prayerKey, false);
            // Empty days are removed at once, which also moves FirstRecordDate and so changes
            // AutoQada.
            if (day.IsEmpty)
                Data.Days.Remove(KeyOf(date));
        }

        public void SetMosque(DateTime date, string prayerKey, bool inMosque)
        {
            var day = GetDay(date);
            day.SetMosque(prayerKey, inMosque);
            // نماز در مسجد یعنی انجام شده.
            if (inMosque)
                day.Set(prayerKey, PrayerStatus.Done);
            if (day.IsEmpty)
                Data.Days.Remove(KeyOf(date));
        }

        /// <summary>
        /// تعداد قضا برای یک نماز = قضای اصلاح‌دستی + روزهایی که نماز انجام‌شده یا قضا ثبت نشده است.
        /// </summary>
        public int GetQada(string prayerKey)
        {
            // The total can't go below zero even if the manual adjustment is negative.
            return Math.Max(0, GetManualQada(prayerKey) + AutoQada(prayerKey));
        }

        /// <summary>فقط قضای دستی ذخیره‌شده در فایل.</summary>
        public int GetManualQada(string prayerKey)
        {
            return Data.Qada.TryGetValue(prayerKey, out var v) ? v : 0;
        }

        /// <summary>محاسبه خودکار قضا از اولین رکورد تا دیروز.</summary>
        public int AutoQada(string prayerKey)
        {
            var firstDate = FirstRecordDate();
            if (firstDate == null) return 0;
            var today = DateTime.Today;
            int count = 0;
            // The count runs from the first recorded day to yesterday; today is never counted, and
            // days with no record count as missed.
            for (var d = firstDate.Value.Date; d < today; d = d.AddDays(1))
            {
                var rec = FindDay(d);
                int status = rec?.Get(prayerKey) ?? (int)PrayerStatus.Unset;
                if (status != (int)PrayerStatus.Done && status != (int)PrayerStatus.AsQada) // نه انجام‌شده و نه قضا
                    count++;
            }
            return count;
        }

        /// <summary>تعدیل دستی در قضای نماز (مثلاً کاربر قبل از نصب نمازها را قضا کرده).</summary>
        public void AdjustQada(string prayerKey, int delta)
        {
            int auto = AutoQada(prayerKey);
            int manual = GetManualQada(prayerKey) + delta;
            // The manual value is limited so that auto + manual never drops below zero; for
            // example, auto 3 with manual 0 and a delta of -5 stores -3.
            if (auto + manual < 0) manual = -auto;
            Data.Qada[prayerKey] = manual;
        }

        public int TotalQada => PrayerKeys.All.Sum(GetQada);

        /// <summary>اولین تاریخ ثبت‌شده — مبنای محاسبه قضای خودکار.</summary>
        public DateTime? FirstRecordDate()
        {
            DateTime? first = null;
            foreach (var d in Data.Days.Values)
            {
                if (string.IsNullOrEmpty(d.Date)) continue;
                // Dates that fail to parse are ignored, so a bad entry cannot become the starting
                // point.
                if (!DateTime.TryParseExact(d.Date, "yyyy-MM-dd",
                    CultureInfo.InvariantCulture, DateTimeStyles.None, out var dt))
                    continue;
                if (first == null || dt < first.Value) first = dt;
            }
            return first;
        }

        private (DateTime from, DateTime toInclusive)? ClampRange(DateTime from, DateTime toInclusive)
        {
            var first = FirstRecordDate();
            if (first == null) return null;
            // Days before the first record are left out of the totals, so a wide range does not
            // lower the percentage.
            if (from.Date < first.Value.Date) from = first.Value.Date; // فقط از روز اول برنامه
            // Days after today are left out too, as they have had no chance to be prayed yet.
            if (toInclusive.Date > DateTime.Today) toInclusive = DateTime.Today;
            if (toInclusive.Date < from.Date) return null;
            return (from.Date, toInclusive.Date);
        }

        /// <summary>آمار خام هر پنج نماز در بازه بسته.</summary>
        public (int performed, int opportunities) Stats(DateTime from, DateTime toInclusive)
        {
            var range = ClampRange(from, toInclusive);
            if (range == null) return (0, 0);

            int performed = 0, opportunities = 0;
            for (var d = range.Value.from; d <= range.Value.toInclusive; d = d.AddDays(1))
            {
                var rec = FindDay(d);
                // Every day in the range up to today counts five opportunities, even days with no
                // record.
                opportunities += 5;
                performed     += rec?.PerformedCount ?? 0;
            }
            return (performed, opportunities);
        }

        public int MosqueCount(string prayerKey, DateTime from, DateTime toInclusive)
        {
            var range = ClampRange(from, toInclusive);
            if (range == null) return 0;
            int n = 0;
            for (var d = range.Value.from; d <= range.Value.toInclusive; d = d.AddDays(1))
            {
                var rec = FindDay(d);
                if (rec?.IsMosque(prayerKey) == true) n++;
            }
            return n;
        }

        /// <summary>مجموع نمازهای خوانده‌شده در مسجد در بازه.</summary>
        public int MosqueTotal(DateTime from, DateTime toInclusive)
        {
            return PrayerKeys.All.Sum(k => MosqueCount(k, from, toInclusive));
        }

        /// <summary>
        /// تعداد روزهای پیاپی که هر پنج نماز انجام شده‌اند
        /// (اگر امروز هنوز کامل نیست، از دیروز شمرده می‌شود).
        /// </summary>
        public int CurrentStreak()
        {
            var d = DateTime.Today;
            // If today is incomplete, counting starts from yesterday, so an unfinished day does
            // not reset the streak.
            if (FindDay(d)?.IsComplete != true)
                d = d.AddDays(-1);
            int n = 0;
            while (FindDay(d)?.IsComplete == true)
            {
                n++;
                d = d.AddDays(-1);
                // The 3650 limit caps the backward walk at about ten years.
                if (n > 3650) break;
            }
            return n;
        }
    }
}
