// Stand-in for Xamarin.Forms.GoogleMaps (not served here): the plain values the app builds
// (coordinates, distances, regions, camera positions) and the map's setting objects.
using System;
using System.ComponentModel;
using System.Globalization;

namespace Xamarin.Forms.GoogleMaps
{
    /// <summary>
    /// Position stores latitude and longitude exactly as given. Xamarin.Forms.GoogleMaps' Position
    /// clamps latitude to −90…90 and longitude to −180…180, so out-of-range values pass through
    /// this stub unchanged.
    /// </summary>
    public struct Position
    {
        public Position(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }
        public double Longitude { get; }

        public override string ToString()
        {
            return Latitude.ToString("0.######", CultureInfo.InvariantCulture) + "," + Longitude.ToString("0.######", CultureInfo.InvariantCulture);
        }
    }

    public struct Distance
    {
        Distance(double meters)
        {
            Meters = meters;
        }

        internal double Meters { get; }

        public static Distance FromMeters(double meters)
        {
            return new Distance(meters);
        }

        public static Distance FromMiles(double miles)
        {
            return new Distance(miles * 1609.344);
        }
    }

    // A region of the map: its center and the radius it shows around it.
    public sealed class MapSpan
    {
        MapSpan(Position center, Distance radius)
        {
            Center = center;
            Radius = radius;
        }

        internal Position Center { get; }
        internal Distance Radius { get; }

        public static MapSpan FromCenterAndRadius(Position center, Distance radius)
        {
            return new MapSpan(center, radius);
        }
    }

    public sealed class CameraPosition
    {
        public CameraPosition(Position target, double zoom, double bearing, double tilt)
        {
            Target = target;
            Zoom = zoom;
            Bearing = bearing;
            Tilt = tilt;
        }

        internal Position Target { get; }
        internal double Zoom { get; }
        internal double Bearing { get; }
        internal double Tilt { get; }

        // The radius a zoom level shows: the whole earth at zoom 0, half as much each level up.
        internal MapSpan Span
        {
            get { return MapSpan.FromCenterAndRadius(Target, Distance.FromMeters(20037508.34 / Math.Pow(2, Zoom))); }
        }
    }

    [TypeConverter(typeof(CameraUpdateConverter))]
    public sealed class CameraUpdate
    {
        internal CameraUpdate(CameraPosition position)
        {
            Position = position;
        }

        internal CameraPosition Position { get; }
    }

    public static class CameraUpdateFactory
    {
        public static CameraUpdate NewCameraPosition(CameraPosition cameraPosition)
        {
            return new CameraUpdate(cameraPosition);
        }
    }

    // XAML's InitialCameraUpdate="lat, lon[, zoom[, bearing, tilt]]".
    public class CameraUpdateConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            var parts = (value ?? "").Split(',');
            if (parts.Length != 2 && parts.Length != 3 && parts.Length != 5)
                throw new InvalidOperationException("Cannot convert \"" + value + "\" into a CameraUpdate");
            Func<int, double> at = i => i < parts.Length ? double.Parse(parts[i].Trim(), CultureInfo.InvariantCulture) : 0;
            return CameraUpdateFactory.NewCameraPosition(new CameraPosition(new Position(at(0), at(1)), parts.Length > 2 ? at(2) : 10, at(3), at(4)));
        }
    }

    public enum MapType { Street, Satellite, Hybrid, Terrain, None }

    public sealed class UiSettings
    {
        public bool ZoomControlsEnabled { get; set; } = true;
        public bool MyLocationButtonEnabled { get; set; } = true;
    }
}
