// Stand-in for the Xamarin.CommunityToolkit package: ShadowEffect's attached properties.
// There is no renderer here to draw a shadow: the properties only keep their values.
// It lives in Xamarin.CommunityToolkit.UI.Views.Options, a namespace the app's code imports.
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.UI.Views.Options
{
    public static class ShadowEffect
    {
        /// <summary>
        /// These properties have no property-changed handler, so setting them leaves the view's
        /// Effects unchanged; the toolkit's handler adds or removes its shadow effect there.
        /// </summary>
        public static readonly BindableProperty ColorProperty = BindableProperty.CreateAttached("Color", typeof(Color), typeof(ShadowEffect), Color.Default);
        public static readonly BindableProperty OpacityProperty = BindableProperty.CreateAttached("Opacity", typeof(double), typeof(ShadowEffect), 0.0);
        public static readonly BindableProperty RadiusProperty = BindableProperty.CreateAttached("Radius", typeof(double), typeof(ShadowEffect), 0.0);
        public static readonly BindableProperty OffsetXProperty = BindableProperty.CreateAttached("OffsetX", typeof(double), typeof(ShadowEffect), 0.0);
        public static readonly BindableProperty OffsetYProperty = BindableProperty.CreateAttached("OffsetY", typeof(double), typeof(ShadowEffect), 0.0);

        public static Color GetColor(BindableObject view) => (Color)view.GetValue(ColorProperty);

        public static void SetColor(BindableObject view, Color value) => view.SetValue(ColorProperty, value);

        public static double GetOpacity(BindableObject view) => (double)view.GetValue(OpacityProperty);

        public static void SetOpacity(BindableObject view, double value) => view.SetValue(OpacityProperty, value);

        public static double GetRadius(BindableObject view) => (double)view.GetValue(RadiusProperty);

        public static void SetRadius(BindableObject view, double value) => view.SetValue(RadiusProperty, value);

        public static double GetOffsetX(BindableObject view) => (double)view.GetValue(OffsetXProperty);

        public static void SetOffsetX(BindableObject view, double value) => view.SetValue(OffsetXProperty, value);

        public static double GetOffsetY(BindableObject view) => (double)view.GetValue(OffsetYProperty);

        public static void SetOffsetY(BindableObject view, double value) => view.SetValue(OffsetYProperty, value);
    }
}
