/*
 * Turns a boolean binding into text alignment, giving End only when the value is true on iOS and
 * Start everywhere else.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace ElveMex.Converter
{
    public class AlignConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null or false value fails this test, and a non-boolean value throws on the cast.
            if ((bool?)value == true && Device.RuntimePlatform == "iOS")
            {
                return TextAlignment.End;
            }
            return TextAlignment.Start;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only one-way bindings are supported.
            throw new NotImplementedException();
        }
    }
}
