using System;

namespace AppClient.Models
{
    /// <summary>
    /// One order in the client's history (orders, orders/nextCloser); washername, washerpicture,
    /// isbefore and isfinished are filled in by the app.
    /// </summary>
    public class MyServicesModel
    {
        public string _id { get; set; }
        public int status { get; set; }
        public string washerId { get; set; }
        public DateTime wash_time { get; set; }
        public string address { get; set; }
        public string title { get; set; }
        public string vehicle_title { get; set; }
        public string total_pay { get; set; }
        public string time { get; set; }
        public long time_min { get; set; }
        public long time_max { get; set; }
        public string orderNumber { get; set; }
        public string time_string { get; set; }
        public string paymethod { get; set; }
        public string serviceTime { get; set; }
        public string washername { get; set; }
        public string washerpicture { get; set; }
        public bool isbefore { get; set; }
        public bool isfinished { get; set; }
    }
}
