// Stands in for the Android Java types Java.Math.BigDecimal and Java.Util.Currency, as far as the
// purchase log names them: an exact decimal amount and an ISO 4217 currency.
using System;
using System.Globalization;
using System.Linq;

namespace Java.Math
{
    public class BigDecimal
    {
        readonly decimal value;

        public BigDecimal(double value)
        {
            this.value = (decimal)value;
        }

        // Like the Java type, a text that is not a number is refused.
        public BigDecimal(string value)
        {
            this.value = decimal.Parse(value, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        public override string ToString() => value.ToString(CultureInfo.InvariantCulture);
    }
}

namespace Java.Util
{
    public class Currency
    {
        Currency(string code)
        {
            CurrencyCode = code;
        }

        public string CurrencyCode { get; }

        // Accepts only an ISO 4217 code that some region of this machine's culture data uses, and
        // throws for anything else, as the Java type does.
        public static Currency GetInstance(string currencyCode)
        {
            var known = CultureInfo.GetCultures(CultureTypes.SpecificCultures)
                .Select(c => { try { return new RegionInfo(c.Name).ISOCurrencySymbol; } catch (ArgumentException) { return null; } })
                .Contains(currencyCode);
            if (!known)
                throw new ArgumentException("Unknown currency code: " + currencyCode);
            return new Currency(currencyCode);
        }
    }
}
