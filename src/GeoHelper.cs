/*
 * Answers location questions from coordinates: whether a point lies inside one outline loaded from
 * Data/iran.geojson, which country code from a polygon file contains it, and which UTC offset to
 * use. The static constructor fills the outline once. The country polygons load lazily on first
 * detection and stay cached, and detection results are also cached per rounded coordinate. Offsets
 * come either from a fixed country-code table or from DetectTimezoneOffset, which tries the
 * outline, then coordinate boxes, then a longitude estimate. Load and parse failures leave data
 * empty instead of throwing.
 */
using System;
using System.Collections.Generic;

namespace PrayerWidget;

public static class GeoHelper
{
    private static readonly string DataRoot = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data");
    /// <summary>
    /// Outline vertices as [x, y] pairs in GeoJSON order, longitude then latitude; filled only by
    /// LoadIranGeoJson, which the static constructor runs once before any member is used.
    /// </summary>
    private static readonly List<double[]> _iranRing = new();
    
    // Country polygons caching
    private static List<CountryPolygon>? _countryPolygons = null;
    private static readonly object _countryLock = new object();
    /// <summary>
    /// Maps latitude and longitude rounded to two decimals to a detected code, empty results
    /// included, so a repeated lookup skips the polygon scan.
    /// </summary>
    private static readonly Dictionary<string, string> _countryDetectCache = new();

    /// <summary>
    /// One ring of a country: PolyX[i] is a longitude and PolyY[i] the latitude of the same vertex.
    /// A MULTIPOLYGON entry yields several rings sharing one Code.
    /// </summary>
    private class CountryPolygon
    {
        public string Code = "";
        public double[] PolyX = Array.Empty<double>();
        public double[] PolyY = Array.Empty<double>();
    }

    static GeoHelper()
    {
        LoadIranGeoJson();
    }

    private static void LoadIranGeoJson()
    {
        try
        {
            string path = System.IO.Path.Combine(DataRoot, "iran.geojson");
            if (!System.IO.File.Exists(path)) return;

            string json = System.IO.File.ReadAllText(path);
            using var doc = System.Text.Json.JsonDocument.Parse(json);
            var root = doc.RootElement;
            if (!root.TryGetProperty("features", out var features) || features.GetArrayLength() == 0) return;

            var geometry = features[0].GetProperty("geometry");
            string type = geometry.GetProperty("type").GetString() ?? "";
            var coords = geometry.GetProperty("coordinates");
            
            // Only the first feature's first ring is read: a Polygon's outer ring, the outer ring
            // of a MultiPolygon's first part, or a LineString's points. Any other type leaves the
            // element Undefined, so the ring stays empty and IsInsideIran returns false for every
            // point.
            System.Text.Json.JsonElement ringElement = default;
            if (type == "Polygon" && coords.GetArrayLength() > 0)
                ringElement = coords[0];
            else if (type == "MultiPolygon" && coords.GetArrayLength() > 0 && coords[0].GetArrayLength() > 0)
                ringElement = coords[0][0];
            else if (type == "LineString")
                ringElement = coords;

            if (ringElement.ValueKind == System.Text.Json.JsonValueKind.Array)
            {
                foreach (var pt in ringElement.EnumerateArray())
                {
                    double px = pt[0].GetDouble();
                    double py = pt[1].GetDouble();
                    _iranRing.Add(new double[] { px, py });
                }
            }
        }
        catch { }
    }

    public static bool IsInsideIran(double lat, double lng)
    {
        if (_iranRing.Count == 0) return false;
        return PointInRing(lat, lng, _iranRing);
    }

    /// <summary>
    /// Even-odd ray cast. Each edge whose latitudes straddle lat (one end above, one not) is
    /// intersected at lat, and the result toggles when the point lies west of the crossing; the
    /// straddle test also keeps yj - yi nonzero. For a square with corners at 0 and 10 and the
    /// point (5, 5), only the edge at longitude 10 toggles, so the point is inside.
    /// </summary>
    private static bool PointInRing(double lat, double lng, List<double[]> ring)
    {
        bool inside = false;
        int j = ring.Count - 1;
        for (int i = 0; i < ring.Count; i++)
        {
            double xi = ring[i][0];
            double yi = ring[i][1];
            double xj = ring[j][0];
            double yj = ring[j][1];

            if (((yi > lat) != (yj > lat)) &&
                (lng < (xj - xi) * (lat - yi) / (yj - yi) + xi))
            {
                inside = !inside;
            }
            j = i;
        }
        return inside;
    }

