/*
 * Looks up one string in a list by index for a two-value binding, yielding null whenever the
 * inputs cannot produce a valid element.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace ElveMex.Converter
{
    public class ArrayIndexMultiConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Exactly two values are expected: the list first, the index second.
            if (values.Length != 2)
            {
                return null;
            }

            if (values[0] == null || values[1] == null)
            {
                return null;
            }

            // Accepts a string array as is or copies an ObservableCollection<string> into one; any
            // other list type leaves array null.
            string[] array = values[0] is string[] ? values[0] as string[] :
                values[0] is ObservableCollection<string> ? (values[0] as ObservableCollection<string>).ToArray() : null;

            // Only a boxed int yields an index here; a long or a string index becomes null.
            int? index = values[1] as int?;
            // For example, with ["a","b"] an index of 1 returns "b", while 2 or -1 returns null.
            if (array != null && index != null && index >= 0 && index < array.Length)
            {
                return array[index.Value];
            }
            return null;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
