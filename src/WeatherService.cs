/*
 * Plain data classes that System.Text.Json fills from a weather payload. WeatherData is the root
 * and holds the city, the current conditions, the hourly and daily forecast lists, and the fetch
 * time. Keys in snake_case reach their properties through JsonPropertyName, while the other keys
 * must match the property names under the serializer's naming options. Numeric fields are
 * nullable, so an absent or null value stays null instead of becoming zero.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace PrayerWidget;

public class WeatherCity
{
    public string Name { get; set; }
    public string Province { get; set; }
    public string Slug { get; set; }
    public WeatherCoordinates Coordinates { get; set; }
}

public class WeatherCoordinates
{
    /// <summary>
    /// These are nullable so that a city without coordinates deserializes to null rather than to a
    /// false position at 0,0.
    /// </summary>
    public double? Lat { get; set; }
    public double? Lon { get; set; }
}

public class WeatherCurrent
{
    public int? Temp { get; set; }
    
    [JsonPropertyName("feels_like")]
    public int? FeelsLike { get; set; }
    
    public string Condition { get; set; }
    public string Icon { get; set; }
    public int? Humidity { get; set; }
    
    [JsonPropertyName("wind_speed")]
    public int? WindSpeed { get; set; }
    
    [JsonPropertyName("rain_probability")]
    public int? RainProbability { get; set; }
    
    /// <summary>
    /// There is no JsonPropertyName here, so the payload key must match UvIndex under the
    /// serializer's naming options, and its value and advice are kept as text.
    /// </summary>
    public WeatherUv UvIndex { get; set; }
    
    [JsonPropertyName("air_quality")]
    public WeatherAirQuality AirQuality { get; set; }
    
    public string Clothing { get; set; }
    public WeatherSun Sun { get; set; }
}

public class WeatherUv
{
    public string Value { get; set; }
    public string Advice { get; set; }
}

public class WeatherAirQuality
{
    public string Status { get; set; }
    public int? Aqi { get; set; }
    public string Description { get; set; }
}

public class WeatherSun
{
    /// <summary>
    /// Sunrise and sunset stay as strings, and nothing in these classes parses them as times.
    /// </summary>
    public string Sunrise { get; set; }
    public string Sunset { get; set; }
}

public class WeatherHourly
{
    public string Time { get; set; }
    public int? Temp { get; set; }
    public string Condition { get; set; }
    public string Icon { get; set; }
    public int? Wind { get; set; }
    
    [JsonPropertyName("rain_prob")]
    public int? RainProb { get; set; }
}

public class WeatherDaily
{
    public string Date { get; set; }
    
    [JsonPropertyName("day_name")]
    public string DayName { get; set; }
    
    public string Condition { get; set; }
    public string Icon { get; set; }
    
    [JsonPropertyName("max_temp")]
    public int? MaxTemp { get; set; }
    
    [JsonPropertyName("min_temp")]
    public int? MinTemp { get; set; }
    
    [JsonPropertyName("wind_speed")]
    public int? WindSpeed { get; set; }
    
    [JsonPropertyName("rain_probability")]
    public int? RainProbability { get; set; }
    
    public string Details { get; set; }
}

public class WeatherData
{
    public WeatherCity City { get; set; }
    public WeatherCurrent Current { get; set; }
    public List<WeatherHourly> Hourly { get; set; }
    public List<WeatherDaily> Daily { get; set; }
    
    /// <summary>
    /// System.Text.Json reads this from an ISO 8601 string, and it stays null when the key is
    /// missing.
    /// </summary>
    [JsonPropertyName("fetched_at")]
    public DateTime? FetchedAt { get; set; }
}