    // --- Country Detection (Ray Casting Polygon Algorithm) ---
    private static List<CountryPolygon> CountryPolygons()
    {
        // The unlocked check returns the cached list cheaply. The check inside the lock stops a
        // waiting caller from parsing again after another thread has finished.
        if (_countryPolygons != null) return _countryPolygons;
        lock (_countryLock)
        {
            if (_countryPolygons != null) return _countryPolygons;
            var list = new List<CountryPolygon>();
            try
            {
                // Tries Data/src first, then Data. With neither file, an empty list is cached.
                string path = System.IO.Path.Combine(DataRoot, "src", "polygons.properties");
                if (!System.IO.File.Exists(path))
                    path = System.IO.Path.Combine(DataRoot, "polygons.properties");

                if (System.IO.File.Exists(path))
                {
                    // A usable line reads CODE=TYPE, a space, then a parenthesised point list.
                    // Lines without '=' or without that space are skipped.
                    foreach (var line in System.IO.File.ReadLines(path))
                    {
                        if (string.IsNullOrWhiteSpace(line)) continue;
                        var trimmed = line.Trim();
                        int eqIdx = trimmed.IndexOf('=');
                        if (eqIdx < 0) continue;

                        string code = trimmed.Substring(0, eqIdx);
                        string value = trimmed.Substring(eqIdx + 1);
                        int spaceIdx = value.IndexOf(' ');
                        if (spaceIdx < 0) continue;

                        string type = value.Substring(0, spaceIdx);
                        string pointText = value.Substring(spaceIdx + 1).Trim();
                        // Strips leading '(' and trailing ')'. MULTIPOLYGON (((1 2, 3 4)),((5 6, 7
                        // 8))) becomes 1 2, 3 4)),((5 6, 7 8, which the split below turns into two
                        // point lists.
                        pointText = pointText.Trim('(').Trim(')');

                        if (type.Equals("POLYGON", System.StringComparison.OrdinalIgnoreCase))
                        {
                            list.Add(ParsePolygon(code, pointText));
                        }
                        else if (type.Equals("MULTIPOLYGON", System.StringComparison.OrdinalIgnoreCase))
                        {
                            var parts = pointText.Split(new[] { ")),((" }, System.StringSplitOptions.None);
                            foreach (var p in parts)
                            {
                                string ptString = p.Trim(new[] { '(', ')' });
                                list.Add(ParsePolygon(code, ptString));
                            }
                        }
                    }
                }
            }
            catch { }
            // Assigned even after an exception, so polygons parsed before it are kept and the file
            // is not read again.
            _countryPolygons = list;
            return list;
        }
    }

