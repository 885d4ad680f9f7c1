namespace AppClient.ProxyModels
{
    /// <summary>
    /// An order's position as create_order receives it: {latitude, longitude}.
    /// </summary>
    public class GeoPair<T1, T2>
    {
        public GeoPair(T1 latitude, T2 longitude)
        {
            this.latitude = latitude;
            this.longitude = longitude;
        }

        public T1 latitude { get; }
        public T2 longitude { get; }
    }
}
