/*
 * Converts a two-letter language code into that language's name, written in its own script, for
 * display.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace ElveMex.Converter
{
    public class LangConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Formatting null produces an empty string, so null and empty input both fall through
            // to the empty result.
            var input = string.Format("{0}", value);
            if (!string.IsNullOrEmpty(input))
            {
                // Matching is exact and case-sensitive, so "EN" or "en-US" returns an empty
                // string.
                if (input.Equals("en"))
                    return "ENGLISH";
                else if (input.Equals("it"))
                    return "ITALIANO";
                else if (input.Equals("es"))
                    return "ESPAÑOL";
                else if (input.Equals("ar"))
                    return "الْعَرَبيّة";
                else if (input.Equals("el"))
                    return "ΕΛΛΗΝΙΚΑ";
            }
            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Returns an empty string rather than throwing, so a two-way binding writes back an
            // empty value.
            return string.Empty;
        }
    }
}
