// Stand-in for Xamarin.Forms.GoogleMaps (not served here): what the app puts on a map (pins,
// route lines, coverage areas); the Map lists them as text, nothing is drawn.
using System.Collections.Generic;

namespace Xamarin.Forms.GoogleMaps
{
    public enum PinType { Place, SearchResult }

    // A marker image named by its file in the app's bundle.
    public sealed class BitmapDescriptor
    {
        internal BitmapDescriptor(string bundleName)
        {
            BundleName = bundleName;
        }

        internal string BundleName { get; }
    }

    public static class BitmapDescriptorFactory
    {
        public static BitmapDescriptor FromBundle(string bundleName)
        {
            return new BitmapDescriptor(bundleName);
        }
    }

    public class Pin
    {
        public PinType Type { get; set; }
        public string Label { get; set; }
        public string Address { get; set; }
        public Position Position { get; set; }
        public float Rotation { get; set; }
        public object Tag { get; set; }
        public bool IsVisible { get; set; } = true;
        public bool IsDraggable { get; set; }
        public BitmapDescriptor Icon { get; set; }
    }

    public class Polyline
    {
        public IList<Position> Positions { get; } = new List<Position>();
        public Color StrokeColor { get; set; } = Color.Blue;
        public float StrokeWidth { get; set; } = 1;
    }

    public class Polygon
    {
        public IList<Position> Positions { get; } = new List<Position>();
        public Color StrokeColor { get; set; } = Color.Blue;
        public float StrokeWidth { get; set; } = 1;
        public Color FillColor { get; set; } = Color.Blue;
    }
}
