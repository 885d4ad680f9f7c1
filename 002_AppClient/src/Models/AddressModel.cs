namespace AppClient.Models
{
    /// <summary>
    /// A saved address; address holds "street, city, …" (the lists split it at the commas).
    /// </summary>
    public class AddressModel
    {
        public string _id { get; set; }
        public string name { get; set; }
        public string address { get; set; }
        public double lat { get; set; }
        public double lon { get; set; }
        public string floor { get; set; }
        public string parking { get; set; }
        public string type { get; set; }
        public string refer { get; set; }
    }
}
