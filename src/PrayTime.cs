using System.Globalization;

namespace PrayerWidget
{
    /// <summary>
    /// PrayTime — prayer time calculator (C# port of the cross-platform PrayTime.js).
    /// Computes the five daily prayer times from geographic coordinates using
    /// iterative solar-angle formulas.
    /// </summary>
    public class PrayTime
    {
        // --- Calculation methods ---
        public const int Jafari = 0;   // Ithna Ashari
        public const int Karachi = 1; // University of Islamic Sciences, Karachi
        public const int ISNA = 2;    // Islamic Society of North America
        public const int MWL = 3;     // Muslim World League
        public const int Makkah = 4; // Umm al-Qura University
        public const int Egypt = 5;   // Egyptian General Authority
        public const int Custom = 6;  // Custom setting
        /// <summary>
        /// These values index methodParams, which has exactly eight slots. A new method needs both
        /// a constant and a row in the constructor.
        /// </summary>
        public const int Tehran = 7;  // Institute of Geophysics, Tehran

        // --- Juristic (Asr shadow) methods ---
        public const int Shafii = 0; // Shafi'i (also Maliki / Hanbali)
        /// <summary>
        /// ComputeAsr uses 1 + asrJuristic as the shadow factor, so Shafii gives a factor of 1 and
        /// Hanafi a factor of 2.
        /// </summary>
        public const int Hanafi = 1; // Hanafi

        // --- Adjust (high-latitude) methods ---
        public const int None = 0;       // No adjustment
        public const int MidNight = 1;   // Middle of night
        public const int OneSeventh = 2; // 1/7th of night
        public const int AngleBased = 3; // Angle/night based

        // --- Time formats ---
        public const int Time24 = 0;   // 24-hour
        public const int Time12 = 1;   // 12-hour
        public const int Time12NS = 2; // 12-hour, no suffix
        public const int Float = 3;    // floating point

        /// <summary>
        /// This is returned for any time that comes out NaN.
        /// </summary>
        public const string InvalidTime = "-----";

        // --- Internal state ---
        private int calcMethod;
        private int asrJuristic;
        private int dhuhrMinutes;
        private int adjustHighLats = MidNight;
        private int timeFormat;
        private double lat, lng, timeZone, JDate;
        /// <summary>
        /// This is a single refinement pass that starts from the default guesses in
        /// ComputeDayTimes.
        /// </summary>
        private int numIterations = 1;
        private readonly double[][] methodParams = new double[8][];

        public PrayTime(int methodID = Jafari)
        {
            //            { fajrAngle, maghribParam, maghribMinutes, ishaParam, ishaMinutes }
            // param: 0 = angle-based, 1 = minute-addition.
            methodParams[Jafari] = new double[] { 16, 0, 4, 0, 14 };
            methodParams[Karachi] = new double[] { 18, 1, 0, 0, 18 };
            methodParams[ISNA] = new double[] { 15, 1, 0, 0, 15 };
            methodParams[MWL] = new double[] { 18, 1, 0, 0, 17 };
            // The Isha flag is 1 here, so 90 means 90 minutes after Maghrib, not an angle.
            methodParams[Makkah] = new double[] { 18.5, 1, 0, 1, 90 };
            methodParams[Egypt] = new double[] { 19.5, 1, 0, 0, 17.5 };
            methodParams[Tehran] = new double[] { 17.7, 0, 4.5, 0, 14 }; // Geophysics Institute, Tehran
            methodParams[Custom] = new double[] { 18, 1, 0, 0, 17 };

            SetCalcMethod(methodID);
        }

        public void SetCalcMethod(int m) => calcMethod = m;
        /// <summary>
        /// Values outside 0–1 are ignored, and the earlier choice stays.
        /// </summary>
        public void SetAsrMethod(int m) { if (m < 0 || m > 1) return; asrJuristic = m; }
        public void SetTimeFormat(int f) => timeFormat = f;

