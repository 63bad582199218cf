// Stand-in for the Xamarin.CommunityToolkit package: the markup extensions the XAML uses,
// {xct:Translate key} and {xct:ImageResource id}.
using System;
using System.Linq;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Xamarin.CommunityToolkit.Extensions
{
    /// <summary>
    /// Binds the target to LocalizationResourceManager.Current[Text], so it follows a culture change.
    /// </summary>
    [ContentProperty(nameof(Text))]
    public class TranslateExtension : IMarkupExtension<BindingBase>
    {
        public string Text { get; set; }

        public BindingBase ProvideValue(IServiceProvider serviceProvider) =>
            new Binding($"[{Text}]", BindingMode.OneWay, source: LocalizationResourceManager.Current);

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);
    }

    /// <summary>
    /// An image embedded in the app: the loaded assembly that holds the resource Id (compiled XAML
    /// gives no root object to find the page's assembly from).
    /// </summary>
    [ContentProperty(nameof(Id))]
    public class ImageResourceExtension : IMarkupExtension<ImageSource>
    {
        public string Id { get; set; }

        public ImageSource ProvideValue(IServiceProvider serviceProvider)
        {
            var assembly = AppDomain.CurrentDomain.GetAssemblies()
                .FirstOrDefault(a => !a.IsDynamic && a.GetManifestResourceNames().Contains(Id));
            return assembly == null ? null : ImageSource.FromResource(Id, assembly);
        }

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);
    }
}
