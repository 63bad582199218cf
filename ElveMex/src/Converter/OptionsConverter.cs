/*
 * Picks a layout alignment from a boolean, End for true and Start for false or null.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace ElveMex.Converter
{
    public class OptionsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A value that is not a boolean throws on the cast.
            return (bool?)value == true ? LayoutOptions.End : LayoutOptions.Start;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
