/*
 * Holds one operator group with a parent pid and a seq value; it has no logic.
 */
namespace AppClient.Code.Models
{
    public class OperatorGroupItem
    {
        public long groupid { get; set; }
        public string groupname { get; set; }
        public string remark { get; set; }
        public int isdel { get; set; }
        public long pid { get; set; }
        public int seq { get; set; }
    }
}
