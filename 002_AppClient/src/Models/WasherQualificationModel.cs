/*
 * A washer rating made of an integer value and a commentary text.
 */
namespace AppClient.Models
{
    public class WasherQualificationModel
    {
        public int value { get; set; }
        public string commentary { get; set; }
    }
}
