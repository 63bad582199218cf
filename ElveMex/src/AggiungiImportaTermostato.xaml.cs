/*
 * A page that offers two ways to add a thermostat, by manual entry or by QR code import, plus a
 * link to settings; each button handler pushes its target page onto the navigation stack.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ElveMex
{
    public partial class AggiungiImportaTermostato : ContentPage
    {

        public AggiungiImportaTermostato()
        {
            InitializeComponent();
            // The page is shown without a navigation bar.
            NavigationPage.SetHasNavigationBar(this, false);
        }

        private async void AddBtn_Clicked(object sender, EventArgs e)
        {
            Utils.PreventMultiClick(sender as ImageButton);
            await Navigation.PushAsync(AggiungiTermostato.NewInstance());

        }

        private async void ImportBtn_Clicked(object sender, EventArgs e)
        {
            Utils.PreventMultiClick(sender as ImageButton);
            // A new scanner page is created on every tap.
            var qrCodePage = new QRCodeScannerPage();

            await Navigation.PushAsync(qrCodePage);
        }

        async void ImpostazioniBtn_Clicked(object sender, System.EventArgs e)
        {
            await Navigation.PushAsync(new SettingsPage(false));
            page.CloseMenu();

        }
    }
}