        /// <summary>Main entry — returns prayer time strings for the given date.</summary>
        public string[] GetDatePrayerTimes(int year, int month, int day, double latitude, double longitude, double tz)
        {
            lat = latitude; lng = longitude; timeZone = tz;
            // This subtracts longitude/360 of a day, e.g. 51.4° is 0.143 day (about 3.4 h). The
            // sun's position is then taken near local rather than Greenwich time.
            JDate = JulianDate(year, month, day) - longitude / (15 * 24);
            return ComputeDayTimes();
        }

        // --- Main algorithm ---
        private string[] ComputeDayTimes()
        {
            // These are starting guesses in hours for Fajr, Sunrise, Dhuhr, Asr, Sunset, Maghrib
            // and Isha.
            double[] times = { 5, 6, 12, 13, 18, 18, 18 }; // default times

            for (int i = 1; i <= numIterations; i++)
                times = ComputeTimes(times);

            times = AdjustTimes(times);
            return AdjustTimesFormat(times);
        }

        private double[] ComputeTimes(double[] times)
        {
            // DayPortion divides the array in place by 24, e.g. 12 becomes 0.5 day.
            double[] t = DayPortion(times);

            // Taking 180 minus a depression angle makes G greater than 90, which ComputeTime
            // treats as before noon. A 16° Fajr becomes 164.
            double fajr = ComputeTime(180 - methodParams[calcMethod][0], t[0]);
            // 0.833° allows for refraction and the sun's radius at the horizon.
            double sunrise = ComputeTime(180 - 0.833, t[1]);
            double dhuhr = ComputeMidDay(t[2]);
            double asr = ComputeAsr(1 + asrJuristic, t[3]);
            double sunset = ComputeTime(0.833, t[4]);
            // For minute-based methods index 2 is 0, so this gives roughly sunset. AdjustTimes
            // then overwrites it.
            double maghrib = ComputeTime(methodParams[calcMethod][2], t[5]);
            double isha = ComputeTime(methodParams[calcMethod][4], t[6]);

            return new[] { fajr, sunrise, dhuhr, asr, sunset, maghrib, isha };
        }

        /// <summary>Apply timezone, dhuhr offset, high-latitude adjustments.</summary>
        private double[] AdjustTimes(double[] times)
        {
            for (int i = 0; i < 7; i++)
                times[i] += timeZone - lng / 15;

            times[2] += dhuhrMinutes / 60.0; // Dhuhr minutes

            // Minute-based method adjustments
            if (methodParams[calcMethod][1] == 1) // Maghrib
                times[5] = times[4] + methodParams[calcMethod][2] / 60.0;
            if (methodParams[calcMethod][3] == 1) // Isha
                times[6] = times[5] + methodParams[calcMethod][4] / 60.0;

            // High-latitude adjustments
            if (adjustHighLats != None)
                times = AdjustHighLatTimes(times);

            return times;
        }

        private double[] AdjustHighLatTimes(double[] times)
        {
            // FixHour wraps the difference across midnight. Sunset 18.5 and sunrise 6 give a night
            // of 11.5 h.
            double nightTime = TimeDiff(times[4], times[1]); // sunset to sunrise

            // Fajr
            double dFajr = NightPortion(methodParams[calcMethod][0]) * nightTime;
            // With MidNight and an 11.5 h night, Fajr is pulled no earlier than sunrise − 5.75 h.
            if (double.IsNaN(times[0]) || TimeDiff(times[0], times[1]) > dFajr)
                times[0] = times[1] - dFajr;

            // Isha
            double dayAngle = methodParams[calcMethod][3] == 0 ? methodParams[calcMethod][4] : 18;
            double dIsha = NightPortion(dayAngle) * nightTime;
            if (double.IsNaN(times[6]) || TimeDiff(times[4], times[6]) > dIsha)
                times[6] = times[4] + dIsha;

            // Maghrib
            double angleParam = methodParams[calcMethod][1] == 0 ? methodParams[calcMethod][2] : 4;
            double maghribDelay = NightPortion(angleParam) * nightTime;
            if (double.IsNaN(times[5]) || TimeDiff(times[4], times[5]) > maghribDelay)
                times[5] = times[4] + maghribDelay;

            return times;
        }

