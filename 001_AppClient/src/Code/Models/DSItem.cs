/*
 * Holds an accountid and three host strings, and stamps createtime with local DateTime.Now when
 * constructed.
 */
using System;

namespace AppClient.Code.Models
{
    public class DSItem
    {
        public DateTime createtime { get; set; }
        public DSItem()
        {
            createtime = DateTime.Now;
        }


        public int accountid { get; set; }
        public string host { get; set; }
        public string updateurl { get; set; }
        public string clienthost { get; set; }
    }
}
