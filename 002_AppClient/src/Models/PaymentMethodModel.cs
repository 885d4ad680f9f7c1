/*
 * A name and value pair describing one payment method option.
 */
namespace AppClient.Models
{
    public class PaymentMethodModel
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
