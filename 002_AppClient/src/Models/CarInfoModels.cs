/*
 * Reply shapes for the car brand and model lists: each response pairs a success flag with its
 * items, and each model also carries the categoryId of its car category.
 */
using System.Collections.Generic;

namespace AppClient.Models
{
    public class CarBrandModel
    {
        public string _id { get; set; }
        public string name { get; set; }
    }

    public class CarModelModel
    {
        public string _id { get; set; }
        public string name { get; set; }
        public string categoryId { get; set; }
    }

    public class CarBrandResponse
    {
        public bool success { get; set; }
        public List<CarBrandModel> items { get; set; }
    }

    public class CarModelsResponse
    {
        public bool success { get; set; }
        public List<CarModelModel> items { get; set; }
    }
}
