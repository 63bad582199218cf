/*
 * Formats a Unix timestamp as a local date and time string, choosing a 12-hour or 24-hour clock
 * from the global hour-format setting.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using ElveMex.Global;

namespace ElveMex.Converter
{
    public class TimestampConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) return string.Empty;

            // The value must be a boxed long; a boxed int throws on this unboxing cast.
            DateTime dateTime = Utils.UnixTimeStampToDateTime((long)value);

            // A setting of 0 selects the 12-hour clock with a designator, so 14:05 shows as 02:05
            // PM under an English culture; any other value shows 14:05.
            if (GlobalResources.Current.HoursFormat == 0)
            {
                return dateTime.ToLocalTime().ToString("dd/MM/yyyy hh:mm tt");
            }
            return dateTime.ToLocalTime().ToString("dd/MM/yyyy HH:mm");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