        private double NightPortion(double angle)
        {
            // AngleBased uses angle/60 of the night, e.g. 18° gives 0.3.
            if (adjustHighLats == AngleBased) return angle / 60.0;
            if (adjustHighLats == MidNight) return 0.5;
            if (adjustHighLats == OneSeventh) return 1.0 / 7.0;
            return 0;
        }

        private double[] DayPortion(double[] times)
        {
            for (int i = 0; i < 7; i++)
                times[i] /= 24;
            return times;
        }

        /// <summary>
        /// The result is the wrapped time from t1 to t2, so swapping the arguments gives 24 minus
        /// it.
        /// </summary>
        private double TimeDiff(double t1, double t2) => FixHour(t2 - t1);

        /// <summary>Format raw float times into the requested time format.</summary>
        private string[] AdjustTimesFormat(double[] times)
        {
            if (timeFormat == Float)
            {
                // Float returns raw hours, e.g. 5.25 for 05:15. The invariant culture keeps "." as
                // the decimal separator.
                return Array.ConvertAll(times,
                    x => x.ToString(CultureInfo.InvariantCulture));
            }

            var result = new string[7];
            for (int i = 0; i < 7; i++)
            {
                if (timeFormat == Time12)
                    result[i] = FloatToTime12(times[i]);
                else if (timeFormat == Time12NS)
                    result[i] = FloatToTime12(times[i], noSuffix: true);
                else
                    result[i] = FloatToTime24(times[i]);
            }
            return result;
        }

        private string FloatToTime24(double time)
        {
            if (double.IsNaN(time))
                return InvalidTime;

            // Adding half a minute before flooring rounds to the nearest minute, e.g. 5:59.5 shows
            // as "06:00". FixHour wraps 23:59.7 to "00:00".
            time = FixHour(time + 0.5 / 60); // add half a minute for rounding
            int hours = (int)Math.Floor(time);
            int minutes = (int)Math.Floor((time - hours) * 60);
            return TwoDigits(hours) + ":" + TwoDigits(minutes);
        }

        private string FloatToTime12(double time, bool noSuffix = false)
        {
            if (double.IsNaN(time))
                return InvalidTime;

            time = FixHour(time + 0.5 / 60); // add half a minute for rounding
            int hours = (int)Math.Floor(time);
            int minutes = (int)Math.Floor((time - hours) * 60);
            string suffix = hours >= 12 ? " PM" : " AM";

            // Hours above 12 are reduced and hour 0 reads 12. 13 becomes 1, 12 stays as 12 PM,
            // and 0 becomes 12 AM.
            if (hours > 12) hours -= 12;
            if (hours == 0) hours = 12;

            return noSuffix
                ? TwoDigits(hours) + ":" + TwoDigits(minutes)
                : TwoDigits(hours) + ":" + TwoDigits(minutes) + suffix;
        }

        private static string TwoDigits(int n) => n < 10 ? "0" + n.ToString() : n.ToString();

        // ─── Astronomical helper functions ────────────────────────────

        /// <summary>The time at which the sun reaches the given angle (before/after noon).</summary>
        private double ComputeTime(double G, double t)
        {
            double D = SunDeclination(JDate + t);
            double Z = ComputeMidDay(t);
            // This is the hour angle at which the sun stands G below the horizon. Clamping to ±1
            // turns an angle never reached into the nearest limit instead of NaN.
            double cosHA = (-DSin(G) - DSin(D) * DSin(lat)) / (DCos(D) * DCos(lat));
            cosHA = Math.Max(-1, Math.Min(1, cosHA));
            double V = (1.0 / 15) * DArcCos(cosHA);
            // G above 90 marks a morning event before noon. Otherwise the event falls after noon.
            return Z + (G > 90 ? -V : V);
        }

