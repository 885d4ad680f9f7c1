/*
 * Binding converter that returns the negated bool rather than text. The cast fails on a null or
 * non-bool value, and ConvertBack throws, so it works one way only.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace AppClient.Converters
{
    public class BoolToYesNoConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var input = (bool)value;
            return !input;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
