/*
 * Holds one stored image record: its id, creation time, download URL, reference and numeric
 * status.
 */
using System;
namespace AppClient.Models
{
    

    public class ImageModel
    {
        public string _id { get; set; }

        public DateTime created_at { get; set; }

        public string downloadURL { get; set; }

        public string imageRef { get; set; }

        public int status { get; set; }
    }
}
