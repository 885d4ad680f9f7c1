// Stands in for Plugin.Geolocator's CrossGeolocator. The GPS fix is the point in the environment
// variables APPCLIENT_LAT / APPCLIENT_LON (invariant decimals), else a point in central Santiago de
// Chile. Reverse geocoding builds the address from the coordinates: the street and number come
// from the latitude and longitude, the town is the nearest one of a few Chilean cities.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Geolocator.Abstractions;

namespace Plugin.Geolocator
{
    public static class CrossGeolocator
    {
        public static Geolocator Current { get; } = new Geolocator();
    }

    public class Geolocator
    {
        const double DefaultLatitude = -33.4372, DefaultLongitude = -70.6506;

        static readonly (string City, string Province, double Lat, double Lon)[] Cities =
        {
            ("Santiago", "Santiago", -33.4489, -70.6693),
            ("Valparaíso", "Valparaíso", -33.0472, -71.6127),
            ("Concepción", "Concepción", -36.8270, -73.0503),
            ("Antofagasta", "Antofagasta", -23.6509, -70.3975),
        };

        public bool IsGeolocationEnabled => true;

        static double Read(string name, double fallback)
        {
            var text = Environment.GetEnvironmentVariable(name);
            return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var v) ? v : fallback;
        }

        public Task<Position> GetPositionAsync(TimeSpan? timeout = null, CancellationToken? token = null, bool includeHeading = false)
        {
            token?.ThrowIfCancellationRequested();
            return Task.FromResult(new Position(Read("APPCLIENT_LAT", DefaultLatitude), Read("APPCLIENT_LON", DefaultLongitude)));
        }

        public Task<IEnumerable<Address>> GetAddressesForPositionAsync(Position position, string mapKey = null)
        {
            if (position == null)
                throw new ArgumentNullException(nameof(position));
            var near = Cities.OrderBy(c => Math.Pow(c.Lat - position.Latitude, 2) + Math.Pow(c.Lon - position.Longitude, 2)).First();
            var address = new Address
            {
                Thoroughfare = "Calle " + position.Latitude.ToString("0.0000", CultureInfo.InvariantCulture),
                SubThoroughfare = ((int)(Math.Abs(position.Longitude) * 10000) % 10000).ToString(CultureInfo.InvariantCulture),
                SubAdminArea = near.Province,
                Locality = near.City,
                CountryName = "Chile"
            };
            return Task.FromResult<IEnumerable<Address>>(new[] { address });
        }
    }
}
