/*
 * Converts an integer rating to a string from "0" to "5" and also broadcasts every result under
 * "StarRateConverter".
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace AppClient.Behavior
{
    public class RatingConverterBehavior : IValueConverter
    {
        public Object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string res = "0";
            int intValue = (int)value;
            // Nonzero values map by remainder mod 5, with remainder 0 giving "5": 7 gives "2" and
            // 10 gives "5". A negative value such as -3 matches no branch and stays "0".
            if (intValue == 0)
                res = "0";
            else if (intValue % 5 == 1)
                res = "1";
            else if (intValue % 5 == 2)
                res = "2";
            else if (intValue % 5 == 3)
                res = "3";
            else if (intValue % 5 == 4)
                res = "4";
            else if (intValue % 5 == 0)
                res = "5";

            MessagingCenter.Send(res, "StarRateConverter");

            return res;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
