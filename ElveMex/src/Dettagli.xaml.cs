/*
 * Parses the status JSON stored in the application properties under the current TermostatoCorrente
 * key, and shows one row with a bold name and a value label for each top-level property. A button
 * opens SettingsPage and then closes the menu.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json.Linq;
namespace ElveMex
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Dettagli : ContentPage
    {
        public Dettagli()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            // Throws if no entry exists for the key, if the stored value is not a string, or if
            // the text is not a JSON object.
            JObject status = JObject.Parse((string)Application.Current.Properties[Settings.TermostatoCorrente+"_status"]);
            foreach (var prop in status.Properties())
            {
                StackLayout propertyRow = new StackLayout() { Orientation = StackOrientation.Horizontal };
                propertyRow.Children.Add(new Label() { Text = prop.Name, FontAttributes = FontAttributes.Bold, VerticalOptions = LayoutOptions.Center });
                // Nested objects or arrays appear as their formatted JSON text, because
                // JToken.ToString returns that text.
                propertyRow.Children.Add(new Label() { Text = prop.Value.ToString(), HorizontalOptions = LayoutOptions.FillAndExpand });
                propertiesStack.Children.Add(propertyRow);
            }

            BindingContext = this;
        }

        async void ImpostazioniBtn_Clicked(object sender, EventArgs e)
        {
            await this.Navigation.PushAsync(new SettingsPage(true));
            // Runs only after the push has completed.
            this.page.CloseMenu();
        }
    }
}
