using System.Collections.Generic;

namespace AppClient.Models
{
    public class RangeModel
    {
        public bool inside_range { get; set; }
    }

    /// <summary>
    /// region/get_info: the coverage polygon, one "lat, lng" text per point.
    /// </summary>
    public class CityModel
    {
        public List<string> data { get; set; }
    }

    /// <summary>
    /// A place-details answer (maps/api/place/details/json).
    /// </summary>
    public class GetDataFromPlaceId
    {
        public PlaceResult result { get; set; }
    }

    public class PlaceResult
    {
        public string formatted_address { get; set; }
        public PlaceGeometry geometry { get; set; }
        public List<AddressComponent> address_components { get; set; }
    }

    public class PlaceGeometry
    {
        public PlaceLocation location { get; set; }
    }

    public class PlaceLocation
    {
        public double lat { get; set; }
        public double lng { get; set; }
    }

    public class AddressComponent
    {
        public string short_name { get; set; }
    }

    /// <summary>
    /// A directions answer (maps/api/directions/json).
    /// </summary>
    public class PathModel
    {
        public List<PathRoute> routes { get; set; }
    }

    public class PathRoute
    {
        public OverviewPolyline overview_polyline { get; set; }
    }

    public class OverviewPolyline
    {
        public string points { get; set; }
    }

    /// <summary>
    /// One address suggestion in the map pages' lists.
    /// </summary>
    public class AddressInfo
    {
        public string Address { get; set; }
        public string PlaceId { get; set; }
    }
}
