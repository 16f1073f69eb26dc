// Stand-in for Esri ArcGIS Runtime 10.2 (coordinate notation): formats points as decimal degrees,
// degrees/minutes(/seconds), UTM, MGRS, GARS and GEOREF on WGS84 and parses those notations back.
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace Esri.ArcGISRuntime.Geometry
{
    public enum UtmConversionMode
    {
        LatitudeBandIndicators,
        NorthSouthIndicators
    }

    public enum MgrsConversionMode
    {
        Automatic,
        NewStyle,
        New180InZone01
    }

    public enum GarsConversionMode
    {
        Center
    }

    public static class ConvertCoordinate
    {
        private const string Bands = "CDEFGHJKLMNPQRSTUVWXX";
        private const string Letters = "ABCDEFGHJKLMNPQRSTUVWXYZ";
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        public static string ToDecimalDegrees(MapPoint point, int decimalPlaces)
        {
            LonLat(point, out double lon, out double lat);
            string format = "F" + decimalPlaces;
            return Pad(Math.Abs(lat).ToString(format, Inv), 2) + (lat < 0 ? "S " : "N ")
                + Pad(Math.Abs(lon).ToString(format, Inv), 3) + (lon < 0 ? "W" : "E");
        }

        public static string ToDegreesDecimalMinutes(MapPoint point, int decimalPlaces)
        {
            LonLat(point, out double lon, out double lat);
            return Sexagesimal(lat, 2, 1, decimalPlaces) + (lat < 0 ? "S " : "N ") + Sexagesimal(lon, 3, 1, decimalPlaces) + (lon < 0 ? "W" : "E");
        }

        public static string ToDegreesMinutesSeconds(MapPoint point, int decimalPlaces)
        {
            LonLat(point, out double lon, out double lat);
            return Sexagesimal(lat, 2, 2, decimalPlaces) + (lat < 0 ? "S " : "N ") + Sexagesimal(lon, 3, 2, decimalPlaces) + (lon < 0 ? "W" : "E");
        }

        public static string ToUtm(MapPoint point, UtmConversionMode utmConversionMode, bool addSpaces)
        {
            Utm(point, out int zone, out char band, out double easting, out double northing);
            char letter = utmConversionMode == UtmConversionMode.LatitudeBandIndicators ? band : (band >= 'N' ? 'N' : 'S');
            string separator = addSpaces ? " " : "";
            return zone.ToString(Inv) + letter + separator + Math.Floor(easting).ToString("0", Inv) + separator + Math.Floor(northing).ToString("0", Inv);
        }

        /// <summary>
        /// The MGRS mode is ignored, so longitude 180 always falls in zone 60 (ArcGIS's
        /// New180InZone01 puts it in zone 01), and the polar areas beyond 80°S and 84°N throw here
        /// instead of getting polar grid references.
        /// </summary>
        public static string ToMgrs(MapPoint point, MgrsConversionMode mgrsConversionMode, int precision, bool addSpaces, bool includeLeadingZero)
        {
            Utm(point, out int zone, out char band, out double easting, out double northing);
            int set = (zone - 1) % 3;
            char column = "ABCDEFGHJKLMNPQRSTUVWXYZ"[set * 8 + (int)Math.Floor(easting / 100000) - 1];
            char row = "ABCDEFGHJKLMNPQRSTUV"[((int)Math.Floor(northing / 100000) + (zone % 2 == 0 ? 5 : 0)) % 20];
            double unit = Math.Pow(10, 5 - precision);
            string e = Math.Floor(easting % 100000 / unit).ToString(Inv).PadLeft(precision, '0');
            string n = Math.Floor(northing % 100000 / unit).ToString(Inv).PadLeft(precision, '0');
            string separator = addSpaces ? " " : "";
            return (includeLeadingZero ? zone.ToString("00", Inv) : zone.ToString(Inv)) + band + separator + column + row
                + (precision > 0 ? separator + e + separator + n : "");
        }

        public static string ToGars(MapPoint point)
        {
            LonLat(point, out double lon, out double lat);
            double x = Math.Min((lon + 180) * 2, 719.9999999), y = Math.Min((lat + 90) * 2, 359.9999999);
            int cellX = (int)x, cellY = (int)y;
            int quarterX = (int)((x - cellX) * 2), quarterY = (int)((y - cellY) * 2);
            int keyX = (int)(((x - cellX) * 2 - quarterX) * 3), keyY = (int)(((y - cellY) * 2 - quarterY) * 3);
            return (cellX + 1).ToString("000", Inv) + Letters[cellY / 24] + Letters[cellY % 24]
                + ((1 - quarterY) * 2 + quarterX + 1) + ((2 - keyY) * 3 + keyX + 1);
        }

        public static string ToGeoref(MapPoint point, int precision = 2, bool addSpaces = false)
        {
            LonLat(point, out double lon, out double lat);
            double x = Math.Min(lon + 180, 359.9999999), y = Math.Min(lat + 90, 179.9999999);
            string text = "" + Letters[(int)(x / 15)] + Letters[(int)(y / 15)] + Letters[(int)(x % 15)] + Letters[(int)(y % 15)];
            if (precision > 0)
            {
                double scale = Math.Pow(10, precision - 2);
                string separator = addSpaces ? " " : "";
                text += separator + Math.Floor(x % 1 * 60 * scale).ToString(Inv).PadLeft(precision, '0')
                    + separator + Math.Floor(y % 1 * 60 * scale).ToString(Inv).PadLeft(precision, '0');
            }
            return text;
        }

        public static MapPoint FromDecimalDegrees(string coordinates, SpatialReference spatialReference)
        {
            return FromAngles(coordinates, spatialReference, 1);
        }

        public static MapPoint FromDegreesDecimalMinutes(string coordinates, SpatialReference spatialReference)
        {
            return FromAngles(coordinates, spatialReference, 2);
        }

        public static MapPoint FromDegreesMinutesSeconds(string coordinates, SpatialReference spatialReference)
        {
            return FromAngles(coordinates, spatialReference, 3);
        }

        public static MapPoint FromUtm(string coordinates, SpatialReference spatialReference, UtmConversionMode utmConversionMode)
        {
            var m = Match(coordinates, @"^(\d{1,2})\s*([A-Z])\s*(\d+(?:\.\d+)?)\s+(\d+(?:\.\d+)?)$");
            int zone = int.Parse(m.Groups[1].Value, Inv);
            char letter = m.Groups[2].Value[0];
            bool south = utmConversionMode == UtmConversionMode.LatitudeBandIndicators ? letter < 'N' : letter == 'S';
            double northing = double.Parse(m.Groups[4].Value, Inv) - (south ? 10000000 : 0);
            Projection.InverseTm(double.Parse(m.Groups[3].Value, Inv) - 500000, northing, zone * 6 - 183, out double lon, out double lat);
            return Projection.FromLonLat(lon, lat, spatialReference);
        }

        /// <summary>
        /// The MGRS mode is ignored; the reference is read the same way for every mode.
        /// </summary>
        public static MapPoint FromMgrs(string coordinates, SpatialReference spatialReference, MgrsConversionMode mgrsConversionMode)
        {
            var m = Match(coordinates, @"^(\d{1,2})([C-X])([A-Z])([A-V])((?:\d\d)*)$");
            int zone = int.Parse(m.Groups[1].Value, Inv);
            int bandIndex = Bands.IndexOf(m.Groups[2].Value[0]);
            int column = "ABCDEFGHJKLMNPQRSTUVWXYZ".IndexOf(m.Groups[3].Value[0]) - (zone - 1) % 3 * 8 + 1;
            int row = "ABCDEFGHJKLMNPQRSTUV".IndexOf(m.Groups[4].Value[0]);
            string digits = m.Groups[5].Value;
            if (bandIndex < 0 || column < 1 || column > 8 || row < 0)
            {
                throw new FormatException("No MGRS grid reference: " + coordinates);
            }
            int precision = digits.Length / 2;
            double unit = Math.Pow(10, 5 - precision);
            double easting = column * 100000 + (precision > 0 ? int.Parse(digits.Substring(0, precision), Inv) * unit : 0);
            double northing = (row - (zone % 2 == 0 ? 5 : 0) + 20) % 20 * 100000 + (precision > 0 ? int.Parse(digits.Substring(precision), Inv) * unit : 0);
            bool south = bandIndex < 10;
            Projection.ForwardTm(zone * 6 - 183, -80 + 8 * bandIndex, zone * 6 - 183, out double _, out double bandBottom);
            bandBottom += south ? 10000000 : 0;
            while (northing < bandBottom - 100000)
            {
                northing += 2000000;
            }
            Projection.InverseTm(easting - 500000, northing - (south ? 10000000 : 0), zone * 6 - 183, out double lon, out double lat);
            return Projection.FromLonLat(lon, lat, spatialReference);
        }

        public static MapPoint FromGars(string coordinates, SpatialReference spatialReference, GarsConversionMode garsConversionMode)
        {
            var m = Match(coordinates, @"^(\d{3})([A-Z])([A-Z])([1-4])?([1-9])?$");
            int cellX = int.Parse(m.Groups[1].Value, Inv) - 1;
            int cellY = Letters.IndexOf(m.Groups[2].Value[0]) * 24 + Letters.IndexOf(m.Groups[3].Value[0]);
            double lon = cellX / 2.0 - 180, lat = cellY / 2.0 - 90, size = 0.5;
            if (m.Groups[4].Success)
            {
                int quarter = m.Groups[4].Value[0] - '1';
                size = 0.25;
                lon += quarter % 2 * size;
                lat += (1 - quarter / 2) * size;
                if (m.Groups[5].Success)
                {
                    int key = m.Groups[5].Value[0] - '1';
                    size = 0.25 / 3;
                    lon += key % 3 * size;
                    lat += (2 - key / 3) * size;
                }
            }
            if (cellX < 0 || cellX >= 720 || cellY < 0 || cellY >= 360)
            {
                throw new FormatException("No GARS cell: " + coordinates);
            }
            return Projection.FromLonLat(lon + size / 2, lat + size / 2, spatialReference);
        }

        public static MapPoint FromGeoref(string coordinates, SpatialReference spatialReference)
        {
            var m = Match(coordinates, @"^([A-Z])([A-M])([A-Q])([A-Q])((?:\d\d)*)$");
            double lon = Letters.IndexOf(m.Groups[1].Value[0]) * 15 + Letters.IndexOf(m.Groups[3].Value[0]) - 180;
            double lat = Letters.IndexOf(m.Groups[2].Value[0]) * 15 + Letters.IndexOf(m.Groups[4].Value[0]) - 90;
            string digits = m.Groups[5].Value;
            if (digits.Length > 0)
            {
                int half = digits.Length / 2;
                double scale = Math.Pow(10, half - 2) * 60;
                lon += int.Parse(digits.Substring(0, half), Inv) / scale;
                lat += int.Parse(digits.Substring(half), Inv) / scale;
            }
            return Projection.FromLonLat(lon, lat, spatialReference);
        }

        private static void LonLat(MapPoint point, out double lon, out double lat)
        {
            Projection.ToLonLat(point, out lon, out lat);
            if (Math.Abs(lat) > 90 || Math.Abs(lon) > 180)
            {
                throw new ArgumentException("The point lies outside the valid longitude/latitude range.");
            }
        }

        private static void Utm(MapPoint point, out int zone, out char band, out double easting, out double northing)
        {
            LonLat(point, out double lon, out double lat);
            if (lat < -80 || lat > 84)
            {
                throw new ArgumentException("UTM and MGRS cover latitudes 80°S to 84°N only.");
            }
            // The zone comes from longitude alone; the standard's widened zones around southern
            // Norway and Svalbard are not applied.
            zone = Math.Min(60, (int)Math.Floor((lon + 180) / 6) + 1);
            band = Bands[(int)Math.Floor((lat + 80) / 8)];
            Projection.ForwardTm(lon, lat, zone * 6 - 183, out double x, out double y);
            easting = x + 500000;
            northing = lat < 0 ? y + 10000000 : y;
        }

        /// <summary>Degrees and minutes (parts 1) or degrees, minutes and seconds (parts 2), space separated.</summary>
        private static string Sexagesimal(double value, int degreeDigits, int parts, int decimalPlaces)
        {
            double factor = parts == 1 ? 60 : 3600;
            double total = Math.Round(Math.Abs(value) * factor, decimalPlaces);
            int degrees = (int)Math.Floor(total / factor);
            double rest = total - degrees * factor;
            string format = "00" + (decimalPlaces > 0 ? "." + new string('0', decimalPlaces) : "");
            string text = degrees.ToString(new string('0', degreeDigits), Inv) + " ";
            if (parts == 2)
            {
                int minutes = (int)Math.Floor(rest / 60);
                text += minutes.ToString("00", Inv) + " ";
                rest -= minutes * 60;
            }
            return text + rest.ToString(format, Inv);
        }

        private static string Pad(string number, int digits)
        {
            int point = number.IndexOf('.');
            return new string('0', Math.Max(0, digits - (point < 0 ? number.Length : point))) + number;
        }

        private static Match Match(string text, string pattern)
        {
            // Spaces only matter between UTM easting and northing; the other notations drop them.
            string trimmed = text.Trim();
            var m = Regex.Match(pattern.Contains(@"\s") ? trimmed : Regex.Replace(trimmed, @"\s", ""), pattern);
            if (!m.Success)
            {
                throw new FormatException("Unrecognised coordinate notation: " + text);
            }
            return m;
        }

        /// <summary>Reads one number per coordinate (parts 1), two (degrees, minutes) or three (and seconds).</summary>
        private static MapPoint FromAngles(string text, SpatialReference spatialReference, int parts)
        {
            var numbers = Regex.Matches(text, @"-?\d+(?:\.\d+)?").Cast<Match>().Select(m => double.Parse(m.Value, Inv)).ToList();
            var hemispheres = Regex.Matches(text, "[NSEW]").Cast<Match>().Select(m => m.Value[0]).ToList();
            if (numbers.Count != 2 * parts || (hemispheres.Count != 0 && hemispheres.Count != 2))
            {
                throw new FormatException("Unrecognised coordinate notation: " + text);
            }
            double first = Angle(numbers, 0, parts), second = Angle(numbers, parts, parts);
            double lat = first, lon = second;
            if (hemispheres.Count == 2)
            {
                if (hemispheres[0] == 'E' || hemispheres[0] == 'W')
                {
                    lat = second;
                    lon = first;
                }
                lat *= hemispheres.Contains('S') ? -1 : 1;
                lon *= hemispheres.Contains('W') ? -1 : 1;
            }
            if (Math.Abs(lat) > 90 || Math.Abs(lon) > 180)
            {
                throw new FormatException("Coordinates out of range: " + text);
            }
            return Projection.FromLonLat(lon, lat, spatialReference);
        }

        private static double Angle(System.Collections.Generic.List<double> numbers, int start, int parts)
        {
            double value = 0;
            for (int i = 0; i < parts; i++)
            {
                value += Math.Abs(numbers[start + i]) / Math.Pow(60, i);
            }
            return numbers[start] < 0 ? -value : value;
        }
    }
}
