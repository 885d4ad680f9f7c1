// Stands in for Plugin.Geolocator.Abstractions: the position and reverse-geocoded address types.
namespace Plugin.Geolocator.Abstractions
{
    /// <summary>
    /// Only latitude and longitude here; the library's Position also has accuracy, altitude and
    /// timestamp.
    /// </summary>
    public class Position
    {
        public Position() { }

        public Position(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }

    public class Address
    {
        public string Thoroughfare { get; set; }
        public string SubThoroughfare { get; set; }
        public string SubAdminArea { get; set; }
        public string Locality { get; set; }
        public string CountryName { get; set; }
    }
}
