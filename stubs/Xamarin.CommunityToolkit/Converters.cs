// Stand-in for the Xamarin.CommunityToolkit package: the value converters the XAML uses.
// They live in Xamarin.CommunityToolkit.UI.Views, a namespace the app's code imports.
using System;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Xamarin.CommunityToolkit.UI.Views
{
    /// <summary>
    /// A converter usable both as a resource and inline ({xct:InvertedBoolConverter}).
    /// </summary>
    public abstract class ValueConverterExtension : IMarkupExtension<IValueConverter>, IValueConverter
    {
        public abstract object Convert(object value, Type targetType, object parameter, CultureInfo culture);

        public virtual object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            throw new NotSupportedException();

        public IValueConverter ProvideValue(IServiceProvider serviceProvider) => this;

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => this;
    }

    public class InvertedBoolConverter : ValueConverterExtension
    {
        /// <summary>
        /// A value that is not a bool fails the unboxing cast here, while the toolkit converter
        /// throws ArgumentException.
        /// </summary>
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) => !(bool)value;

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => !(bool)value;
    }

    public class IsNotNullOrEmptyConverter : ValueConverterExtension
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is string text ? text.Length > 0 : value != null;
    }

    public class EqualConverter : ValueConverterExtension
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) => Equals(value, parameter);
    }

    public class IntToBoolConverter : ValueConverterExtension
    {
        /// <summary>
        /// A value that is not an int fails the unboxing cast here, while the toolkit converter
        /// throws ArgumentException.
        /// </summary>
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) => (int)value != 0;
    }
}
