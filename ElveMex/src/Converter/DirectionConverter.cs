/*
 * Maps a boolean to a flex direction, reversing the order of the children when the value is true.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace ElveMex.Converter
{
    public class DirectionConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null and false both give Row; a non-boolean value throws on the cast.
            return (bool?)value == true ? FlexDirection.RowReverse : FlexDirection.Row;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
