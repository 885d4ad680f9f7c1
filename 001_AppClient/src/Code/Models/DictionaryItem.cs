/*
 * Holds one entry with name, content, kind, seq and pid values; it has no logic, and every numeric
 * field defaults to zero.
 */
namespace AppClient.Code.Models
{
    public class DictionaryItem
    {
        public long dictid { get; set; }
        public string name { get; set; }
        public string content { get; set; }
        public int kind { get; set; }
        public int seq { get; set; }
        public int isdel { get; set; }
        public long ticks { get; set; }
        public long pid { get; set; }
        public int num { get; set; }
    }
}
