/*
 * Four prayer states with fixed integer values, Unset being zero.
 */
using System.Text.Json.Serialization;

namespace PrayerWidget
{
    public enum PrayerStatus
    {
        Unset = 0,
        Done = 1,
        AsQada = 2,
        Missed = 3
    }
}
