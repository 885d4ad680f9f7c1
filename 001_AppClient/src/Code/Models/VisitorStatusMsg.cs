/*
 * Carries a status with the operatorid, operatorname and groupid it concerns.
 */
namespace AppClient.Code.Models
{
    public class VisitorStatusMsg
    { 
        public int status { get; set; }
        public long operatorid { get; set; }
        public string operatorname { get; set; }
        public long groupid { get; set; }
    }
}
