/*
 * Collects a Wi-Fi network, password, label and time zone for a thermostat, then hands them to a
 * shared BLE adapter that scans for devices. The checks run first: Bluetooth state, Bluetooth
 * permissions, internet, location permission and location services. When the page appears, it
 * fills the network field. On iOS this is the current SSID if on Wi-Fi, and on other platforms it
 * is a list to pick from. The time zone starts from the device's local zone and can be replaced by
 * searching zone names. Pages are created only through NewInstance.
 */
using Acr.UserDialogs;
using Teltarel.ZoneInfo;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using ElveMex.Resx;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static Plugin.BLE.CrossBluetoothLE;

namespace ElveMex
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AggiungiTermostato : ContentPage
    {
        /// <summary>
        /// Shared by every instance and created by GetAdapter on first use.
        /// </summary>
        static BLEAdapter _adapter;
        Timer timer;
        bool selected;
        bool connected;

        /// <summary>
        /// Holds the most recently created page. Each NewInstance call replaces it.
        /// </summary>
        static AggiungiTermostato aggiungiTermostato;

        static BLEAdapter GetAdapter()
        {
            if (_adapter == null)
                _adapter = new BLEAdapter();
            return _adapter;
        }
        public static AggiungiTermostato NewInstance()
        {
            aggiungiTermostato = new AggiungiTermostato();
            return aggiungiTermostato;
        }

        private AggiungiTermostato()
        {
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);

            // The local zone id is split on '/', so "Europe/Rome" gives ["Europe","Rome"], and the
            // first zone name starting with "Europe" and ending with "Rome" is chosen. If nothing
            // matches, FirstOrDefault yields null and the field stays empty, which the country
            // check later rejects.
            var tzParts = TimeZoneInfo.Local.Id.Split('/');
            paese.Text = TzTimeInfo.GetZoneNames().FirstOrDefault(t => t.StartsWith(tzParts[0]) && t.EndsWith(tzParts[tzParts.Length - 1])); 
        }

        private async void CercaTermostato_Clicked(object sender, EventArgs e)
        {
            Utils.PreventMultiClick(sender as Button);

            // The checks run in order. The first that fails shows its alert and stops the method.
            // A network counts as given if a list item is selected or text was typed.
            if (networks.SelectedItem == null && string.IsNullOrWhiteSpace(network.Text))
            {
                await DisplayAlert(AppResources.error_msg, AppResources.aggiungiTermostato_ssid_msg, AppResources.close_msg);
                return;
            }
            if (string.IsNullOrWhiteSpace(pwd.Text))
            {
                await DisplayAlert(AppResources.error_msg, AppResources.aggiungiTermostato_pwd_msg, AppResources.close_msg);
                return;
            }
            if (string.IsNullOrWhiteSpace(etichetta.Text))
            {
                await DisplayAlert(AppResources.error_msg, AppResources.aggiungiTermostato_etichetta_msg, AppResources.close_msg);
                return;
            }
            if (string.IsNullOrWhiteSpace(paese.Text))
            {
                await DisplayAlert(AppResources.error_msg, AppResources.aggiungiTermostato_country_msg, AppResources.close_msg);
                return;
            }

            // Waits until the Bluetooth state is known. Only Off blocks here, so any other state
            // goes on to the permission request.
            var btResult = await GetBluetoothState(Current);
            if (btResult == Plugin.BLE.Abstractions.Contracts.BluetoothState.Off)
            {
                await DisplayAlert(AppResources.error_msg, AppResources.ble_msg, AppResources.close_msg);
                return;
            }

            if (!await DependencyService.Get<IPermissionService>().RequestBlePermissions())
            {
                await DisplayAlert(AppResources.error_msg, AppResources.ble_msg, AppResources.close_msg);
                return;
            }

            if (!Utils.CheckForInternetConnection())
            {
                await DisplayAlert(AppResources.error_msg, AppResources.internet_msg, AppResources.close_msg);
                return;
            } 

            if (await CheckAndRequestPermissionAsync(new Permissions.LocationWhenInUse()) != PermissionStatus.Granted)
            {
                await DisplayAlert(AppResources.error_msg, AppResources.location_msg, AppResources.close_msg);
                return;
            }

            // When location services are off, settings are opened without an alert and the method
            // returns, so the user must tap again afterwards.
            if (!DependencyService.Get<ILocSettings>().IsLocationEnabled())
            { 
                DependencyService.Get<ILocSettings>().OpenSettings();
                return;
            }

            // This method shows the loading dialog but does not hide it.
            UserDialogs.Instance.ShowLoading(AppResources.loading_msg);

            // Only the label is trimmed. The SSID comes from the text entry on iOS and from the
            // selected list item on other platforms.
            ConfigurazioneTermostato config = new ConfigurazioneTermostato{ Etichetta = etichetta.Text.Trim(), Paese = paese.Text, Pwd = pwd.Text, SSID = Device.RuntimePlatform == "iOS" ? network.Text : networks.SelectedItem.ToString() }; 
            await GetAdapter().StartScanningForDevicesAsync(this, config);
        }

        Task<Plugin.BLE.Abstractions.Contracts.BluetoothState> GetBluetoothState(Plugin.BLE.Abstractions.Contracts.IBluetoothLE ble)
        {
            // A known state completes the task at once. Otherwise a one-shot handler waits for
            // StateChanged and removes itself before completing, so SetResult runs only once.
            var tcs = new TaskCompletionSource<Plugin.BLE.Abstractions.Contracts.BluetoothState>();
            if (ble.State != Plugin.BLE.Abstractions.Contracts.BluetoothState.Unknown)
            {
                tcs.SetResult(ble.State);
            }
            else
            {
                EventHandler<Plugin.BLE.Abstractions.EventArgs.BluetoothStateChangedArgs> handler = null;
                handler = (o, e) =>
                {
                    Plugin.BLE.CrossBluetoothLE.Current.StateChanged -= handler;
                    tcs.SetResult(e.NewState);
                };
                Plugin.BLE.CrossBluetoothLE.Current.StateChanged += handler;
            }
            return tcs.Task;
        }

        /// <summary>
        /// Asks the user only when the current status is not Granted, and returns whichever status
        /// results.
        /// </summary>
        public async Task<PermissionStatus> CheckAndRequestPermissionAsync<T>(T permission) where T : Permissions.BasePermission
        {
            var status = await permission.CheckStatusAsync();
            if (status != PermissionStatus.Granted)
                status = await permission.RequestAsync();

            return status;
        }

        private void search_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Searching starts at two characters. Shorter or empty text clears the results.
            if (!string.IsNullOrEmpty(e.NewTextValue) && e.NewTextValue.Length >= 2)
            {
                List<string> excluded_zones = new List<string>{ "CET", "CST6CDT", "EET", "EST", "EST5EDT", "HST", "MET", "MST", "MST7MDT", "PST8PDT", "WET" };
                // Drops "Etc/" zones and the listed abbreviation-style names, then matches
                // case-insensitively, so "rom" finds "Europe/Rome".
                results.ItemsSource = TzTimeInfo.GetZoneNames().Where(t => !t.ToUpper().StartsWith("ETC/") && !excluded_zones.Contains(t) && t.ToUpper().Contains(e.NewTextValue.ToUpper())); 
            }
            else
            {
                results.ItemsSource = null;
            }
        }

        private void results_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the search text also fires search_TextChanged, which empties the results
            // list.
            Device.BeginInvokeOnMainThread(() =>
            {
                paese.Text = (string)results.SelectedItem; 
                search.Text = ""; 
            });
        }

        async void ContentPage_Appearing(System.Object sender, System.EventArgs e)
        {
            // Once an Android network is selected, coming back to the page does not reload the
            // list.
            if (Device.RuntimePlatform == Device.Android && networks.SelectedIndex != -1)
                return;

            if (await CheckAndRequestPermissionAsync(new Permissions.LocationWhenInUse()) != PermissionStatus.Granted)
            {
                await DisplayAlert(AppResources.error_msg, AppResources.location_msg, AppResources.close_msg);
                return;
            }

            if (!DependencyService.Get<ILocSettings>().IsLocationEnabled())
            { 
                DependencyService.Get<ILocSettings>().OpenSettings();
                return;
            }

            // The early returns above happen before the loading dialog appears, so none of them
            // leaves it open.
            UserDialogs.Instance.ShowLoading(AppResources.loading_msg);

            if (Device.RuntimePlatform == Device.iOS)
            {
                if (Connectivity.ConnectionProfiles.Contains(ConnectionProfile.WiFi))
                    network.Text = await DependencyService.Get<INetworkHelper>().GetSSID();
            }
            else 
                networks.ItemsSource = await DependencyService.Get<INetworkHelper>().GetNetworkList();
            
            UserDialogs.Instance.HideLoading();
        }

        private async void ImpostazioniBtn_Clicked(object sender, EventArgs e)
        {
            // The menu is closed only after the settings page has been pushed.
            await Navigation.PushAsync(new SettingsPage(false));

            page.CloseMenu();
        }
    }
}
