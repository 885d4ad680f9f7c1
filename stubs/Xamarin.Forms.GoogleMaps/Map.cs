// Stand-in for Xamarin.Forms.GoogleMaps' Map (not served here): no tiles are drawn. The map
// keeps its region (InitialCameraUpdate until the first MoveToRegion, then each MoveToRegion
// moves it), its pins, route lines and areas, and gives FormsHost its screen lines:
//   map: center <lat>,<lon> radius <m> m
//   pin <label>: <lat>,<lon>              (visible pins)
//   route: <n> points <first> → <last>    (polylines joined end to start make one route)
//   polygon: <n> points
using System;
using System.Collections.Generic;
using System.Linq;

namespace Xamarin.Forms.GoogleMaps
{
    public class Map : View
    {
        public static readonly BindableProperty InitialCameraUpdateProperty = BindableProperty.Create(
            nameof(InitialCameraUpdate), typeof(CameraUpdate), typeof(Map), null,
            propertyChanged: (b, o, n) => ((Map)b).OnInitialCameraUpdate((CameraUpdate)n));

        MapSpan region = MapSpan.FromCenterAndRadius(new Position(0, 0), Distance.FromMeters(20037508.34));
        bool moved;

        public IList<Pin> Pins { get; } = new List<Pin>();
        public IList<Polyline> Polylines { get; } = new List<Polyline>();
        public IList<Polygon> Polygons { get; } = new List<Polygon>();
        public UiSettings UiSettings { get; } = new UiSettings();
        public bool MyLocationEnabled { get; set; }

        public CameraUpdate InitialCameraUpdate
        {
            get { return (CameraUpdate)GetValue(InitialCameraUpdateProperty); }
            set { SetValue(InitialCameraUpdateProperty, value); }
        }

        // Animated or not, the region changes at once.
        public void MoveToRegion(MapSpan mapSpan, bool animate = true)
        {
            if (mapSpan == null)
                throw new ArgumentNullException(nameof(mapSpan));
            moved = true;
            region = mapSpan;
        }

        public IEnumerable<string> ScreenLines()
        {
            var lines = new List<string>();
            lines.Add("map: center " + region.Center + " radius " + Math.Round(region.Radius.Meters) + " m");
            foreach (var pin in Pins.Where(p => p.IsVisible))
                lines.Add("pin " + pin.Label + ": " + pin.Position);
            foreach (var route in Routes())
                lines.Add("route: " + route.Count + " points " + route[0] + " → " + route[route.Count - 1]);
            foreach (var polygon in Polygons)
                lines.Add("polygon: " + polygon.Positions.Count + " points");
            return lines;
        }

        void OnInitialCameraUpdate(CameraUpdate update)
        {
            if (update != null && !moved)
                region = update.Position.Span;
        }

        // Consecutive polylines whose first point is the previous one's last point form one route.
        List<List<Position>> Routes()
        {
            var routes = new List<List<Position>>();
            foreach (var line in Polylines.Where(l => l.Positions.Count > 0))
            {
                var last = routes.LastOrDefault();
                if (last != null && last[last.Count - 1].Equals(line.Positions[0]))
                    last.AddRange(line.Positions.Skip(1));
                else
                    routes.Add(line.Positions.ToList());
            }
            return routes;
        }
    }
}
