/*
 * Pairs a code string with a tip string; it has no logic.
 */
namespace AppClient.Code.Models
{
    public class ErrorCodeItem
    {
        public string code { get; set; }
        public string tip { get; set; }
    }
}
