/*
 * Adds a thermostat over Bluetooth LE. It scans for devices whose names start with "TMW" and
 * connects to the last one found when the scan times out. It then writes Wi-Fi credentials and
 * country into one GATT service, reads the serial, registers the device with the server and opens
 * its management page. StartScanningForDevicesAsync must run first, because it stores the page
 * used for alerts and navigation and the configuration whose values are written. After that the
 * adapter events drive everything, sharing the devices list, the selected and connected flags and
 * a 3-second connection timer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElveMex.Resx;
using System.Text;
using Acr.UserDialogs;
using System.Threading;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using Xamarin.Forms;
using Plugin.BLE;
using System.Timers;
using Plugin.FirebasePushNotification;
using Newtonsoft.Json;
using System.Net.Http;
using System.Threading.Tasks;
using System.Net;
using Plugin.BLE.Abstractions;

namespace ElveMex
{
    /// <summary>
    /// This class abstracts the single BLE interfaces by exposing a single interface which follows
    /// the sequences of steps that are necessary to setup a thermostat
    /// 
    /// Call StartScanningForDevicesAsync to set the searching for devices with the selected policy and
    /// using the selected timeout 
    /// </summary>
    public class BLEAdapter
    {
        /// <summary>
        /// Matching devices in discovery order; only the last one is connected to.
        /// </summary>
        private List<IDevice> devices = new List<IDevice>();
        private ConfigurazioneTermostato conf;
        private Page page;
        private IAdapter adapter;

        /// <summary>
        /// Set once a matching device is found in the current scan, and cleared when a new scan
        /// starts.
        /// </summary>
        private bool selected = false;
        /// <summary>
        /// Makes repeated DeviceConnected events return early while a setup is running. It is
        /// cleared after disconnecting.
        /// </summary>
        private bool connected = false;

        /// <summary>
        /// One HttpClient shared by all instances for the registration request.
        /// </summary>
        private static readonly HttpClient client = new HttpClient();

        /// <summary>
        /// Connection timeout, started after a connect request and stopped in
        /// Adapter_DeviceConnected. If it elapses first, an error alert is shown.
        /// </summary>
        System.Timers.Timer timer;

        public BLEAdapter()
        {
            adapter = CrossBluetoothLE.Current.Adapter;
            adapter.ScanMode = ScanMode.LowLatency;
            // 3000 ms scan. The scan-ended message divides this by 1000, so it reports 3 seconds.
            adapter.ScanTimeout = 3000;
            adapter.ScanTimeoutElapsed += Adapter_ScanTimeoutElapsed;
            adapter.DeviceDiscovered += Adapter_DeviceDiscovered;
            adapter.DeviceConnectionLost += Adapter_DeviceConnectionLost;
            adapter.DeviceConnected += Adapter_DeviceConnected;
        }

        /// <summary>
        /// Runs when the scan ends. If no matching device was found, it hides the spinner and tells
        /// the user the scan finished. Otherwise it requests a connection to the last matching
        /// device and arms the timeout.
        /// </summary>
        private void Adapter_ScanTimeoutElapsed(object s, EventArgs a)
        {
            if (selected == false)
            {
                UserDialogs.Instance.HideLoading();
                page.DisplayAlert(AppResources.aggiungiTermostato_scansioneTerminata, string.Format(AppResources.aggiungiTermostato_scansioneTerminata_msg, adapter.ScanTimeout / 1000), AppResources.close_msg);
            }
            else
            {
                selected = true;

                // Fare connettere a BT
                try
                {
                    // Success is reported through the DeviceConnected event, and the timer below
                    // covers the case where that event never arrives.
                    adapter.ConnectToDeviceAsync(devices[devices.Count - 1]);

                    // Create a new Timer with Interval = 3000 milliseconds
                    timer = new System.Timers.Timer(3000);
                    // Fires once, so the error alert is not repeated every 3 seconds.
                    timer.AutoReset = false;

                    // Hook up the Elapsed event for the timer. 
                    timer.Elapsed += delegate (System.Object sender, ElapsedEventArgs e)
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            UserDialogs.Instance.HideLoading();
                            await page.DisplayAlert(AppResources.error_msg, AppResources.aggiungiTermostato_deviceConnError, AppResources.close_msg);
                        });
                    };

                    timer.Start();
                }
                catch (Exception e)
                {
                    UserDialogs.Instance.HideLoading();
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await page.DisplayAlert(AppResources.error_msg, AppResources.aggiungiTermostato_deviceConnError, AppResources.close_msg);
                    });
                }

            }
        }

        /// <summary>
        /// Keeps only devices with a non-blank name starting with "TMW". Any match enables the
        /// connection step at scan timeout.
        /// </summary>
        private void Adapter_DeviceDiscovered(object s, DeviceEventArgs a)
        {
            if (!string.IsNullOrWhiteSpace(a.Device.Name))
            {
                if (a.Device.Name.StartsWith("TMW"))
                {
                    devices.Add(a.Device);
                    selected = true;
                }
            }
        }

        private void Adapter_DeviceConnectionLost(object s, DeviceErrorEventArgs a)
        {
            // For some reason this point is reached also if no error message is provided by
            // the plugin. We consider this an error condition only if an error message is
            // available
            if (a.ErrorMessage != null)
            {
                UserDialogs.Instance.HideLoading();
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await page.DisplayAlert(AppResources.error_msg, AppResources.aggiungiTermostato_deviceConnError, AppResources.close_msg);
                });
            }
        }

        /// <summary>
        /// Runs the whole provisioning sequence on the first connection. Any exception in the try,
        /// including a server error, ends in the same generic connection-error alert, whose text
        /// ignores the exception message. The finally block disconnects if the device is still
        /// marked connected.
        /// </summary>
        private async void Adapter_DeviceConnected(object s, DeviceEventArgs a)
        {
            if (connected == true)
            {
                return;
            }

            IDevice device = a.Device;

            connected = true;
            // Stops the timeout so its error alert does not appear after a connection that
            // succeeded.
            timer.Stop();

            // Get device's services
            try
            {
                IReadOnlyList<IService> services = await device.GetServicesAsync();

                // Find required service
                bool found = false;
                int i = 0;
                // Walks the services until one whose Id, uppercased, starts with "6E400001"; only
                // that service is used.
                while (i < services.Count && !found)
                {
                    IService service = services[i];

                    Guid guid = service.Id;
                    // Check if it is the required service
                    if (guid.ToString().ToUpper().StartsWith("6E400001"))
                    {
                        found = true;
                        IReadOnlyList<ICharacteristic> characteristics = await service.GetCharacteristicsAsync();
                        // Indexes 0 to 4 are used, so five characteristics are required: 0 SSID, 1
                        // password, 2 serial (read), 3 save, 4 country.
                        if (characteristics.Count < 5)
                        {
                            throw new Exception(AppResources.aggiungiTermostato_notmw);
                        }
                        ICharacteristic setSSIDCharacteristic = characteristics[0]; // Set ssid
                        // A 512-byte MTU is requested before writing so that longer text values
                        // can fit in one write.
                        await service.Device.RequestMtuAsync(512);
                        string connssid = "staSSID=" + conf.SSID;
                        // A write that returns false aborts the setup with a step-specific
                        // exception, and the catch turns it into the generic alert.
                        if (!await setSSIDCharacteristic.WriteAsync(Encoding.ASCII.GetBytes(connssid)))
                        {
                            throw new Exception(AppResources.aggiungiTermostato_setSSID);
                        }
                        if (!await characteristics[1].WriteAsync(Encoding.ASCII.GetBytes("staPWD=" + conf.Pwd)))
                        {
                            throw new Exception(AppResources.aggiungiTermostato_setpwd);
                        }
                        byte[] serialBytes = await characteristics[2].ReadAsync();
                        string serial = "";

                        // Find a/many possible termination symbols
                        bool done = false;
                        // The serial is the ASCII text before the first zero byte. For example,
                        // bytes 'x','=','1','2',0 give "x=12". If there is no zero byte, serial
                        // stays empty.
                        for (int j = 0; j < serialBytes.Length && !done; j++)
                        {
                            if (serialBytes[j] == 0)
                            {
                                done = true;
                                byte[] res = new byte[j];
                                Array.Copy(serialBytes, res, j);
                                serial = Encoding.ASCII.GetString(res);
                            }
                        }

                        ICharacteristic setCountry = characteristics[4]; // Set country
                        string country = conf.Paese;
                        // Example: "America/Argentina/Salta" becomes "Argentina/Salta". Other
                        // zones, such as "Europe/Rome", are sent unchanged, and the trimmed value
                        // is also posted to the server.
                        if (country.StartsWith("America/Argentina") || country.StartsWith("America/North_Dakota") 
                            || country.StartsWith("America/Indiana") || country.StartsWith("America/Kentucky"))
                        {
                            // Argentina has 7 timezones so need some special care :-(
                            // Americas is also a special case of the above
                            country = country.Replace("America/", "");
                        }
                        if (!await setCountry.WriteAsync(Encoding.ASCII.GetBytes("country=" + country)))
                        {
                            throw new Exception(AppResources.aggiungiTermostato_countryError);
                        }
                        // Writing 1 to characteristic 3 comes after SSID, password and country, as
                        // the save step for those settings.
                        if (!await characteristics[3].WriteAsync(new byte[] { 1 }))
                        {
                            throw new Exception(AppResources.aggiungiTermostato_saveError);
                        }

                        string nome = conf.Etichetta.Trim(); // evita gli spazi all'inizio e alla fine

                        // Keeps the part after the first '=', so "x=12" gives "12". With no '=',
                        // the whole serial is used. With several, only the text between the first
                        // and second '=' is kept.
                        String seriale = serial.Split('=').Length < 2 ? serial : serial.Split('=')[1];

                        var values = new Dictionary<string, string>
                                    {
                                       { "email", Settings.Username },
                                       { "password", Settings.Password },
                                       { "nome", nome },
                                       { "seriale", seriale },
                                       { "version", App.Version },
                                       { "lang", Settings.Language },
                                       { "app", App.Name },
                                       { "country", country }
                                    };

                        var content = new FormUrlEncodedContent(values);
                        // Registers the thermostat for the stored user; any status other than 200
                        // counts as failure.
                        var response = await client.PostAsync(Settings.AssegnaTermostatoUrl, content);

                        if (response.StatusCode != HttpStatusCode.OK)
                        {
                            throw new Exception(AppResources.timeoutWifi);
                        }

                        var responseString = await response.Content.ReadAsStringAsync();
                        // A reply starting with "KO" is an error, and its first three characters
                        // are dropped, so "KO:busy" gives "busy". Any other reply must be JSON for
                        // a Termostato.
                        if (responseString.StartsWith("KO"))
                        {
                            // Error from the server
                            throw new Exception(responseString.Substring(3));
                        }

                        Termostato termostato = JsonConvert.DeserializeObject<Termostato>(responseString);
                        // Alerts use the topic "<serial>-<language>". When that topic is missing,
                        // every topic starting with the serial and a dash is dropped first, so
                        // after a language change only the current one stays.
                        String[] topics = CrossFirebasePushNotification.Current.SubscribedTopics;
                        if (!topics.Contains(seriale + "-" + Settings.Language))
                        {
                            //The country is not saved anywere in the ESP32 so we cannot unsubscribe from a wrongly country-based topic
                            for (int ii = 0; ii < topics.Length; ii++)
                            {
                                if (topics[ii].StartsWith(seriale + "-"))
                                {
                                    CrossFirebasePushNotification.Current.Unsubscribe(topics[ii]);
                                }
                            }
                            CrossFirebasePushNotification.Current.Subscribe(seriale + "-" + Settings.Language);
                        }
                        // Disconnects before navigating and clears connected, so the finally block
                        // does not disconnect a second time.
                        await adapter.DisconnectDeviceAsync(device);
                        connected = false;

                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            UserDialogs.Instance.HideLoading();

                            // If a GestioneTermostato page is already on the stack, the shared
                            // instance is reinitialised with the new thermostat and the stack is
                            // popped back to it. Otherwise a fresh instance is pushed.
                            int countGest = page.Navigation.NavigationStack.Count((Page p) => { return p is GestioneTermostato; });
                            if (countGest > 0)
                            {
                                GestioneTermostato gestioneTermostato = GestioneTermostato.GetInstance();
                                gestioneTermostato.AdvancedUser = Utils.IsAdvancedUser();
                                gestioneTermostato.Init(termostato);

                                await Utils.PopToPage(page.Navigation, gestioneTermostato);
                            }
                            else
                            {
                                GestioneTermostato gestioneTermostatoNew = GestioneTermostato.NewInstance();
                                gestioneTermostatoNew.AdvancedUser = Utils.IsAdvancedUser();
                                gestioneTermostatoNew.Init(termostato);

                                await page.Navigation.PushAsync(gestioneTermostatoNew);
                            }

                        });

                    }
                    i++;
                }
                // Also reached when the device reports no services at all.
                if (!found)
                {
                    throw new Exception(AppResources.aggiungiTermostato_notmw);
                }
            }
            catch (Exception e)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    UserDialogs.Instance.HideLoading();
                    await page.DisplayAlert(AppResources.error_msg, AppResources.aggiungiTermostato_deviceConnError, AppResources.close_msg);
                });
            }
            finally
            {
                // Make sure to disconnect
                if (connected == true)
                {
                    await adapter.DisconnectDeviceAsync(device);
                    connected = false;
                }
            }
        }

        /// <summary>
        /// Starts scanning for the near devices using the selected policy and with the timeout defined by ScanTimeout
        /// </summary>
        public async Task StartScanningForDevicesAsync(Page page, ConfigurazioneTermostato conf)
        {
            // Stores the page and configuration that the event handlers read later, and clears the
            // results of any earlier scan. Connection and setup happen in the adapter events, not
            // inside this task.
            this.page = page;
            this.conf = conf;

            devices.Clear();
            selected = false;
            await adapter.StartScanningForDevicesAsync();
        }
    }
}
