/*
 * Generic response envelope with a success flag, a time, an error message and a data block holding
 * a list of items plus a nextitems list.
 */
using System;

namespace AppClient.Models
{
    using System.Collections.Generic;
    public class MyServiceRequest<T>
    {
        public bool success { get; set; }
        public Data<T> data { get; set; }
        public DateTime time { get; set; }
        public ErrorResult error { get; set; }
    }

    public class Data<T>
    {
        public List<T> items { get; set; }
        public List<T> nextitems { get; set; }

    }

    public class ErrorResult
    {
        public string message { get; set; }
    }
}
