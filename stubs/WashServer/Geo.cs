// Replacement for the car-wash backend, the two map web services, the card-payment page and the push channel
// that 002 talks to: the geometry behind coverage, directions and place details, computed from the input.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;

namespace WashServer
{
    public static class Geo
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        /// <summary>Ray casting over a ring of [lon, lat] points.</summary>
        public static bool Inside(JArray ring, double lat, double lon)
        {
            var pts = ring.Select(p => (x: (double)p[0], y: (double)p[1])).ToList();
            bool inside = false;
            for (int i = 0, j = pts.Count - 1; i < pts.Count; j = i++)
            {
                if ((pts[i].y > lat) != (pts[j].y > lat) &&
                    lon < (pts[j].x - pts[i].x) * (lat - pts[i].y) / (pts[j].y - pts[i].y) + pts[i].x)
                    inside = !inside;
            }
            return inside;
        }

        /// <summary>The ring as the app reads it: "lon, lat, lon, lat, ..." (closed, the app drops the last point).</summary>
        public static string RingText(JArray ring)
        {
            return string.Join(", ", ring.SelectMany(p => new[] { ((double)p[0]).ToString(Inv), ((double)p[1]).ToString(Inv) }));
        }

        /// <summary>Google's encoded polyline of the given points.</summary>
        public static string Encode(IEnumerable<(double lat, double lng)> points)
        {
            var sb = new StringBuilder();
            long plat = 0, plng = 0;
            foreach (var p in points)
            {
                long lat = (long)Math.Round(p.lat * 1e5), lng = (long)Math.Round(p.lng * 1e5);
                EncodeValue(sb, lat - plat);
                EncodeValue(sb, lng - plng);
                plat = lat; plng = lng;
            }
            return sb.ToString();
        }

        static void EncodeValue(StringBuilder sb, long v)
        {
            v = v < 0 ? ~(v << 1) : v << 1;
            while (v >= 0x20)
            {
                sb.Append((char)((0x20 | (v & 0x1f)) + 63));
                v >>= 5;
            }
            sb.Append((char)(v + 63));
        }

        public static double Km(double lat1, double lon1, double lat2, double lon2)
        {
            double r = Math.PI / 180, dLat = (lat2 - lat1) * r, dLon = (lon2 - lon1) * r;
            double a = Math.Pow(Math.Sin(dLat / 2), 2) + Math.Cos(lat1 * r) * Math.Cos(lat2 * r) * Math.Pow(Math.Sin(dLon / 2), 2);
            return 6371 * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
        }

        /// <summary>Minutes by car through the city (30 km/h), at least one.</summary>
        public static int Minutes(double km)
        {
            return Math.Max(1, (int)Math.Ceiling(km / 30 * 60));
        }

        public static bool TryPoint(string text, out double lat, out double lng)
        {
            lat = lng = 0;
            var parts = (text ?? "").Split(',');
            return parts.Length == 2 && double.TryParse(parts[0], NumberStyles.Float, Inv, out lat)
                && double.TryParse(parts[1], NumberStyles.Float, Inv, out lng);
        }

        /// <summary>A position as the app sends it ({latitude, longitude} and the like, or [lat, lon]).</summary>
        public static bool TryGeo(JToken geo, out double lat, out double lon)
        {
            lat = lon = 0;
            if (geo is JArray a && a.Count >= 2) { lat = (double)a[0]; lon = (double)a[1]; return true; }
            if (!(geo is JObject o)) return false;
            var props = o.Properties().Where(p => p.Value.Type == JTokenType.Float || p.Value.Type == JTokenType.Integer).ToList();
            var pl = props.FirstOrDefault(p => p.Name.ToLowerInvariant().Contains("lat"));
            var pn = props.FirstOrDefault(p => p.Name.ToLowerInvariant().Contains("lon") || p.Name.ToLowerInvariant().Contains("lng"));
            if (pl == null || pn == null)
            {
                if (props.Count < 2) return false;
                pl = props[0]; pn = props[1];
            }
            lat = (double)pl.Value; lon = (double)pn.Value;
            return true;
        }

        /// <summary>A place id holds its address and position: base64url of "address|lat|lng".</summary>
        public static string PlaceId(string address, double lat, double lng)
        {
            var raw = Encoding.UTF8.GetBytes(address + "|" + lat.ToString(Inv) + "|" + lng.ToString(Inv));
            return Convert.ToBase64String(raw).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        /// <summary>Google's Place Details result made from the place id, or null when the id holds no place.</summary>
        public static JObject PlaceDetails(string placeId)
        {
            try
            {
                var b = (placeId ?? "").Replace('-', '+').Replace('_', '/');
                b = b.PadRight(b.Length + (4 - b.Length % 4) % 4, '=');
                var parts = Encoding.UTF8.GetString(Convert.FromBase64String(b)).Split('|');
                double lat = double.Parse(parts[1], Inv), lng = double.Parse(parts[2], Inv);
                var pieces = parts[0].Split(',').Select(s => s.Trim()).ToList();
                // First piece "Street 123" gives street_number and route; the rest are locality and up.
                var first = pieces[0];
                int sp = first.LastIndexOf(' ');
                string number = sp > 0 ? first.Substring(sp + 1) : "", route = sp > 0 ? first.Substring(0, sp) : first;
                var comps = new JArray(Comp(number, "street_number"), Comp(route, "route"));
                string[] kinds = { "locality", "administrative_area_level_2", "country" };
                for (int i = 1; i < pieces.Count; i++) comps.Add(Comp(pieces[i], kinds[Math.Min(i - 1, kinds.Length - 1)]));
                return new JObject
                {
                    ["place_id"] = placeId,
                    ["formatted_address"] = parts[0],
                    ["geometry"] = new JObject { ["location"] = new JObject { ["lat"] = lat, ["lng"] = lng } },
                    ["address_components"] = comps
                };
            }
            catch (Exception) { return null; }
        }

        static JObject Comp(string name, string type)
        {
            return new JObject { ["long_name"] = name, ["short_name"] = name, ["types"] = new JArray(type) };
        }
    }
}
