/*
 * Describes a wash order sent to or read from the service: category and service references,
 * client, address and time details, payment fields, vehicle description and the assigned washer.
 */
using System;
using System.Collections.Generic;

namespace AppClient.Models
{
    public class Order
    {
        public DateTime accepted_at { get; set; }

        public string categoryId { get; set; }

        public string categoryRef { get; set; }

        public string serviceId { get; set; }
        public List<string> servicesIds { get; set; }

        public string serviceRef { get; set; }

        public string clientId { get; set; }

        public string clientName { get; set; }

        public string clientRef { get; set; }

        public long service { get; set; }

        public long category { get; set; }

        public string companyId { get; set; }

        public string createdByRef { get; set; }

        public DateTime created_at { get; set; }

        /// <summary>
        /// Nullable, so an order can carry no wash time, unlike created_at and accepted_at, which
        /// fall back to DateTime.MinValue when unset.
        /// </summary>
        public DateTime? wash_time { get; set; }

        public string direction { get; set; }

        public string directionType { get; set; }

        public string directionTypeSelected { get; set; }

        public string time { get; set; }

        public bool extra { get; set; }

        public bool sendNow { get; set; }

        /// <summary>
        /// Typed as object, so geo data of any shape is kept without a fixed schema.
        /// </summary>
        public object geo { get; set; }

        public string paymentSystem { get; set; }

        public string payMethod { get; set; }

        public string paymentOrdenNumber { get; set; }

        /// <summary>
        /// A new order starts with status 1 unless another value is assigned.
        /// </summary>
        public long status { get; set; } = 1;

        public string vehicleBrand { get; set; }

        public string vehicleModel { get; set; }

        public string vehicleColor { get; set; }

        public string vehiclePlate { get; set; }

        public string vehicleObs { get; set; }

        public string vehicle_id { get; set; }

        /// <summary>
        /// Defaults to CLP, the ISO 4217 code for the Chilean peso.
        /// </summary>
        public string currency { get; set; } = "CLP";

        public int timezoneOffset { get; set; }

        public string washerId { get; set; }
    }
}
