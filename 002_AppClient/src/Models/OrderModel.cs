using System;

namespace AppClient.Models
{
    /// <summary>
    /// order/{id}/detail: the washer taking the order, where the wash is and when the washer arrives.
    /// </summary>
    public class OrderModel
    {
        public string washerId { get; set; }
        public GeoPointModel geo { get; set; }
        public DateTime estimated_arrival { get; set; }
        public string vehicleDetail { get; set; }
        public long time_max { get; set; }
    }

    public class GeoPointModel
    {
        public double _latitude { get; set; }
        public double _longitude { get; set; }
    }

    /// <summary>
    /// Reply of create_order, cancel_order and annul_order.
    /// </summary>
    public class OrderRequestModel
    {
        public bool success { get; set; }
        public string _id { get; set; }
    }

    public class PaymentStatus
    {
        public bool success { get; set; }
        public PaymentStatusData data { get; set; }
    }

    public class PaymentStatusData
    {
        public double amount { get; set; }
        public string currency { get; set; }
    }

    /// <summary>
    /// washer/{id}/getGeo: the washer's position and name.
    /// </summary>
    public class WasherModel
    {
        public WasherData data { get; set; }
    }

    public class WasherData
    {
        public WasherGeo geo { get; set; }
        public string name { get; set; }
        public string lastname { get; set; }
        public string picture { get; set; }
    }

    public class WasherGeo
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }
}
