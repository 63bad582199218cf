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
            JObject status = JObject.Parse((string)Application.Current.Properties[Settings.TermostatoCorrente+"_status"]);
            foreach (var prop in status.Properties())
            {
                StackLayout verticalStack = new StackLayout() { Orientation = StackOrientation.Horizontal };
                verticalStack.Children.Add(new Label() { Text = prop.Name, FontAttributes = FontAttributes.Bold, VerticalOptions = LayoutOptions.Center });
                verticalStack.Children.Add(new Label() { Text = prop.Value.ToString(), HorizontalOptions = LayoutOptions.FillAndExpand });
                propertiesStack.Children.Add(verticalStack);
            }

            BindingContext = this;
        }

        async void ImpostazioniBtn_Clicked(object sender, EventArgs e)
        {
            await this.Navigation.PushAsync(new SettingsPage(true));
            this.page.CloseMenu();
        }
    }
}
