/*
 * Pairs a content string with an int kind; it has no logic.
 */
namespace AppClient.Code.Models
{
    public class MessageContentItem
    { 
        public string content { get; set; }
        public int kind { get; set; }
    }
}