    /// <summary>
    /// Parses comma-separated "x y" pairs with the invariant culture, so a dot is always the
    /// decimal point. A pair with fewer than two parts or an unparsable number is dropped whole,
    /// which keeps PolyX and PolyY the same length.
    /// </summary>
    private static CountryPolygon ParsePolygon(string code, string pointsString)
    {
        var pairs = pointsString.Split(',');
        var xs = new List<double>(pairs.Length);
        var ys = new List<double>(pairs.Length);
        foreach (var pair in pairs)
        {
            var cleanPt = pair.Trim().Split(' ');
            if (cleanPt.Length >= 2)
            {
                if (double.TryParse(cleanPt[0], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double px) &&
                    double.TryParse(cleanPt[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double py))
                {
                    xs.Add(px);
                    ys.Add(py);
                }
            }
        }
        return new CountryPolygon { Code = code, PolyX = xs.ToArray(), PolyY = ys.ToArray() };
    }

    private static bool PointInPolygon(double targetX, double targetY, double[] polyX, double[] polyY)
    {
        int n = polyX.Length;
        if (n == 0) return false;

        // Skip polygons completely out of reasonable world bounds to bypass X-crossing jumps
        int far = 0;
        for (int i = 0; i < n; i++)
        {
            // Coarse reject: if every vertex is more than 90 degrees from the target in either
            // axis, the polygon counts as not containing the point. A target exactly on 0 skips
            // that axis's check.
            if ((targetY != 0 && (int)System.Math.Abs(polyY[i] - targetY) > 90) ||
                (targetX != 0 && (int)System.Math.Abs(polyX[i] - targetX) > 90)) far++;
        }
        // A polygon whose vertices are all far is rejected before the ray cast; for example, a
        // target at longitude 51 against vertices near longitude -100 differs by 151 degrees.
        if (far == n) return false;

        int j = n - 1;
        bool inside = false;
        for (int i = 0; i < n; i++)
        {
            // Half-open rule: one end below targetY and the other at or above it, so a vertex
            // exactly at targetY is counted once. Edges with both ends east of the target are
            // skipped, and the toggle needs the crossing to lie west of targetX.
            if (((polyY[i] < targetY && polyY[j] >= targetY) || 
                 (polyY[j] < targetY && polyY[i] >= targetY)) &&
                (polyX[i] <= targetX || polyX[j] <= targetX))
            {
                inside ^= (polyX[i] + (targetY - polyY[i]) / (polyY[j] - polyY[i]) * (polyX[j] - polyX[i]) < targetX);
            }
            j = i;
        }
        return inside;
    }

    public static string DetectCountryCode(double lat, double lng)
    {
        // Latitude 35.6892 and longitude 51.389 give the key 35.69_51.39. Every point in that grid
        // cell shares one cached answer.
        string cacheKey = System.Math.Round(lat, 2).ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) + "_" +
                          System.Math.Round(lng, 2).ToString("0.00", System.Globalization.CultureInfo.InvariantCulture);
                          
        if (_countryDetectCache.TryGetValue(cacheKey, out string? cachedCode))
            return cachedCode;

        string detected = "";
        try
        {
            // Polygons are tested in file order, and the first match wins.
            foreach (var poly in CountryPolygons())
            {
                // X is Longitude, Y is Latitude
                if (PointInPolygon(lng, lat, poly.PolyX, poly.PolyY))
                {
                    detected = poly.Code;
                    break;
                }
            }
        }
        catch { detected = ""; }

        _countryDetectCache[cacheKey] = detected;
        return detected;
    }

    /// <summary>
    /// Exact, case-sensitive match: IR gives 3.5, and an empty or unknown code gives null. A null
    /// code throws, since Dictionary rejects null keys.
    /// </summary>
    public static double? GetTimezoneByCountry(string code)
    {
        if (TzMap.TryGetValue(code, out double tz))
            return tz;
        return null;
    }

    /// <summary>
    /// One fixed whole-country offset in hours per code, with no daylight-saving change.
    /// </summary>
    private static readonly Dictionary<string, double> TzMap = new()
    {
        // Asia
        { "IR", 3.5 }, { "IQ", 3 }, { "AF", 4.5 }, { "PK", 5 }, { "TR", 3 }, { "SA", 3 }, { "AE", 4 }, { "QA", 3 }, { "KW", 3 }, { "BH", 3 }, { "OM", 4 }, { "YE", 3 },
        { "JO", 3 }, { "SY", 3 }, { "LB", 3 }, { "IL", 3 }, { "PS", 3 }, { "AZ", 4 }, { "AM", 4 }, { "GE", 4 }, { "TM", 5 }, { "UZ", 5 }, { "TJ", 5 }, { "KG", 6 }, { "KZ", 5 },
        { "IN", 5.5 }, { "BD", 6 }, { "LK", 5.5 }, { "NP", 5.75 }, { "MM", 6.5 }, { "CN", 8 }, { "JP", 9 }, { "KR", 9 }, { "TH", 7 }, { "VN", 7 }, { "ID", 7 }, { "MY", 8 }, { "SG", 8 }, { "PH", 8 },
        // Europe
        { "DE", 1 }, { "FR", 1 }, { "GB", 0 }, { "IT", 1 }, { "ES", 1 }, { "NL", 1 }, { "BE", 1 }, { "CH", 1 }, { "AT", 1 }, { "SE", 1 }, { "NO", 1 }, { "DK", 1 }, { "FI", 2 }, { "PL", 1 }, { "RU", 3 }, { "UA", 2 }, { "GR", 2 }, { "PT", 0 }, { "IE", 0 }, { "CZ", 1 }, { "HU", 1 }, { "RO", 2 }, { "BG", 2 }, { "RS", 1 },
        // Americas
        { "US", -5 }, { "CA", -5 }, { "MX", -6 }, { "BR", -3 }, { "AR", -3 }, { "CL", -4 }, { "CO", -5 },
        // Africa
        { "EG", 2 }, { "LY", 2 }, { "TN", 1 }, { "DZ", 1 }, { "MA", 1 }, { "SD", 2 }, { "ET", 3 }, { "ZA", 2 }, { "NG", 1 }, { "KE", 3 },
        // Oceania
        { "AU", 10 }, { "NZ", 12 }
    };

