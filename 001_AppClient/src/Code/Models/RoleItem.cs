/*
 * Holds one role with a long permission value and a plist string; no code here acts on either.
 */
namespace AppClient.Code.Models
{
    public class RoleItem
    {
        public long roleid { get; set; }
        public string rolename { get; set; }
        public long permission { get; set; }
        public string remark { get; set; }
        public int isdel { get; set; }
        public int seq { get; set; }
        public string plist { get; set; }
    }
}
