/*
 * Shows a sharing page that uses itself as binding context, so XAML can bind to its QRCode string,
 * and lets the user open the settings page.
 */
using System;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing.Common;

namespace ElveMex
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Condividi : ContentPage
    {
        public string QRCode
        {
            get { return _qrcode; }
            set
            {
                // The change event is raised only for a new value, so bindings don't refresh
                // needlessly.
                if (_qrcode != value)
                {
                    _qrcode = value;
                    OnPropertyChanged(nameof(QRCode));
                }
            }
        }
        string _qrcode;
        public Condividi(string QRCode)
        {
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);
            // This is set before QRCode so that assignment's change event reaches bindings already
            // pointing at this page.
            BindingContext = this;
            this.QRCode = QRCode;



        }

        private async void ImpostazioniBtn_Clicked(object sender, EventArgs e)
        {

            await Navigation.PushAsync(new SettingsPage(false));

            page.CloseMenu();
        }

    }

}
