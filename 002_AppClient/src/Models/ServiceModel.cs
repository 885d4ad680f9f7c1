namespace AppClient.Models
{
    /// <summary>
    /// A service of a car category; serviceType "primary" is a wash, any other an add-on.
    /// </summary>
    public class ServiceModel
    {
        public string _id { get; set; }
        public string name { get; set; }
        public long price { get; set; }
        public string description { get; set; }
        public string serviceId { get; set; }
        public long time_min { get; set; }
        public long time_max { get; set; }
        public string serviceType { get; set; }
    }
}
