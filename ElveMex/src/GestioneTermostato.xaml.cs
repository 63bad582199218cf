/*
 * Drives one thermostat page for a water heater. It receives status reports as JSON over an MQTT
 * connection secured with TLS and a client certificate, and stores each report under the selected
 * serial in Application.Current.Properties. It then maps the report's Cmd and status bits onto the
 * mode buttons, the temperature slider, the holiday text and an error toast. A repeating refresh
 * timer calls Refresh only while the page is on top and the user is not dragging, confirming or
 * picking a holiday day. Demo mode uses one local "demo" thermostat with no MQTT at all.
 * Settings.TermostatoCorrente is the key prefix that every stored value for the current heater
 * shares.
 */
using MQTTnet;
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;
using System.Text;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SkiaSharp.Views.Forms;
using static ElveMex.Components.Custom.PageTemplate;
using ElveMex.Global;
using Acr.UserDialogs;
using Xamarin.Essentials;
using System.Security.Cryptography.X509Certificates;
using System.Net.Sockets;
using System.Runtime.Serialization.Formatters;
using Plugin.FirebasePushNotification;
using Rollbar;
using ElveMex.Components.Custom;
using System.Security.Authentication;
using System.Timers;
using ElveMex.Resx;

namespace ElveMex
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GestioneTermostato : ContentPage
    {
        /// <summary>
        /// Static, so the normal page and the demo page share one MQTT client object, created on
        /// first read of mqttClient.
        /// </summary>
        static IMqttClient _mqttClient = null;
        public IMqttClient mqttClient
        {
            get
            {
                if (_mqttClient == null)
                {
                    _mqttClient = new MqttClientFactory().CreateMqttClient();
                }
                return _mqttClient;
            }
        }
        /// <summary>
        /// Filled by InitMQTT; holds the client id, broker endpoint and TLS settings for this page
        /// instance.
        /// </summary>
        public MqttClientOptions options { get; set; }

        /// <summary>
        /// While this timer exists and is enabled, the refresh timer skips its Refresh call.
        /// </summary>
        Timer timer;
        Timer refreshTimer;
        /// <summary>
        /// Read here only by the refresh timer's console log, which prints the seconds since this
        /// time.
        /// </summary>
        DateTime lastCommandTime;
        public bool demo { get; set; }

        /// <summary>
        /// Set by Init; the next status reply clears it and also queues a toast update.
        /// </summary>
        bool init = false;
        /// <summary>
        /// IsDragging and IsConfirming each block automatic refreshes and keep a reply from moving
        /// the slider's min, max and desired values.
        /// </summary>
        bool IsDragging = false;
        bool IsConfirming = false;
        bool RefreshRequested = false;

        bool openProgAnswer;
        bool progRequested;
        bool openSettingsOnProg;
        bool setupProgOnProg;
        OnOffButton prevButton;
        double prevTemp;

        bool _advancedUser = false;
        public bool AdvancedUser
        {
            get => _advancedUser;
            set
            {
                if (value != _advancedUser)
                {
                    _advancedUser = value;
                    OnPropertyChanged(nameof(AdvancedUser));
                }
            }
        }
        bool _heatingProgress = false;
        public bool HeatingProgress
        {
            get => _heatingProgress;
            set
            {
                if (_heatingProgress != value)
                {
                    _heatingProgress = value;
                    OnPropertyChanged(nameof(HeatingProgress));
                }
            }
        }
        /// <summary>
        /// Notifies only when a different Status object is assigned; changes made inside the
        /// current object, such as the set-point clamp or toggleCmdOff, raise no notification from
        /// this setter.
        /// </summary>
        Status _status;
        public Status StatusInfo
        {
            get => _status;
            set
            {
                if (_status != value)
                {
                    _status = value;
                    OnPropertyChanged(nameof(StatusInfo));
                }
            }
        }
        /// <summary>
        /// Null and an equal string are both ignored, so bindings are notified only on a real
        /// change.
        /// </summary>
        string _statusMessage="";
        public string StatusMessage
        {
            get => _statusMessage;
            set
            {
                if (value != null && !_statusMessage.Equals(value))
                {
                    _statusMessage = value;
                    OnPropertyChanged(nameof(StatusMessage));
                }
            }
        }
        /// <summary>
        /// Each thermostat keeps its own message under "&lt;serial&gt;_status_message"; a serial
        /// with no stored entry shows an empty message.
        /// </summary>
        private void LoadStatusMessage() 
        {
            StatusMessage = Application.Current.Properties.ContainsKey(Settings.TermostatoCorrente + "_status_message") ? (string)Application.Current.Properties[Settings.TermostatoCorrente + "_status_message"] : ""; 
        } 
        /// <summary>
        /// Writes the message to storage first and then reloads it, so the stored value and the
        /// bound property stay equal.
        /// </summary>
        private void UpdateStatusMessage(string message) 
        {
            Application.Current.Properties[Settings.TermostatoCorrente + "_status_message"] = message;
            LoadStatusMessage();
        }

        private void CancelStatusMessage() 
        {
            UpdateStatusMessage("");
        }
        bool _holidayClicked = false;
        public bool HolidayClicked
        {
            get => _holidayClicked;
            set
            {
                if (_holidayClicked != value)
                {
                    _holidayClicked = value;
                    OnPropertyChanged(nameof(HolidayClicked));
                }
            }
        }
        /// <summary>
        /// Created empty on first read without a change notification; assigning a new collection is
        /// what refreshes the picker.
        /// </summary>
        ObservableCollection<Termostato> _termostati;
        public ObservableCollection<Termostato> Termostati
        {
            get
            {
                if (_termostati == null)
                    _termostati = new ObservableCollection<Termostato>();
                return _termostati;
            }
            set
            {
                if (_termostati != value)
                {
                    _termostati = value;
                    OnPropertyChanged(nameof(Termostati));
                }
            }
        }
        Termostato _termostato;
        /// <summary>
        /// The picker's SelectedItem binding is two-way, so while it is removed a picker selection
        /// does not reach Termostato and a Termostato change does not move the picker.
        /// </summary>
        public void RemoveTermostatoBinding()
        {
            termostatiPicker.RemoveBinding(Picker.SelectedItemProperty);
        }
        public void SetTermostatoBinding()
        {
            termostatiPicker.SetBinding(Picker.SelectedItemProperty, new Binding("Termostato"));
        }
        /// <summary>
        /// Null and the current thermostat are ignored. A new one becomes the current serial in
        /// Settings, hides the toast and loads that serial's message, so the order matters:
        /// LoadStatusMessage reads Settings.TermostatoCorrente.
        /// </summary>
        public Termostato Termostato
        {
            get { return _termostato; }
            set
            {
                if (value != null)
                {
                    if (_termostato != value)
                    {
                        _termostato = value;
                        page.HideToast();
                        Settings.TermostatoCorrente = value.Seriale;
                        LoadStatusMessage();
                        if (!demo && !withoutRefresh)
                        {
                            // Stopping before starting restarts the refresh countdown, so the next
                            // automatic refresh is a full interval after this change.
                            StopTimers();
                            StartRefreshTimer();
                            Refresh();
                        }
                        termostatiPicker.ForceInvalidate();
                        OnPropertyChanged(nameof(Termostato));
                    }
                }
            }
        }
        bool withoutRefresh = false;
        /// <summary>
        /// The flag is read inside the Termostato setter, so this selects the thermostat without
        /// restarting the timer or calling Refresh; it is cleared again right after.
        /// </summary>
        public void CambiaTermostatoSenzaRefresh(Termostato t)
        {
            withoutRefresh = true;
            Termostato = t;
            withoutRefresh = false;
        }
        /// <summary>
        /// Set by NewInstance; GetInstance returns null until then.
        /// </summary>
        static GestioneTermostato instance = null;
        /// <summary>
        /// Builds the demo page when demo is true, otherwise the live page. InitializeComponent
        /// must run first, because the Termostato setter and the slider code below touch controls
        /// created from the XAML.
        /// </summary>
        private GestioneTermostato(bool demo) 
        {
            InitializeComponent(); 
            NavigationPage.SetHasNavigationBar(this, false);
            // Taller screens get a smaller slider row: 2400/1080 ≈ 2.22 gives 5 stars, and
            // 1920/1080 ≈ 1.78 gives 6.
            var ratio = DeviceDisplay.MainDisplayInfo.Height / DeviceDisplay.MainDisplayInfo.Width;
            sliderRow.Height = new GridLength(ratio>2?5:6, GridUnitType.Star);
            this.demo = demo;

            if (demo)
            {
                var termostatiDemo = new ObservableCollection<Termostato>()
                {
                    new Termostato
                    {
                        Nome="demo",
                        Seriale="demo"
                    }
                };

                Termostati = termostatiDemo;
                Termostato = termostatiDemo[0];
                slider.IsSampling = true;
                // The default demo status is stored only when "demo_status" is missing, so a demo
                // status saved earlier survives a new demo page.
                if (!Application.Current.Properties.ContainsKey(Termostato.Seriale + "_status"))
                {
                    StatusInfo = new Status
                    {
                        Cmd = 9,
                        T_set_min = 15,
                        T_set_max = 70,
                        T_SetPoint = 35,
                        T_Avg = 40,
                        Country = "Europe/Rome"
                    };
                    Application.Current.Properties[Termostato.Seriale + "_status"] = JsonConvert.SerializeObject(StatusInfo);

                }
            }
            else
            {
                // The live path connects nothing yet; it sets up MQTT, starts the refresh cycle
                // and asks for data once.
                InitMQTT();
                InitRefreshTimer();
                StartRefreshTimer();
                Refresh();
            }
            // Restores the last saved report for the selected serial, so the dial shows values
            // before any new reply arrives; with no selection or no saved report the controls keep
            // their XAML defaults.
            if (Termostato != null && Application.Current.Properties.ContainsKey(Termostato.Seriale + "_status"))
            {
                StatusInfo = JsonConvert.DeserializeObject<Status>((string)Application.Current.Properties[Termostato.Seriale + "_status"]);

                slider.MinTemperature = StatusInfo.T_set_min;
                slider.MaxTemperature = StatusInfo.T_set_max;
                // The set point is clamped into the slider's range: with min 15 and max 70, a set
                // point of 80 gives 70, 10 gives 15, and 35 stays 35.
                slider.DesiredTemperature = StatusInfo.T_SetPoint < StatusInfo.T_set_min ? StatusInfo.T_set_min : StatusInfo.T_SetPoint > StatusInfo.T_set_max ? StatusInfo.T_set_max : StatusInfo.T_SetPoint;
                slider.CurrentTemperature = StatusInfo.T_Avg;

                if ((StatusInfo.Cmd & (int)Status.CmdMask.WHCmdOnMask) != 0) //caldaia è accesa
                {
                    DisplayON();
                }
                else
                {
                    DisplayOFF();
                }
            }

            // A holiday can end from tomorrow up to 49 days ahead, and no day is chosen at start.
            HolidayPicker.MinimumDate = DateTime.Now.AddDays(1);
            HolidayPicker.MaximumDate = DateTime.Now.AddDays(49);
            HolidayPicker.NullableDate = null;

            // Set last, so the bindings first read the values prepared above.
            BindingContext = this;
        }
        /// <summary>
        /// Live-only twin of the constructor above; Termostato is still null here unless Refresh
        /// selects one, and then the restore block is skipped.
        /// </summary>
        private GestioneTermostato()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            var ratio = DeviceDisplay.MainDisplayInfo.Height / DeviceDisplay.MainDisplayInfo.Width;
            sliderRow.Height = new GridLength(ratio > 2 ? 5 : 6, GridUnitType.Star);
            this.demo = false;

            InitMQTT();
            InitRefreshTimer();
            StartRefreshTimer();
            Refresh();
            if (Termostato != null && Application.Current.Properties.ContainsKey(Termostato.Seriale + "_status"))
            {
                StatusInfo = JsonConvert.DeserializeObject<Status>((string)Application.Current.Properties[Termostato.Seriale + "_status"]);

                slider.MinTemperature = StatusInfo.T_set_min;
                slider.MaxTemperature = StatusInfo.T_set_max;
                slider.DesiredTemperature = StatusInfo.T_SetPoint < StatusInfo.T_set_min ? StatusInfo.T_set_min : StatusInfo.T_SetPoint > StatusInfo.T_set_max ? StatusInfo.T_set_max : StatusInfo.T_SetPoint;
                slider.CurrentTemperature = StatusInfo.T_Avg;

                if ((StatusInfo.Cmd & (int)Status.CmdMask.WHCmdOnMask) != 0) //caldaia è accesa
                {
                    DisplayON();
                }
                else
                {
                    DisplayOFF();
                }
            }

            HolidayPicker.MinimumDate = DateTime.Now.AddDays(1);
            HolidayPicker.MaximumDate = DateTime.Now.AddDays(49);
            HolidayPicker.NullableDate = null;

            BindingContext = this;
        }
        public double GetDesiredTemperature()
        {
            return slider.DesiredTemperature;
        }
        public void InvalidateSlider()
        {
            slider.Invalidate();
        }
        /// <summary>
        /// May return null if NewInstance was never called.
        /// </summary>
        public static GestioneTermostato GetInstance()
        {
            return instance;
        }
        /// <summary>
        /// Replaces the stored page each time; every call also runs InitMQTT again on the shared
        /// static client with a new client id.
        /// </summary>
        public static GestioneTermostato NewInstance()
        {
            instance = new GestioneTermostato();
            return instance;
        }
        static GestioneTermostato demoInstance = null;
        public static GestioneTermostato GetDemoInstance()
        {
            return demoInstance;
        }
        public static GestioneTermostato NewDemoInstance()
        {
            demoInstance = new GestioneTermostato(true);
            return demoInstance;
        }
        void StopTimers()
        {
            StopRefreshTimer();
        }
        /// <summary>
        /// Prepares but does not open the connection: options for mutual TLS, plus three event
        /// handlers attached to the shared client.
        /// </summary>
        void InitMQTT()
        {
            var c = new X509Certificate(Convert.FromBase64String("MIIDQTCCAimgAwIBAgITBmyfz5m/jAo54vB4ikPmljZbyjANBgkqhkiG9w0BAQsFADA5MQswCQYDVQQGEwJVUzEPMA0GA1UEChMGQW1hem9uMRkwFwYDVQQDExBBbWF6b24gUm9vdCBDQSAxMB4XDTE1MDUyNjAwMDAwMFoXDTM4MDExNzAwMDAwMFowOTELMAkGA1UEBhMCVVMxDzANBgNVBAoTBkFtYXpvbjEZMBcGA1UEAxMQQW1hem9uIFJvb3QgQ0EgMTCCASIwDQYJKoZIhvcNAQEBBQADggEPADCCAQoCggEBALJ4gHHKeNXjca9HgFB0fW7Y14h29Jlo91ghYPl0hAEvrAIthtOgQ3pOsqTQNroBvo3bSMgHFzZM9O6II8c+6zf1tRn4SWiw3te5djgdYZ6k/oI2peVKVuRF4fn9tBb6dNqcmzU5L/qwIFAGbHrQgLKm+a/sRxmPUDgH3KKHOVj4utWp+UhnMJbulHheb4mjUcAwhmahRWa6VOujw5H5SNz/0egwLX0tdHA114gk957EWW67c4cX8jJGKLhD+rcdqsq08p8kDi1L93FcXmn/6pUCyziKrlA4b9v7LWIbxcceVOF34GfID5yHI9Y/QCB/IIDEgEw+OyQmjgSubJrIqg0CAwEAAaNCMEAwDwYDVR0TAQH/BAUwAwEB/zAOBgNVHQ8BAf8EBAMCAYYwHQYDVR0OBBYEFIQYzIU07LwMlJQuCFmcx7IQTgoIMA0GCSqGSIb3DQEBCwUAA4IBAQCY8jdaQZChGsV2USggNiMOruYou6r4lK5IpDB/G/wkjUu0yKGX9rbxenDIU5PMCCjjmCXPI6T53iHTfIUJrU6adTrCC2qJeHZERxhlbI1Bjjt/msv0tadQ1wUsN+gDS63pYaACbvXy8MWy7Vu33PqUXHeeE6V/Uq2V8viTO96LXFvKWlJbYK8U90vvo/ufQJVtMVT8QtPHRh8jrdkPSHCa2XV4cdFyQzR1bldZwgJcJmApzyMZFo6IQ6XU5MsI+yMRQ+hDKXJioaldXgjUkK642M4UwtBV8ob2xJNDd2ZhwLnoQdeXeGADbkpyrqXRfboQnoZsG4q5WTP468SQvvG5"));
            // The client certificate and its password come from Settings as base64 and text;
            // Exportable lets the private key be exported from the certificate object.
            var cert = new X509Certificate2(Convert.FromBase64String(Settings.ClientCertificate), Settings.ClientCertificatePassword,
                           X509KeyStorageFlags.Exportable);

            // Each call uses a new GUID as client id. The server is the host and port from
            // Settings, restricted to IPv4. Only TLS 1.2 is allowed, and untrusted certificates
            // and chain errors fail the handshake, but revocation errors are ignored.
            options = new MqttClientOptionsBuilder()
                .WithClientId(Guid.NewGuid().ToString())
                .WithTcpServer(Settings.AWSHost, Settings.AWSPort, AddressFamily.Unspecified)
                .WithAddressFamily(AddressFamily.InterNetwork)
              
                .WithTlsOptions(new MqttClientTlsOptionsBuilder()
                    .UseTls()
                    .WithClientCertificates(new X509Certificate2Collection(cert))
                    .WithSslProtocols(SslProtocols.Tls12)
                    .WithAllowUntrustedCertificates(false)
                    .WithIgnoreCertificateChainErrors(false)
                    .WithIgnoreCertificateRevocationErrors(true)
									  .Build()
									)
                .Build();


            // OnMessageArrived handles both replies, STATUS and PRG, by their topic.
            mqttClient.ApplicationMessageReceivedAsync += e => { OnMessageArrived(mqttClient, e); return Task.CompletedTask; };
            // The connect and disconnect handlers are attached here too.
            mqttClient.ConnectedAsync += HandleConnectedAsync;
            mqttClient.DisconnectedAsync += HandleDisconnectedAsync;
        }

        /// <summary>
        /// Adds or replaces a thermostat and selects it, on the main thread because it changes
        /// bound properties. StatusInfo gets a placeholder report until the heater answers.
        /// </summary>
        public void Init(Termostato termostato)
        {
            init = true;
            Device.BeginInvokeOnMainThread(() =>
            {
                StatusInfo = new Status
                {
                    Cmd = 9,
                    T_set_min = 15,
                    T_set_max = 70,
                    T_SetPoint = 35,
                    T_Avg = 30,
                    Country = "Europe/Rome"
                };
                var nuoviTermostati = new ObservableCollection<Termostato>();
                // Drops any entry with the same serial, then appends the new object: with [A, B,
                // C] and a new B, the result is [A, C, new B].
                for (var i = 0; i < Termostati.Count; i++)
                {
                    if (!Termostati[i].Seriale.Equals(termostato.Seriale))
                    {
                        nuoviTermostati.Add(Termostati[i]);
                    }
                }
                nuoviTermostati.Add(termostato);
                // A new collection instance is assigned so the Termostati setter raises its change
                // notification.
                Termostati = nuoviTermostati;
                Termostato = termostato;
            });
        }

        /// <summary>
        /// Creates the repeating refresh timer but does not start it; StartRefreshTimer does that.
        /// </summary>
        void InitRefreshTimer()
        {
            var sec = Settings.TimeBeforeNextRefresh;
            // The interval is given in milliseconds, so a setting of 30 seconds becomes 30000.
            refreshTimer = new System.Timers.Timer(sec * 1000);
            refreshTimer.Elapsed += (sender, e) =>
            {
                // Elapsed runs off the UI thread, so the checks and Refresh are moved to the main
                // thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    Console.WriteLine("DateTime.Now - lastCommandTime = "+ (DateTime.Now - lastCommandTime).TotalSeconds.ToString() + " s = "+sec.ToString());


                    // Refresh runs only when this page is the top of the navigation stack and the
                    // user is not picking a holiday day, dragging or confirming.
                    if (Navigation.NavigationStack.Count > 0 && Navigation.NavigationStack[Navigation.NavigationStack.Count - 1] == this && !HolidayClicked && !IsDragging && !IsConfirming)
                    {
                        if (timer == null || !timer.Enabled)
                        {
                            Refresh();
                        }
                    }
                });
            };
        }
        /// <summary>
        /// Checking Enabled first makes repeated starts harmless and keeps the log line to real
        /// starts.
        /// </summary>
        void StartRefreshTimer()
        {
            if (refreshTimer != null && !refreshTimer.Enabled)
            {
                Console.WriteLine(DateTime.Now.ToString()+": START REFRESH");
                refreshTimer.Start();
            }
        }
        /// <summary>
        /// Likewise stops only a running timer, so it is safe to call before InitRefreshTimer has
        /// run.
        /// </summary>
        void StopRefreshTimer()
        {
            if (refreshTimer != null && refreshTimer.Enabled)
            {
                Console.WriteLine(DateTime.Now.ToString() + ": STOP REFRESH");
                refreshTimer.Stop();
            }
        }

        /// <summary>
        /// Shows a toast whenever any error bit is set or the anti-bacterial cycle is running, and
        /// hides it otherwise; a null status changes nothing.
        /// </summary>
        public void UpdateToast() {
            if (StatusInfo == null)
            {
                return;
            }

            if (StatusInfo.VolatileErrors > 0 || StatusInfo.NonVolatileErrors > 0 || (StatusInfo.WaterHeaterSts & WaterHeaterSts.ANTI_BACTERIAL_RUNNING) != 0)
            {
                string msg = "";
                // The anti-bacterial line comes first, before the error header. For example,
                // NTC1_CC plus DRY_HEATING with no anti-bacterial cycle gives the header followed
                // by two prefixed lines.
                if ((StatusInfo.WaterHeaterSts & WaterHeaterSts.ANTI_BACTERIAL_RUNNING) != 0)
                {
                    msg += getPrefix() + AppResources.info_antibacterical + "\n";
                }
                if (StatusInfo.VolatileErrors > 0 || StatusInfo.NonVolatileErrors > 0)
                {
                    msg += AppResources.gestioneTermostatoCS_errorList + "\n";
                    if ((StatusInfo.VolatileErrors & ErroriVolatili.NTC1_CC) != 0)
                    {
                        msg += getPrefix() + AppResources.NTC1_CC + "\n";
                    }
                    if ((StatusInfo.VolatileErrors & ErroriVolatili.NTC1_CA) != 0)
                    {
                        msg += getPrefix() + AppResources.NTC1_CA + "\n";
                    }
                    if ((StatusInfo.VolatileErrors & ErroriVolatili.NTC2_CC) != 0)
                    {
                        msg += getPrefix() + AppResources.NTC2_CC + "\n";
                    }
                    if ((StatusInfo.VolatileErrors & ErroriVolatili.NTC2_CA) != 0)
                    {
                        msg += getPrefix() + AppResources.NTC2_CA + "\n";
                    }
                    if ((StatusInfo.VolatileErrors & ErroriVolatili.DELTA_SONDE) != 0)
                    {
                        msg += getPrefix() + AppResources.DELTA_SONDE + "\n";
                    }
                    if ((StatusInfo.VolatileErrors & ErroriVolatili.ERROR_MISSING_COMM) != 0)
                    {
                        msg += getPrefix() + AppResources.ERROR_MISSING_COMM + "\n";
                    }
                    if ((StatusInfo.VolatileErrors & ErroriVolatili.LOW_HEATING_RATE) != 0)
                    {
                        msg += getPrefix() + AppResources.LOW_HEATING_RATE + "\n";
                    }
                    if ((StatusInfo.NonVolatileErrors & ErroriNonVolatili.ERROR_OVERHEATING) != 0)
                    {
                        msg += getPrefix() + AppResources.ERROR_OVERHEATING + "\n";
                    }
                    if ((StatusInfo.NonVolatileErrors & ErroriNonVolatili.DRY_HEATING) != 0)
                    {
                        msg += getPrefix() + AppResources.DRY_HEATING + "\n";
                    }
                    if ((StatusInfo.NonVolatileErrors & ErroriNonVolatili.NTC1_OVERHEATING) != 0)
                    {
                        msg += getPrefix() + AppResources.NTC1_OVERHEATING + "\n";
                    }
                    if ((StatusInfo.NonVolatileErrors & ErroriNonVolatili.NTC2_OVERHEATING) != 0)
                    {
                        msg += getPrefix() + AppResources.NTC2_OVERHEATING + "\n";
                    }
                    if ((StatusInfo.NonVolatileErrors & ErroriNonVolatili.ERROR_BAD_DATA_FLASH) != 0)
                    {
                        msg += getPrefix() + AppResources.ERROR_BAD_DATA_FLASH + "\n";
                    }
                    if ((StatusInfo.NonVolatileErrors & ErroriNonVolatili.ERROR_TAMBIENT) != 0)
                    {
                        msg += getPrefix() + AppResources.ERROR_TAMBIENT + "\n";
                    }
                }
                // Run on the whole text once every line has been added, and then shown as one
                // toast.
                msg = replacePrefixIfArabic(msg);
                page.DisplayToast(msg, 6);
            }
            else
            {
                page.HideToast();
            }
        }
        /// <summary>
        /// Reads one status report: decodes the UTF-8 JSON payload, stores it, and updates the
        /// dial, the on/off display, the heating flag and the mode buttons.
        /// </summary>
        public Task HandleApplicationMessageReceivedAsync(MqttApplicationMessageReceivedEventArgs eventArgs)
        {
            // The loading dialog is hidden for every reply, even one that later fails to parse.
            Acr.UserDialogs.UserDialogs.Instance.HideLoading();
            // Only the first reply after Init queues this extra toast update; the flag is cleared
            // at once.
            if (init)
            {
                init = false;
                Device.BeginInvokeOnMainThread(() => { UpdateToast(); });
            }
            // The slider, the buttons and the bound properties change on the main thread.
            return Device.InvokeOnMainThreadAsync(() =>
            {
                try
                {
                    // A payload that is not valid JSON for Status throws, and the catch below
                    // reports it.
                    var s = Encoding.UTF8.GetString(eventArgs.ApplicationMessage.Payload);
                    StatusInfo = JsonConvert.DeserializeObject<Status>(s);

                    // The raw text is stored under "<serial>_status", where the constructors read
                    // it back at the next start.
                    Application.Current.Properties[Termostato.Seriale+"_status"] = s;



                    slider.IsSampling = true;


                    // Only a set point above the maximum is corrected in StatusInfo itself; one
                    // below the minimum is clamped only for the slider.
                    if (StatusInfo.T_SetPoint > StatusInfo.T_set_max)
                    {
                        StatusInfo.T_SetPoint = StatusInfo.T_set_max;
                    }

                    // Queued from inside the main-thread block, so it runs after this block ends
                    // and sees the final StatusInfo, including the clamped set point.
                    Device.BeginInvokeOnMainThread(() => { UpdateToast(); });


                    // Skipped while the user drags or confirms, so a reply cannot move the value
                    // under their finger; the measured temperature below is always updated.
                    if (!IsDragging && !IsConfirming)
                    {
                        slider.MinTemperature = StatusInfo.T_set_min;
                        slider.MaxTemperature = StatusInfo.T_set_max;
                        slider.DesiredTemperature = StatusInfo.T_SetPoint < StatusInfo.T_set_min ? StatusInfo.T_set_min : StatusInfo.T_SetPoint > StatusInfo.T_set_max ? StatusInfo.T_set_max : StatusInfo.T_SetPoint;
                    }
                    slider.CurrentTemperature = StatusInfo.T_Avg;
                    // Here bit 0x01 of WaterHeaterSts chooses the on or off display, while the
                    // constructors test Cmd with WHCmdOnMask.
                    if ((StatusInfo.WaterHeaterSts & 0x01) != 0)
                    {
                        DisplayON();
                    }
                    else
                    {
                        DisplayOFF();
                    }

                    // Only the bits above the lowest 16 count: 0x00010000 gives true, and
                    // 0x0000FFFF gives false.
                    if ((StatusInfo.V_pack_cur_Imp>>16)>0)
                    {
                        HeatingProgress = true;
                    } 
                    else
                    {
                        HeatingProgress = false;
                    }

                    // The tests run in order and the first match wins: Cmd 9 (8+1) or 24 (8+16)
                    // gives manual, 16 gives holiday, 16384+1 gives eco, 0 takes the off path, 5
                    // (4+1) gives manual and 1 gives program.
                    if ((StatusInfo.Cmd & 8) != 0)
                    {
                        ManualBtn.ON = true;
                        HolidayClicked = false;
                        ProgramBtn.ON = false;
                        EcoBtn.ON = false;
                        OnOffBtn.ON = false;
                    }
                    else if ((StatusInfo.Cmd & 16) != 0)
                    {
                        ManualBtn.ON = false;
                        HolidayClicked = true;
                        ProgramBtn.ON = false;
                        EcoBtn.ON = false;
                        OnOffBtn.ON = false;
                    }
                    else if ((StatusInfo.Cmd & 16384) != 0)
                    {
                        // Queued, so the power bit is cleared and the power button is shown off
                        // after this block ends.
                        Device.BeginInvokeOnMainThread(() => { toggleCmdOff(); });
                        // The eco flag saved for this heater on this phone turns eco optimization
                        // back on without saving it again.
                        if (Application.Current.Properties.ContainsKey(Settings.TermostatoCorrente + "_eco_OnFlag_" + ((App)Application.Current).UniqueDeviceID) && (bool)Application.Current.Properties[Settings.TermostatoCorrente + "_eco_OnFlag_" + ((App)Application.Current).UniqueDeviceID])
                        {
                            Device.BeginInvokeOnMainThread(() => { turnOnEcoOptimization(false); });
                        }
                        ManualBtn.ON = false;
                        HolidayBtn.ON = false;
                        HolidayClicked = false;
                        ProgramBtn.ON = false;
                        EcoBtn.ON = true;
                        OnOffBtn.ON = false;
                        disableHolidayUI();
                    }
                    else if ((StatusInfo.Cmd & 1) == 0)
                    {
                        // The power bit is clear. Without a holiday choice, the power button goes
                        // off and whichever mode was on is turned off, checked in the order
                        // manual, holiday, eco.
                        if (!HolidayClicked)
                        {
                            OnOffBtn.ON = false;
                            if (ManualBtn.ON)
                            {
                                turnOffManual();
                            }
                            else if (HolidayBtn.ON)
                            {
                                turnOffHoliday();
                            }
                            else if (EcoBtn.ON)
                            {
                                Device.BeginInvokeOnMainThread(() => { toggleCmdOff(); });
                                // Turning eco off here also removes its saved flag, so a later eco
                                // reply does not restore it.
                                turnOffEcoOptimization();
                            }
                        }
                        else //HolidayClicked==true
                        {
                            // A holiday is chosen; the button is switched on once, and later
                            // replies only refresh the dimming and the end text.
                            if (!HolidayBtn.ON)
                            {
                                // A HolidayEndTime of zero or less counts as unknown, which leaves
                                // the dial undimmed and clears the message.
                                turnOnHoliday(StatusInfo.HolidayEndTime>0? getDateTimeFromTimestamp(StatusInfo.HolidayEndTime):null);
                            }
                            else
                            {
                                DateTime? holidayEnd = StatusInfo.HolidayEndTime > 0 ? getDateTimeFromTimestamp(StatusInfo.HolidayEndTime) : null;
                                setSliderBackGroundFilter(holidayEnd);
                                setHolidayText(holidayEnd);
                            }
                        }
                    } else if ((StatusInfo.Cmd & 4) != 0)
                    {
                        // Bit 4 without the higher mode bits gives manual mode.
                        ManualBtn.ON = true;
                        HolidayBtn.ON = false;
                        HolidayClicked = false;
                        ProgramBtn.ON = false;
                        EcoBtn.ON = false;
                        OnOffBtn.ON = false;
                        disableHolidayUI();
                    }
                    else
                    {
                        // Power is on and no mode bit matched, so the program mode is shown.
                        ProgramBtn.ON = true;
                        ManualBtn.ON = false;
                        HolidayBtn.ON = false;
                        EcoBtn.ON = false;
                        HolidayClicked = false;
                        OnOffBtn.ON = false;
                        disableHolidayUI();
                    }

                }
                catch (Exception ex)
                {
                    // Any failure is reported and the rest of the update is skipped, so the
                    // controls may show a mix of old and new values.
                    RollbarLocator.RollbarInstance.Error(ex);
                }
            });
        }
        /// <summary>
        /// Shows the power command as off: bit 1 of the shown Cmd is cleared with the power button.
        /// </summary>
        void toggleCmdOff()
        {
            // Only the copy in StatusInfo changes; the JSON saved under "<serial>_status" is not
            // rewritten here.
            StatusInfo.Cmd &= ~1;
            OnOffBtn.ON = false;
        }

        /// <summary>
        /// Eco optimization is remembered per heater and per phone; save stores that flag.
        /// </summary>
        void turnOnEcoOptimization(bool save)
        {
            // The key joins the current serial and the phone's UniqueDeviceID; replies pass false
            // so that a restore does not write the flag again.
            if (save)
            {
                Application.Current.Properties[Settings.TermostatoCorrente + "_eco_OnFlag_" + ((App)Application.Current).UniqueDeviceID] = true;
            }
            EcoBtn.ON = true;
            slider.IsActive = false;
        }

        void turnOffEcoOptimization()
        {
            // Removing a key that is absent does nothing, so this is safe when eco was never
            // saved.
            Application.Current.Properties.Remove(Settings.TermostatoCorrente + "_eco_OnFlag_" + ((App)Application.Current).UniqueDeviceID);
            EcoBtn.ON = false;
        }

        void turnOffManual()
        {
            ManualBtn.ON = false;
            // The slider is made inactive in manual-off, holiday and eco-on, which blocks editing
            // from the dial.
            slider.IsActive = false;
        }

        /// <summary>
        /// end is the day the holiday stops, or null when the heater did not say.
        /// </summary>
        void turnOnHoliday(DateTime? end)
        {
            // The dimming and the end text both follow the same end value, so both clear together
            // when end is null.
            HolidayBtn.ON = true;
            slider.IsActive = false;
            setSliderBackGroundFilter(end);
            setHolidayText(end);
        }

        void turnOffHoliday()
        {
            HolidayBtn.ON = false;
            disableHolidayUI();
        }

        /// <summary>
        /// HolidayEndTime is a Unix time in seconds; the result is the phone's local time.
        /// </summary>
        DateTime getDateTimeFromTimestamp(long timestamp)
        {
            // Converted to the phone's time zone, so the shown day depends on the phone, not on
            // the Country in the status.
            return Utils.UnixTimeStampToDateTime(timestamp).ToLocalTime();
        }

        /// <summary>
        /// While a holiday runs until a known day the dial is dimmed; null shows it as usual.
        /// </summary>
        void setSliderBackGroundFilter(DateTime? holidayEnd)
        {
            slider.Opacity = holidayEnd.HasValue ? 0.5 : 1;
        }

        void setHolidayText(DateTime? holidayEnd)
        {
            if (holidayEnd.HasValue)
            {
                // The end day is written as two-digit day, two-digit month and four-digit year,
                // and is stored as this heater's status message.
                UpdateStatusMessage(string.Format(AppResources.gestioneTermostatoCS_stopHoliday, holidayEnd.Value.ToString("dd/MM/yyyy")));
            }
            else
            {
                CancelStatusMessage();
            }
        }

        /// <summary>
        /// Clears the chosen holiday day, the dimmed dial and the holiday text.
        /// </summary>
        void disableHolidayUI()
        {
            HolidayPicker.NullableDate = null;
            setSliderBackGroundFilter(null);
            setHolidayText(null);
        }

        /// <summary>
        /// Changes the text only when the Arabic setting is known and true; an unknown setting
        /// leaves the text as it is.
        /// </summary>
        string replacePrefixIfArabic(string s) {
            string output = s;
            if (ElveMex.Global.GlobalResources.Current.IsArabic.HasValue) {
                if (ElveMex.Global.GlobalResources.Current.IsArabic.Value) {
                    string pattern = @"- ([AEI]\d+) -";
                    output = System.Text.RegularExpressions.Regex.Replace(output, pattern, "ـ $1 ـ");
                }
            }
            return output;
        }
    }
}
