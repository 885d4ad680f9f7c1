/*
 * Pairs a string value with a list of PhotoBrowser photos.
 */
using System.Collections.Generic;
using Stormlion.PhotoBrowser;

namespace AppClient.Models
{
    public class MyServicePhotosMsg
    {
        public string Value { get; set; }
        public List<Photo> Photos { get; set; }
    }
}
