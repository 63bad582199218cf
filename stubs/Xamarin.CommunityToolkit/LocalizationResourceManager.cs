// Stand-in for the Xamarin.CommunityToolkit package: LocalizationResourceManager, the app's current language.
// Changing CurrentCulture raises PropertyChanged for every property, so Translate bindings
// (which read the indexer) take the texts of the new culture.
using System.ComponentModel;
using System.Globalization;
using System.Resources;

namespace Xamarin.CommunityToolkit.Helpers
{
    public class LocalizationResourceManager : INotifyPropertyChanged
    {
        public static LocalizationResourceManager Current { get; } = new LocalizationResourceManager();

        ResourceManager resourceManager;
        CultureInfo currentCulture = CultureInfo.CurrentUICulture;

        public event PropertyChangedEventHandler PropertyChanged;

        public void Init(ResourceManager resource)
        {
            resourceManager = resource;
        }

        public CultureInfo CurrentCulture
        {
            get => currentCulture;
            set
            {
                currentCulture = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(null));
            }
        }

        public string this[string text] => resourceManager.GetString(text, currentCulture);
    }
}
