/*
 * Response wrapper with a success flag and a list of data items.
 */
using System.Collections.Generic;
namespace AppClient.Models
{
    public class ServiceRequest<T>
    {
        public bool success { get; set; }
        public List<T> data { get; set; }
    }
}