        /// <summary>Shadow length rule for the Asr time (Shafi'i=1, Hanafi=2).</summary>
        private double ComputeAsr(double step, double t)
        {
            double D = SunDeclination(JDate + t);
            // This is the altitude where a shadow equals step × height plus the noon shadow. It is
            // negated because ComputeTime takes the angle below the horizon.
            double G = -DArcCot(step + DTan(Math.Abs(lat - D)));
            return ComputeTime(G, t);
        }

        /// <summary>Solar noon (Dhuhr), from the equation of time.</summary>
        private double ComputeMidDay(double t)
        {
            double T = EquationOfTime(JDate + t);
            return FixHour(12 - T);
        }

        // --- Solar position ---------------------------------------------
        private double SunDeclination(double jd) => SunPosition(jd)[0];
        private double EquationOfTime(double jd) => SunPosition(jd)[1];

        private double[] SunPosition(double jd)
        {
            // D counts days since the 2000 epoch, Julian date 2451545.0.
            double D = jd - 2451545.0;
            double g = FixAngle(357.529 + 0.98560028 * D);   // mean anomaly
            double q = FixAngle(280.459 + 0.98564736 * D);   // mean longitude
            double L = FixAngle(q + 1.915 * DSin(g) + 0.020 * DSin(2 * g)); // ecliptic longitude

            double e = 23.439 - 0.00000036 * D;              // obliquity
            double decl = DArcSin(DSin(e) * DSin(L));        // declination
            // Dividing by 15 turns degrees into hours, so EqT below is in hours.
            double RA = DArcTan2(DCos(e) * DSin(L), DCos(L)) / 15; // right ascension
            RA = FixHour(RA);
            double EqT = q / 15 - RA;
            return new[] { decl, EqT };
        }

        /// <summary>Julian date from the Gregorian calendar.</summary>
        private double JulianDate(int year, int month, int day)
        {
            // January and February count as months 13 and 14 of the previous year. For example,
            // February 2024 becomes year 2023, month 14.
            if (month <= 2) { year--; month += 12; }
            double A = Math.Floor(year / 100.0);
            double B = 2 - A + Math.Floor(A / 4);
            // B is the Gregorian calendar correction.
            return Math.Floor(365.25 * (year + 4716)) + Math.Floor(30.6001 * (month + 1)) + day + B - 1524.5;
        }

        // --- Radian / degree math ---------------------------------------

        private double DSin(double d) => Math.Sin(Dtr(d));
        private double DCos(double d) => Math.Cos(Dtr(d));
        private double DTan(double d) => Math.Tan(Dtr(d));
        private double DArcSin(double x) => Rtd(Math.Asin(Math.Max(-1, Math.Min(1, x))));
        private double DArcCos(double x) => Rtd(Math.Acos(Math.Max(-1, Math.Min(1, x))));
        private double DArcTan2(double y, double x) => Rtd(Math.Atan2(y, x));
        private double DArcCot(double x) => Rtd(Math.Atan(1 / x));

        private double Dtr(double d) => (d * Math.PI) / 180.0;
        private double Rtd(double r) => (r * 180.0) / Math.PI;

        /// <summary>Reduce an angle into 0–360.</summary>
        private double FixAngle(double a)
        {
            // For example, −30 becomes 330 and 400 becomes 40.
            a -= 360 * (Math.Floor(a / 360.0));
            return a < 0 ? a + 360 : a;
        }

        /// <summary>Reduce an hour-angle into 0–24.</summary>
        private double FixHour(double a)
        {
            // For example, 25.5 becomes 1.5 and −1 becomes 23.
            a -= 24 * (Math.Floor(a / 24.0));
            return a < 0 ? a + 24 : a;
        }
    }
}