    /// <summary>
    /// A point inside Iran's outline gets 3.5, since neighbours' boxes overlap Iran. Otherwise it
    /// tries hard-coded boxes of [minLat, maxLat, minLng, maxLng, offset] in order, and the first
    /// match wins. Boxes overlap, so reordering them changes results. With no match, it estimates
    /// the offset from longitude.
    /// </summary>
    public static double DetectTimezoneOffset(double lat, double lng)
    {
        if (IsInsideIran(lat, lng)) return 3.5;
        var regions = new[]
        {
            new[] { 33.0, 38.5, 60.5, 74.9, 4.5 },
            new[] { 29.0, 33.0, 64.0, 74.9, 4.5 },
            new[] { 23.7, 37.1, 60.9, 77.8, 5.0 },
            new[] { 36.6, 41.1, 67.3, 75.2, 5.0 },
            new[] { 39.1, 43.3, 69.2, 80.3, 6.0 },
            new[] { 37.1, 45.6, 55.9, 73.2, 5.0 },
            new[] { 35.1, 42.8, 52.4, 66.7, 5.0 },
            new[] { 38.8, 41.3, 43.4, 46.6, 4.0 },
            new[] { 38.4, 41.9, 44.8, 50.4, 4.0 },
            new[] { 41.0, 43.6, 40.0, 46.7, 4.0 },
            new[] { 22.6, 26.1, 51.5, 56.4, 4.0 },
            new[] { 16.6, 26.4, 52.0, 59.9, 4.0 },
            new[] { 24.5, 26.2, 50.7, 51.7, 3.0 },
            new[] { 25.8, 26.3, 50.3, 50.8, 3.0 },
            new[] { 28.5, 30.1, 46.5, 48.4, 3.0 },
            new[] { 29.0, 37.4, 38.8, 48.6, 3.0 },
            new[] { 29.2, 33.4, 34.9, 39.3, 3.0 },
            new[] { 32.3, 37.3, 35.7, 42.4, 3.0 },
            new[] { 33.0, 34.7, 35.1, 36.6, 3.0 },
            new[] { 29.5, 33.3, 34.3, 35.9, 3.0 },
            new[] { 12.1, 19.0, 42.5, 54.5, 3.0 },
            new[] { 16.3, 32.2, 34.5, 55.7, 3.0 },
            new[] { 35.8, 42.1, 25.6, 44.8, 3.0 },
            new[] { 6.7, 35.5, 68.1, 97.4, 5.5 },
            new[] { 5.9, 9.9, 79.6, 81.9, 5.5 },
            new[] { 26.3, 30.5, 80.0, 88.2, 5.75 },
            new[] { 20.5, 26.7, 88.0, 92.7, 6.0 },
            new[] { 9.7, 28.5, 92.1, 101.2, 6.5 },
            new[] { 24.5, 40.0, 44.0, 63.5, 3.5 },
        };

        // Bounds are inclusive on all four sides.
        foreach (var r in regions)
        {
            if (lat >= r[0] && lat <= r[1] && lng >= r[2] && lng <= r[3])
                return r[4];
        }

        // Fallback is 15 degrees per hour, rounded to the nearest half hour. Longitude 52 gives 52
        // / 15 × 2 ≈ 6.93, which rounds to 7 and halves to 3.5. The clamp keeps results within -12
        // to 14; longitude -180 gives exactly -12.
        double utcOffset = Math.Round(lng / 15.0 * 2) / 2;
        return Math.Max(-12, Math.Min(14, utcOffset));
    }
}
