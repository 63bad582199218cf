/*
 * Sends a firmware update command to the current thermostat over MQTT, using a client and options
 * supplied by whoever creates the page. On a tap the handler checks the three input fields and
 * builds an OTA object. It connects if needed and publishes the object as JSON; any failure is
 * shown in an alert and skips the success message.
 */
using MQTTnet;
using Newtonsoft.Json;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElveMex
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UploadFirmware : ContentPage
    {
        IMqttClient mqttClient;
        MqttClientOptions options;

        public UploadFirmware(IMqttClient mqttClient, MqttClientOptions options)
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);

            this.mqttClient = mqttClient;
            this.options = options;
        }

        private async void ImpostazioniBtn_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new SettingsPage(true));
            page.CloseMenu();
        }

        private async void aggiornaFirmwareBtn_Clicked(object sender, EventArgs e)
        {
            Utils.PreventMultiClick(sender as Button);

            if (string.IsNullOrWhiteSpace(otaUrl.Text) || string.IsNullOrWhiteSpace(otaPort.Text) || string.IsNullOrWhiteSpace(otaVersion.Text))
            {
                await DisplayAlert("Error", "Occorre specificare tutti i campi","Chiudi");
                return;
            }

            var url = otaUrl.Text;
            // Any text not starting with "https" is treated as a path and put after a fixed base
            // address.
            if (!url.StartsWith("https")) { url = "https://firmware.example/" + url; }

            OTA ota = new OTA(url, otaPort.Text, otaVersion.Text);

            try
            {
                // Connects with the stored options only when the shared client is not connected,
                // so an open connection is reused.
                if (!mqttClient.IsConnected)
                {
                    await mqttClient.ConnectAsync(options);
                }
                // The topic is "P/", then the value of Settings.TermostatoCorrente, then
                // "/CMD/SET_OTA".
                await mqttClient.PublishAsync(new MqttApplicationMessageBuilder().WithTopic("P/" + Settings.TermostatoCorrente + "/CMD/SET_OTA").WithPayload(JsonConvert.SerializeObject(ota)).Build());
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", ex.Message, "Chiudi");
                return;
            }
            await DisplayAlert("Info", "Comando di aggiornamento inviato correttamente","Chiudi");
        }
    }
}
