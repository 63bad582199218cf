/*
 * Builds a read-only diagnostics view of the current thermostat. The constructor reads that
 * thermostat's saved status JSON from the application properties and deserializes it into a
 * Status. It then ticks one checkbox for each flag bit of the status's three bitmask fields. The
 * settings button opens SettingsPage on top of this page.
 */
using System;

using Newtonsoft.Json;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElveMex {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Diagnostica : ContentPage {
        /// <summary>
        /// Backing field for StatusInfo, assigned once in the constructor.
        /// </summary>
        Status _status;
        public Status StatusInfo {
            get {
                return _status;
            }
            set {
                // Skipping equal values avoids raising PropertyChanged for an assignment that
                // changes nothing.
                if (_status != value) {
                    _status = value;

                    OnPropertyChanged(nameof(StatusInfo));
                }
            }
        }

        public Diagnostica() {
            InitializeComponent();

            // Hides the navigation bar for this page only.
            NavigationPage.SetHasNavigationBar(this, false);


            // The key is Settings.TermostatoCorrente followed by "_status". The entry must exist
            // and hold a JSON string, otherwise the lookup or the deserialization fails and the
            // page is not built.
            StatusInfo = JsonConvert.DeserializeObject<Status>(Application.Current.Properties[Settings.TermostatoCorrente + "_status"] as string);

            // A box is ticked when its flag bit is set in the mask. For example, a mask holding
            // only NTC1_CA and DELTA_SONDE ticks just those two boxes in this group.
            EV_NTC1_CC_CHECKBOX.IsChecked = (StatusInfo.VolatileErrors & ErroriVolatili.NTC1_CC) != 0;
            EV_NTC1_CA_CHECKBOX.IsChecked = (StatusInfo.VolatileErrors & ErroriVolatili.NTC1_CA) != 0;
            EV_NTC2_CC_CHECKBOX.IsChecked = (StatusInfo.VolatileErrors & ErroriVolatili.NTC2_CC) != 0;
            EV_NTC2_CA_CHECKBOX.IsChecked = (StatusInfo.VolatileErrors & ErroriVolatili.NTC2_CA) != 0;
            EV_DELTA_SONDE_CHECKBOX.IsChecked = (StatusInfo.VolatileErrors & ErroriVolatili.DELTA_SONDE) != 0;
            EV_ERRORE_COMM_CHECKBOX.IsChecked = (StatusInfo.VolatileErrors & ErroriVolatili.ERROR_MISSING_COMM) != 0;
            EV_LOW_HEATING_RATE_CHECKBOX.IsChecked = (StatusInfo.VolatileErrors & ErroriVolatili.LOW_HEATING_RATE) != 0;


            // Same bit test, against NonVolatileErrors.
            ENV_ERROR_OVERHEATING_CHECKBOX.IsChecked = (StatusInfo.NonVolatileErrors & ErroriNonVolatili.ERROR_OVERHEATING) != 0;
            ENV_ERROR_TAMBIENT_CHECKBOX.IsChecked = (StatusInfo.NonVolatileErrors & ErroriNonVolatili.ERROR_TAMBIENT) != 0;
            ENV_DRY_HEATING_CHECKBOX.IsChecked = (StatusInfo.NonVolatileErrors & ErroriNonVolatili.DRY_HEATING) != 0;
            ENV_NTC1_OVERHEATING_CHECKBOX.IsChecked = (StatusInfo.NonVolatileErrors & ErroriNonVolatili.NTC1_OVERHEATING) != 0;
            ENV_NTC2_OVERHEATING_CHECKBOX.IsChecked = (StatusInfo.NonVolatileErrors & ErroriNonVolatili.NTC2_OVERHEATING) != 0;
            ENV_COMM_ERROR_CHECKBOX.IsChecked = (StatusInfo.NonVolatileErrors & 0x40) != 0;

            // Same bit test, against the water heater status bits.
            WHS_HEATING_IN_PROGRESS_CHECKBOX.IsChecked = (StatusInfo.WaterHeaterSts & WaterHeaterSts.HEATING_IN_PROGRESS) != 0;
            WHS_ANTI_FREEZE_ACTIVE_CHECKBOX.IsChecked = (StatusInfo.WaterHeaterSts & WaterHeaterSts.ANTI_FREEZE_ACTIVE) != 0;
            WHS_TAPPING_OVER_CHECKBOX.IsChecked = (StatusInfo.WaterHeaterSts & WaterHeaterSts.TAPPING_OVER) != 0;
            WHS_ANTI_BACTERICAL_RUNNING_CHECKBOX.IsChecked = (StatusInfo.WaterHeaterSts & WaterHeaterSts.ANTI_BACTERIAL_RUNNING) != 0;
            WHS_HEATING_FOR_ANTIBACTERICAL_OVER_CHECKBOX.IsChecked = (StatusInfo.WaterHeaterSts & WaterHeaterSts.HEATING_FOR_ANTIBACTERIAL_OVER) != 0;
            WHS_WIFI_ACTIVE_CHECKBOX.IsChecked = (StatusInfo.WaterHeaterSts & WaterHeaterSts.WIFI_ACTIVE) != 0;
        }

        private async void ImpostazioniBtn_Clicked(System.Object sender, System.EventArgs e) {
            // The push is awaited, so the next line runs only after SettingsPage has been shown.
            await Navigation.PushAsync(new SettingsPage(true));

            page.CloseMenu();
        }
    }
}
