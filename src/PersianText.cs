using System.Globalization;

namespace PrayerWidget;

/// <summary>
/// Utility to convert numbers to Persian (Eastern Arabic) digits,
/// so every label in the app can use it.
/// </summary>
public static class PersianText
{
    /// <summary>
    /// Converts every ASCII digit in the string to its Persian equivalent.
    /// Non-digit characters are left untouched.
    /// </summary>
    public static string ToFa(string input)
    {
        // Null becomes an empty string, so the result can go straight into a label. Empty input is
        // returned as it is.
        if (string.IsNullOrEmpty(input)) return input ?? "";
        // Only ASCII 0–9 are mapped. Separators, signs and digits already in Persian pass through
        // unchanged, e.g. "12:05" becomes "۱۲:۰۵".
        return input
            .Replace('0', '۰')
            .Replace('1', '۱')
            .Replace('2', '۲')
            .Replace('3', '۳')
            .Replace('4', '۴')
            .Replace('5', '۵')
            .Replace('6', '۶')
            .Replace('7', '۷')
            .Replace('8', '۸')
            .Replace('9', '۹');
    }

    /// <summary>
    /// Convenience overload that formats an int using the invariant culture,
    /// then converts digits to Persian.
    /// </summary>
    public static string ToFa(int value) => ToFa(value.ToString(CultureInfo.InvariantCulture));
}
