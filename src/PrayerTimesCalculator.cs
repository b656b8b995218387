/*
 * Computes daily prayer times through PrayTime and returns them as "HH:mm" strings written with
 * Persian digits. GetTomorrowFajr and GetPrayerTimesForDate read the position from the Latitude
 * and Longitude properties and take numeric method codes. GetPrayerTimes takes a city name or
 * coordinates, a Persian date string and a method key, checks each in turn, and reports failure as
 * a null result plus an error message and an HTTP-style status code. Each path picks a UTC offset
 * and asks PrayTime for the day's times. The two full-day methods also fetch the next day, so they
 * can give a fasting caution time ten minutes before Fajr and a midnight halfway between sunset
 * and the next sunrise.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace PrayerWidget
{
    public class PrayerTimesCalculator
    {
        /// <summary>
        /// One row of the Methods table: Id goes to SetCalcMethod, and Asr is the Asr method used
        /// when the caller asks for neither hanafi nor shafii.
        /// </summary>
        internal class Method
        {
            public int Id, Asr, Mag; public string Name;
            public Method(int id, int asr, int mag, string name) { Id = id; Asr = asr; Mag = mag; Name = name; }
        }

        /// <summary>
        /// Position used by GetTomorrowFajr and GetPrayerTimesForDate; GetPrayerTimes ignores both
        /// properties and works from its own city or coordinate arguments.
        /// </summary>
        public double Latitude { get; set; }
        public double Longitude { get; set; }

        // --- Tomorrow Fajr ---
        public string GetTomorrowFajr(int calcMethod, int asrMethod)
        {
            // Going through PersianCalendar and back yields tomorrow's same calendar day at
            // midnight, so only its Gregorian Year, Month and Day reach PrayTime.
            var cal = new PersianCalendar();
            var tomorrow = DateTime.Now.AddDays(1);
            var target = cal.ToDateTime(cal.GetYear(tomorrow), cal.GetMonth(tomorrow), cal.GetDayOfMonth(tomorrow), 0, 0, 0, 0);

            // Offset in hours: 3.5 inside Iran, otherwise a country-based offset from GeoHelper
            // or, failing that, one derived from longitude.
            double tz = ResolveTimezone(Latitude, Longitude);
            // Time24 is what the splitting and parsing helpers below expect, since they read every
            // time as "H:mm" text.
            var pt = new PrayTime(PrayTime.Jafari);
            pt.SetCalcMethod(calcMethod);
            pt.SetAsrMethod(asrMethod);
            pt.SetTimeFormat(PrayTime.Time24);

            string[] t = pt.GetDatePrayerTimes(target.Year, target.Month, target.Day, Latitude, Longitude, tz);
            return FaNum(t[0]); // Fajr
        }

        // --- Main calculation for a Persian date ---
        public Dictionary<string, string> GetPrayerTimesForDate(
            DateTime date,
            int calcMethod,
            int asrMethod)
        {
            var cal = new PersianCalendar();
            int jy = cal.GetYear(date);
            int jm = cal.GetMonth(date);
            int jd = cal.GetDayOfMonth(date);

            // Same round trip as in GetTomorrowFajr: the result is the given day at midnight, and
            // its time of day is dropped.
            DateTime baseDate = cal.ToDateTime(jy, jm, jd, 0, 0, 0, 0);

            double tz = ResolveTimezone(Latitude, Longitude);

            var pt = new PrayTime(PrayTime.Jafari);
            pt.SetCalcMethod(calcMethod);
            pt.SetAsrMethod(asrMethod);
            pt.SetTimeFormat(PrayTime.Time24);

            // times
            string[] t = pt.GetDatePrayerTimes(baseDate.Year, baseDate.Month, baseDate.Day, Latitude, Longitude, tz);

            // Fasting caution
            string roozeh = AddMin(t[0], -10);

            // Nimeh Shab
            DateTime nextDate = baseDate.AddDays(1);
            // Midnight here is taken from sunset today to tNext[1], which is the next day's
            // sunrise by the index order above, not its Fajr.
            string[] tNext = pt.GetDatePrayerTimes(nextDate.Year, nextDate.Month, nextDate.Day, Latitude, Longitude, tz);

            // Stays "-----" unless both times parse and the next sunrise is later than today's
            // sunset; IsTime treats this value as no time, and FaNum leaves it unchanged.
            string nimehShab = "-----";
            string sunSet = t[4];
            string sunriseNext = tNext[1];

            DateTime? sunSetTime = MkTs(sunSet, baseDate.Year, baseDate.Month, baseDate.Day);
            DateTime? sunriseNextTime = MkTs(sunriseNext, nextDate.Year, nextDate.Month, nextDate.Day);

            if (sunSetTime.HasValue && sunriseNextTime.HasValue && sunriseNextTime.Value > sunSetTime.Value)
            {
                // Half the gap is added to sunset; e.g. sunset 18:00 and next sunrise 06:00 give
                // 12 hours, so 6 hours later, 00:00.
                long secs = (long)((sunriseNextTime.Value - sunSetTime.Value).TotalSeconds / 2.0);
                DateTime mid = sunSetTime.Value.AddSeconds(secs);
                nimehShab = mid.ToString("HH:mm", CultureInfo.InvariantCulture);
            }

            // The five adhan keys are the same labels PrayerKeys.AdhanKey produces, so
            // PrayerKeys.FromAdhan can map them back to prayer keys.
            return new Dictionary<string, string>
            {
                {"احتیاط روزه", FaNum(roozeh)},
                {"اذان صبح", FaNum(t[0])},
                {"طلوع آفتاب", FaNum(t[1])},
                {"اذان ظهر", FaNum(t[2])},
                {"اذان عصر", FaNum(t[3])},
                {"اذان مغرب", FaNum(t[5])},
                {"اذان عشاء", FaNum(t[6])},
                {"نیمه شب", FaNum(nimehShab)},
            };
        }
        /// <summary>
        /// محاسبه اوقات نماز برای یک شهر از دیتابیس یا برای مختصات داده‌شده،
        /// در تاریخ شمسی داده‌شده یا امروز.
        /// </summary>
        public Dictionary<string, string> GetPrayerTimes(
            string city,
            double? latOverride,
            double? lngOverride,
            string datePersian,
            string methodKey,
            string asrParam,
            out string error,
            out int httpCode)
        {
            // Defaults for success; every failure branch below sets both out values and returns
            // null.
            error = null;
            httpCode = 200;

            // Coordinates count only when both are given; a lone latitude or longitude is ignored.
            bool useCoords = latOverride != null && lngOverride != null;

            city = (city ?? "").Trim();

            if (!useCoords && city == "")
            {
                error = "پارامتر city یا مختصات ارسال نشده است.";
                httpCode = 400;
                return null;
            }

            double lat, lng;
            JsonElement? cityObj = null;

            // Cities are read from disk on every call, relative to the application's base
            // directory.
            string jsonPath = Path.Combine(DataRoot, "cities.json");

            if (!File.Exists(jsonPath))
            {
                error = "فایل cities.json پیدا نشد.";
                httpCode = 500;
                return null;
            }

            JsonDocument cityDoc;
            try
            {
                string jsonContent = File.ReadAllText(jsonPath);
                cityDoc = JsonDocument.Parse(jsonContent);
            }
            catch (Exception ex)
            {
                error = "ساختار JSON نامعتبر است: " + ex.Message;
                httpCode = 500;
                return null;
            }
            // Declared after the try so the parsed document stays alive for the rest of the
            // method; cityObj is an element inside it and is read further down.
            using var cityDocScope = cityDoc;

            // نرمال‌سازی برای مقایسه (حروف عربی/فارسی، فاصله‌ها، کاراکترهای نامرئی)
            string normCity = Norm(city);

            if (city != "")
            {
                // Expects a root array of groups, each with a "cities" array of objects holding
                // "name", "latitude" and "longitude"; the first normalised name match in file
                // order wins.
                foreach (var p in cityDoc.RootElement.EnumerateArray())
                {
                    if (!p.TryGetProperty("cities", out var cities))
                        continue;
                    if (cities.ValueKind != JsonValueKind.Array) continue;
                    foreach (var c in cities.EnumerateArray())
                    {
                        if (!c.TryGetProperty("name", out var nm))
                            continue;

                        if (Norm(nm.GetString()) == normCity)
                        {
                            cityObj = c;
                            break;
                        }
                    }
                    if (cityObj != null)
                        break;
                }
            }

            // شهر داده شده ولی در دیتابیس پیدا نشد و مختصاتی هم نیست.
            if (city != "" && cityObj == null && !useCoords)
            {
                error = "شهر مورد نظر پیدا نشد.";
                httpCode = 404;
                return null;
            }

            // When coordinates are given they supply the position even if a city also matched.
            if (useCoords)
            {
                lat = latOverride.Value;
                lng = lngOverride.Value;

                if (lat < -90 || lat > 90 || lng < -180 || lng > 180)
                {
                    error = "مختصات جغرافیایی معتبر نیست.";
                    httpCode = 400;
                    return null;
                }
            }
            else
            {
                // Reaching this branch means no coordinates, so a non-empty city was given and
                // matched; otherwise the 400 or 404 returns above would already have fired.
                if (cityObj!.Value.TryGetProperty("latitude", out var la) &&
                    cityObj.Value.TryGetProperty("longitude", out var lo) &&
                    la.TryGetDouble(out lat) &&
                    lo.TryGetDouble(out lng))
                {
                }
                else
                {
                    error = "مختصات این شهر در دیتابیس معتبر نیست.";
                    httpCode = 500;
                    return null;
                }
            }

            // تاریخ شمسی به میلادی
            int y;
            int m;
            int d;

            // Exactly four, two and two ASCII digits separated by slashes after trimming, e.g.
            // "1403/01/01"; other digit forms fail the regex.
            if (!string.IsNullOrWhiteSpace(datePersian))
            {
                if (!Regex.IsMatch(datePersian.Trim(), @"^([0-9]{4})/([0-9]{2})/([0-9]{2})$"))
                {
                    error = "تاریخ باید به صورت شمسی و با فرمت YYYY/MM/DD وارد شود.";
                    httpCode = 400;
                    return null;
                }

                string[] dparts = datePersian.Trim().Split('/');
                int jy = int.Parse(dparts[0]);
                int jm = int.Parse(dparts[1]);
                int jd = int.Parse(dparts[2]);

                // Limits the year to 1300 through 1500 before any conversion.
                if (jy < 1300 || jy > 1500)
                {
                    error = "سال شمسی وارد شده معتبر نیست.";
                    httpCode = 400;
                    return null;
                }

                if (jm < 1 || jm > 12)
                {
                    error = "ماه شمسی وارد شده معتبر نیست.";
                    httpCode = 400;
                    return null;
                }

                // ماه‌های تابستانی در تقویم جلالی ۳۱ روزه‌اند؛ سال کبیسه ۳۰-روزه.
                int maxDay = jm <= 6
                    ? 31
                    : jm <= 11 ? 30 : (IsLeapJ(jy) ? 30 : 29);

                if (jd < 1 || jd > maxDay)
                {
                    error = "روز وارد شده برای این ماه معتبر نیست.";
                    httpCode = 400;
                    return null;
                }

                // Converts to Gregorian year, month and day for PrayTime; e.g. 1403/01/01 becomes
                // 2024-03-20.
                J2G(jy, jm, jd, out y, out m, out d);
            }
            else
            {
                // Without a date, today's local Gregorian date is used directly, with no Persian
                // conversion.
                DateTime nowD = DateTime.Now;
                y = nowD.Year;
                m = nowD.Month;
                d = nowD.Day;
            }

            // تعیین روش محاسبه
            methodKey = (methodKey ?? "").Trim().ToLowerInvariant();
            // Keys are lowercased above, so "KARACHI" and "karachi" both match the lowercase keys
            // in Methods.
            if (methodKey == "") methodKey = "karachi";

            // The error message lists every accepted key in Methods.
            if (!Methods.ContainsKey(methodKey))
            {
                error = "روش محاسبه نامعتبر است. مقادیر مجاز: " + string.Join(", ", Methods.Keys);
                httpCode = 400;
                return null;
            }

            var pt = new PrayTime(PrayTime.Jafari);
            pt.SetTimeFormat(PrayTime.Time24);
            pt.SetCalcMethod(Methods[methodKey].Id);

            // مذهب عصر
            asrParam = (asrParam ?? "").Trim().ToLowerInvariant();
            // Only "hanafi" or "shafii" override the method's Asr setting; any other value falls
            // back to the table, which gives Hanafi for every entry.
            if (asrParam == "hanafi" || asrParam == "shafii")
                pt.SetAsrMethod(asrParam == "hanafi" ? PrayTime.Hanafi : PrayTime.Shafii);
            else
                pt.SetAsrMethod(Methods[methodKey].Asr);


            // تایم‌زون:
            // • شهر از دیتابیس یا مختصات داخل ایران: +۳:۳۰
            // • در غیر این صورت: بر اساس کشور، وگرنه بر اساس طول جغرافیایی.
            double tz;

            // A matched city always gets 3.5 hours, even when supplied coordinates set the
            // position.
            if (cityObj != null)
            {
                tz = 3.5;
            }
            else if (GeoHelper.IsInsideIran(lat, lng))
            {
                tz = 3.5;
            }
            else
            {
                // An empty code or "IR" goes straight to the longitude-based offset.
                string cc = GeoHelper.DetectCountryCode(lat, lng);
                if (cc != "" && cc != "IR")
                {
                    double? off = GeoHelper.GetTimezoneByCountry(cc);
                    tz = off.HasValue ? off.Value : GeoHelper.DetectTimezoneOffset(lat, lng);
                }
                else
                    tz = GeoHelper.DetectTimezoneOffset(lat, lng);
            }

            // محاسبه اوقات
            string[] t = pt.GetDatePrayerTimes(y, m, d, lat, lng, tz);

            // AddMin wraps across midnight; e.g. Fajr "00:05" gives "23:55".
            string roozeh = AddMin(t[0], -10);

            // نیمه شب
            var nextDate = new DateTime(y, m, d).AddDays(1);
            // The next Gregorian day is fetched so its sunrise (index 1) can bound the night.
            string[] tNext = pt.GetDatePrayerTimes(nextDate.Year, nextDate.Month, nextDate.Day, lat, lng, tz);

            string nimehShab = "-----";
            string sunset = t[4];
            string sunriseNext = tNext[1];

            DateTime? sunsetTime = MkTs(sunset, y, m, d);
            DateTime? sunriseNextTime = MkTs(sunriseNext, nextDate.Year, nextDate.Month, nextDate.Day);

            if (sunsetTime.HasValue && sunriseNextTime.HasValue && sunriseNextTime.Value > sunsetTime.Value)
            {
                long secs = (long)((sunriseNextTime.Value - sunsetTime.Value).TotalSeconds / 2.0);
                DateTime middle = sunsetTime.Value.AddSeconds(secs);
                nimehShab = middle.ToString("HH:mm", CultureInfo.InvariantCulture);
            }

            // Same values as GetPrayerTimesForDate but under transliterated Latin keys.
            return new Dictionary<string, string>
            {
                {"Roozeh",          FaNum(roozeh)},
                {"Azan Sobh",       FaNum(t[0])},
                {"Tolooe Khorshid", FaNum(t[1])},
                {"Azan Zohr",       FaNum(t[2])},
                {"Azan Asr",        FaNum(t[3])},
                {"Azan Maghreb",    FaNum(t[5])},
                {"Azan Eshae",      FaNum(t[6])},
                {"Nimeh Shab",      FaNum(nimehShab)},
            };
        }

        // ---------------- helpers ----------------

        /// <summary>تایم‌زون: داخل ایران = +3:30؛ در غیر این صورت بر اساس کشور، وگرنه بر اساس طول جغرافیایی.</summary>
        private static double ResolveTimezone(double lat, double lng)
        {
            // Same decision as the coordinate branch in GetPrayerTimes, without the fixed offset
            // for a matched city.
            if (GeoHelper.IsInsideIran(lat, lng))
                return 3.5;
            string cc = GeoHelper.DetectCountryCode(lat, lng);
            if (cc != "" && cc != "IR")
            {
                double? off = GeoHelper.GetTimezoneByCountry(cc);
                return off.HasValue ? off.Value : GeoHelper.DetectTimezoneOffset(lat, lng);
            }
            return GeoHelper.DetectTimezoneOffset(lat, lng);
        }

        /// <summary>
        /// Folder named "Data" beside the application's base directory; cities.json is looked up
        /// here.
        /// </summary>
        private static readonly string DataRoot = Path.Combine(AppContext.BaseDirectory, "Data");

        /// <summary>
        /// Keys are lowercase because GetPrayerTimes lowercases methodKey before looking it up.
        /// </summary>
        internal static readonly Dictionary<string, Method> Methods = new Dictionary<string, Method>()
        {
            {"karachi", new Method(PrayTime.Karachi, PrayTime.Hanafi, 8, "دارالعلوم کراچی")},
            {"makkah",  new Method(PrayTime.Makkah,  PrayTime.Hanafi, 8, "مکه (ام\u200Cالقری)")},
            {"mwl",     new Method(PrayTime.MWL,     PrayTime.Hanafi, 8, "جمعیت مسلمین جهان")},
            {"egypt",   new Method(PrayTime.Egypt,   PrayTime.Hanafi, 8, "الازهر مصر")},
            {"isna",    new Method(PrayTime.ISNA,    PrayTime.Hanafi, 8, "انجمن اسلامی آمریکای شمالی")},
            {"jafari",  new Method(PrayTime.Jafari,  PrayTime.Hanafi, 0, "جعفری")},
            {"tehran",  new Method(PrayTime.Tehran,  PrayTime.Hanafi, 0, "دانشگاه تهران")}
        };

        // مطمئن‌تر از جستجوی رشته‌ای خام
        private static string Norm(string t)
        {
            // Makes a name comparable: null becomes empty, Arabic letter variants become their
            // Persian forms, joiners and tatweel are removed, and whitespace runs collapse.
            t = (t ?? "").Trim();

            // Maps Arabic yeh, alef maqsura, kaf, teh marbuta, heh with yeh, waw with hamza and
            // alefs with hamza to one form each, so names typed on Arabic or Persian layouts
            // compare equal.
            t = t.Replace('ي', 'ی')
                .Replace('ى', 'ی')
                .Replace('ك', 'ک')
                .Replace('ة', 'ه')
                .Replace('ۀ', 'ه')
                .Replace('ؤ', 'و')
                .Replace('إ', 'ا')
                .Replace('أ', 'ا')
                .Replace("\u200C", "")
                .Replace('ـ', '\0');

            // Tatweel was turned into '\0' above; removing the NULs deletes it entirely.
            t = t.Replace("\0", "");

            var sb = new System.Text.StringBuilder();
            bool lastSpace = false;

            // Each run of whitespace, including tabs, becomes one space; e.g. "a \t b" becomes "a
            // b".
            foreach (char c in t)
            {
                if (char.IsWhiteSpace(c))
                {
                    if (!lastSpace) sb.Append(' ');
                    lastSpace = true;
                }
                else
                {
                    sb.Append(c);
                    lastSpace = false;
                }
            }

            return sb.ToString().Trim();
        }

        private static string FaNum(string t)
        {
            // Null or empty input is returned unchanged; only the ASCII digits 0 to 9 are
            // replaced, so ":" and "-----" pass through; e.g. "05:12" becomes "۰۵:۱۲".
            if (string.IsNullOrEmpty(t)) return t;
            return t.Replace('0', '۰').Replace('1', '۱').Replace('2', '۲').Replace('3', '۳')
                .Replace('4', '۴').Replace('5', '۵').Replace('6', '۶').Replace('7', '۷')
                .Replace('8', '۸').Replace('9', '۹');
        }

        // تاریخ شمسی به میلادی
        private static void J2G(int jy, int jm, int jd, out int gy, out int gm, out int gd)
        {
            // Counts from year 979, month 1, day 1 of the Jalali calendar as day zero, all
            // components zero-based.
            jy -= 979;
            jm -= 1;
            jd -= 1;

            // Whole years at 365 days, plus 8 leap days per full 33-year cycle, plus the leap days
            // within the partial cycle; for 1403, jy=424 gives 154760+96+7=154863.
            int jdn = 365 * jy + ((jy / 33) * 8) + (((jy % 33) + 3) / 4);

            // The first six Jalali months have 31 days; later months have 30, with 6 added for the
            // six extra days before them.
            if (jm < 6)
                jdn += jm * 31;
            else
                jdn += (jm * 30) + 6;

            jdn += jd;

            // From here grem counts days from the start of Gregorian 1600, the base for gy below;
            // for 1403/01/01 it is 154942.
            int grem = jdn + 79;

            // Peels off whole 400-year Gregorian blocks of 146097 days; 154942 gives one block,
            // gy=2000 and grem=8845.
            int days400 = grem / 146097;
            grem = grem % 146097;

            gy = 1600 + (400 * days400);

            bool leap400 = true;
            // The first century of a 400-year block has 36525 days, the rest 36524. The first year
            // of a later century is not leap, and the grem++ keeps the following 1461-day blocks
            // aligned.
            if (grem >= 36525)
            {
                grem--;
                int days100 = grem / 36524;
                gy += 100 * days100;
                grem = grem % 36524;

                if (grem >= 365)
                    grem++;
                else
                    leap400 = false;
            }

            // Whole four-year blocks of 1461 days; 8845 gives 6 blocks, so gy=2024 and grem=79.
            int days4 = grem / 1461;
            gy += 4 * days4;
            grem = grem % 1461;

            // Within a four-year block the first year has 366 days; past it the remaining years
            // have 365 each and none is leap.
            if (grem >= 366)
            {
                leap400 = false;
                grem--;
                int years1 = grem / 365;
                gy += years1;
                grem = grem % 365;
            }

            // Month lengths indexed 1 to 12; February follows the leap flag tracked above.
            int[] gdm = new int[13] { 0, 31, 0, 31, 30, 31, 30, 31, 31, 30, 31, 30, 31 };
            gdm[2] = leap400 ? 29 : 28;

            gm = 1;

            while (gm <= 12 && grem >= gdm[gm])
            {
                grem -= gdm[gm];
                gm++;
            }

            // For grem=79 in a leap year: minus 31 and then 29 leaves 19 in March, so the result
            // is 2024-03-20.
            gd = grem + 1;
        }

        private static bool IsLeapJ(int jy)
        {
            int gy1, gm1, gd1;
            J2G(jy, 1, 1, out gy1, out gm1, out gd1);
            // A Jalali year is leap when its first day and the next year's first day are 366 days
            // apart; 1403 gives 2024-03-20 and 2025-03-21, so Esfand 1403 has 30 days.
            DateTime d1 = new DateTime(gy1, gm1, gd1, 0, 0, 0, DateTimeKind.Utc);

            int gy2, gm2, gd2;
            J2G(jy + 1, 1, 1, out gy2, out gm2, out gd2);
            DateTime d2 = new DateTime(gy2, gm2, gd2, 0, 0, 0, DateTimeKind.Utc);

            return (d2 - d1).TotalSeconds == 366 * 24 * 3600;
        }

        private static bool IsTime(string t)
        {
            // Any text with a colon counts as a time; the numeric parts are parsed later by the
            // caller.
            if (string.IsNullOrEmpty(t) || t == "-----") return false;
            return t.Contains(":");
        }

        private static string RoundUp(string t, int step)
        {
            if (!IsTime(t)) return t;

            string[] parts = t.Split(':');
            int h = int.Parse(parts[0]);
            int m = int.Parse(parts[1]);

            // Minutes are rounded up to a multiple of step; with step 5, "12:41" becomes "12:45"
            // and "12:58" becomes "13:00", and "23:58" wraps to "00:00".
            int rounded = step * (int)Math.Ceiling(m / (double)step);

            if (rounded >= 60)
            {
                rounded = 0;
                h = (h + 1) % 24;
            }

            return $"{h:D2}:{rounded:D2}";
        }

        private static string AddMin(string t, int min)
        {
            if (!IsTime(t)) return t;

            string[] parts = t.Split(':');
            int h = int.Parse(parts[0]);
            int m = int.Parse(parts[1]);

            m += min;

            // Hours wrap modulo 24 but no date is carried, so the result is only a time of day.
            while (m >= 60)
            {
                m -= 60;
                h = (h + 1) % 24;
            }

            while (m < 0)
            {
                m += 60;
                h = (h - 1 + 24) % 24;
            }

            return $"{h:D2}:{m:D2}";
        }

        private static DateTime TueWeek(DateTime ts)
        {
            // Steps back to the most recent Saturday (Saturday itself steps back 0), then forward
            // 3 days to that week's Tuesday, keeping the time of day; a Thursday goes back 5 days,
            // then forward 3.
            int dow = (int)ts.DayOfWeek; // 0=Sun..6=Sat

            int daysBack;
            switch (dow)
            {
                case 0:
                    daysBack = 1;
                    break;
                case 1:
                    daysBack = 2;
                    break;
                case 2:
                    daysBack = 3;
                    break;
                case 3:
                    daysBack = 4;
                    break;
                case 4:
                    daysBack = 5;
                    break;
                case 5:
                    daysBack = 6;
                    break;
                default:
                    daysBack = 0;
                    break;
            }

            return ts.AddDays(-daysBack).AddDays(3);
        }

        private static DateTime? MkTs(string hhmm, int y, int m, int d)
        {
            // Returns null for "-----", text without a colon, non-numeric parts, or an hour or
            // minute out of range, which leaves midnight at "-----".
            if (!IsTime(hhmm)) return null;

            string[] parts = hhmm.Split(':');
            if (parts.Length < 2) return null;

            int hour, min;

            // Builds the time on the given Gregorian date with zero seconds, so two results on
            // consecutive days subtract correctly across midnight.
            if (
                int.TryParse(parts[0], out hour) &&
                int.TryParse(parts[1], out min) &&
                hour >= 0 && hour <= 23 &&
                min >= 0 && min <= 59)
            {
                return new DateTime(y, m, d, hour, min, 0);
            }

            return null;
        }
    }
}
