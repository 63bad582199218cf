/*
 * Runs the mode controls of the thermostat page: power on/off, manual, eco, holiday and weekly
 * program. Each mode handler asks the user to confirm and then takes one of two paths. In demo
 * mode it changes StatusInfo locally and saves it as JSON in Application.Current.Properties under
 * "<serial>_status". Otherwise it subscribes to "P/<serial>/STATUS" and publishes a JSON
 * CmdSettings to "P/<serial>/CMD/SET_STATUS" over MQTT. Refresh and GetProg arm a one-shot timeout
 * timer before publishing GET_STATUS or GET_PRG, and replies arrive on the subscribed topics. The
 * program is cached under "_prg" with a "_prg_date" millisecond timestamp, and while that cache is
 * fresh, program and settings clicks skip the GET_PRG round trip.
 */
using System;
using System.Threading.Tasks;
using Teltarel.ZoneInfo;
using MQTTnet;
using MQTTnet.Packets;
using Xamarin.CommunityToolkit.UI.Views.Options;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.Xaml;
using Microcharts;
using Microcharts.Forms;
using SkiaSharp;
using System.Net.Http;
using System.Net.Http.Headers;
using ElveMex.Global;
using Newtonsoft.Json;
using ElveMex.Components.Custom;
using System.Timers;
using Xamarin.CommunityToolkit.UI.Views;
using ElveMex.Resx;
using AppResources = ElveMex.Resx.AppResources;
using System.Security.Cryptography;
using Acr.UserDialogs;

namespace ElveMex
{
    // Learn more about making custom code visible in the Xamarin.Forms previewer
    // by visiting https://aka.ms/xamarinforms-previewer
    public partial class GestioneTermostato : ContentPage
    {
        private String getPrefix()
        {
            return "- ";
        }

        /// <summary>
        /// Shows the page as switched off: clears the status text and heating flag, and disables
        /// and unlights the four mode buttons and the slider. It makes OnOffBtn current directly
        /// rather than through SetButton, so StatusInfo.Cmd is left as it is.
        /// </summary>
        private void DisplayOFF()
        {
            StatusMessage = "";
            this.HolidayClicked = false;
            HeatingProgress = false;
            OnOffBtn.ON = false;
            HolidayBtn.IsEnabled = false;
            ManualBtn.IsEnabled = false;
            ProgramBtn.IsEnabled = false;
            EcoBtn.IsEnabled = false;

            HolidayBtn.ON = false;
            ManualBtn.ON = false;
            ProgramBtn.ON = false;
            EcoBtn.ON = false;
            this.CurrentButton = OnOffBtn;
            slider.IsEnabled = false;
            slider.IsActive = false;

        }

        /// <summary>
        /// Shows the page as switched on and enables the mode buttons and slider. Outside demo the
        /// heating flag comes from the thermostat's status bits; in demo SetButton simulates it
        /// instead.
        /// </summary>
        private void DisplayON()
        {
            this.LoadStatusMessage();
            if (!demo)
            {
                // The AND is nonzero only when the HEATING_IN_PROGRESS flag is set in
                // WaterHeaterSts.
                HeatingProgress = (StatusInfo.WaterHeaterSts & WaterHeaterSts.HEATING_IN_PROGRESS) != 0;
            }
            OnOffBtn.ON = true;
            HolidayBtn.IsEnabled = true;
            ManualBtn.IsEnabled = true;
            ProgramBtn.IsEnabled = true;
            EcoBtn.IsEnabled = true;
            slider.IsEnabled = true;
            try
            {
                // SetButton also overwrites StatusInfo.Cmd with the fixed value of the chosen
                // mode. Any exception here, for example from reading a null StatusInfo, is shown
                // as an alert instead of escaping this method.
                SetButton(GetButtonByStatus());
            }
            catch (Exception e2)
            {
                DisplayAlert(AppResources.error_msg, e2.Message, AppResources.close_msg);
            }
        }
        /// <summary>
        /// Picks the mode button from StatusInfo.Cmd by testing bits in priority order: holiday
        /// mask, then program bypass, then the bit of value 2, then Manual when none match.
        /// Example: a Cmd with both the holiday and the program bits set returns HolidayBtn.
        /// StatusInfo must not be null.
        /// </summary>
        private OnOffButton GetButtonByStatus()
        {
            if ((StatusInfo.Cmd & (int)Status.CmdMask.WHCmdHolidayMask) != 0) return HolidayBtn;
            if ((StatusInfo.Cmd & (int)Status.CmdMask.WHCmdProgBypass) != 0) return ProgramBtn;
            // Example: Cmd 3, which Eco() sends, has this bit set, so it lands on EcoBtn unless
            // one of the two masks above also matches it.
            if ((StatusInfo.Cmd & 2) != 0) return EcoBtn;
            return ManualBtn;
        }

        /// <summary>
        /// Only logs the connect result code. It runs on a pool thread through Task.Run, so it must
        /// not touch the UI.
        /// </summary>
        public Task HandleConnectedAsync(MqttClientConnectedEventArgs eventArgs)
        {
            return Task.Run(() =>
            {
                Console.WriteLine(string.Format("Connected:{0}", eventArgs.ConnectResult.ResultCode));
            });
        }

        /// <summary>
        /// Only logs the disconnection, on a pool thread, with no reconnect attempt.
        /// </summary>
        public Task HandleDisconnectedAsync(MqttClientDisconnectedEventArgs eventArgs)
        {
            return Task.Run(() =>
            {
                Console.WriteLine("Disconnected");
            });
        }

        /// <summary>
        /// Requests a fresh status: it returns when no thermostat is selected, needs internet
        /// outside demo, then connects, arms a timeout, subscribes to STATUS and publishes
        /// GET_STATUS. As an async void method it cannot be awaited, so every failure is handled in
        /// the catch below by hiding the loader and disabling the buttons.
        /// </summary>
        async void Refresh()
        {
            if (Termostato == null) return;
            try
            {
                Acr.UserDialogs.UserDialogs.Instance.ShowLoading(AppResources.loading_msg);
                if (!demo && !Utils.CheckForInternetConnection())
                {
                    Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                    page.DisplayToast(AppResources.timeoutWifi, 3);
                    return;
                }
                // Set before anything is sent, and cleared by the timeout handler when no reply
                // comes in time.
                this.RefreshRequested = true;
                if (!mqttClient.IsConnected)
                {
                    await mqttClient.ConnectAsync(options);
                }
                // During initial setup, GET_STATUS is not published and the wait uses
                // TimeAfterWifiSetup instead of CommandTimeout. Both are in seconds, so 10 becomes
                // a 10000 ms timer. It starts before the request, so that a quick reply stops it.
                int timeout = init ? Settings.TimeAfterWifiSetup : Settings.CommandTimeout;
                // AutoReset false makes Elapsed fire at most once for this request.
                timer = new System.Timers.Timer(timeout * 1000);
                timer.AutoReset = false;
                // Elapsed runs on a pool thread, so all UI work is marshalled to the main thread.
                // On expiry it ends the request, hides the loader, shows a toast with the timeout
                // in seconds and disables the buttons.
                timer.Elapsed += (sender, e) =>
                {
                    Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                    {
                        this.RefreshRequested = false;
                        Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                        page.DisplayToast(string.Format(AppResources.gestioneTermostatoCS_noResponse, timeout), 6);
                        // When no status was ever received, a new Status with Cmd 0 is created, so
                        // StatusInfo is never null after a timeout.
                        if (StatusInfo != null) StatusInfo.T_Avg = 127;
                        else StatusInfo = new Status { Cmd = 0, T_Avg = 127 };
                        DisableButtons();
                        // During initial setup a timeout sends the user back to
                        // AggiungiTermostato: it pops when that page sits directly below this one,
                        // otherwise it pushes a new instance. Index Count - 2 assumes at least two
                        // pages on the stack.
                        if (init)
                        {
                            if (Navigation.NavigationStack[Navigation.NavigationStack.Count - 2] is AggiungiTermostato)
                            {
                                Navigation.PopAsync();
                            } else
                            {
                                Navigation.PushAsync(AggiungiTermostato.NewInstance());
                            }
                        }
                    });
                };
                timer.Start();
                // The subscription comes after the timer starts and before the publish, so a reply
                // to GET_STATUS cannot arrive before anyone listens. During init nothing is
                // published and the wait relies on a STATUS message arriving within
                // TimeAfterWifiSetup.
                MqttTopicFilter topicFilter = new MqttTopicFilterBuilder()
                                .WithTopic("P/" + Termostato.Seriale + "/STATUS")
                                .Build();
                await mqttClient.SubscribeAsync(topicFilter);

                if (!init)
                {
                    var applicationMessage = new MqttApplicationMessageBuilder()
                        .WithTopic("P/" + Termostato.Seriale + "/CMD/GET_STATUS")
                        .Build();

                    await mqttClient.PublishAsync(applicationMessage);
                }
                
            }
            catch (Exception e)
            {
                // The loader is hidden here too, because the exception may have skipped both the
                // timeout handler and any reply handling.
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                System.Console.WriteLine(string.Format("Errore durante il refresh: {0}", e.Message));
                DisableButtons();
                return;
            }
        }

        /// <summary>
        /// Loads the remote comfort temperature through client before pushing SummaryProgPage. As
        /// an async void method, a failure in either await is not caught here.
        /// </summary>
        private async void OpenProgPage(int temperature)
        {
            await GlobalResources.Current.LoadRemoteTComfort(client);
            await Navigation.PushAsync(new SummaryProgPage(temperature));
        }

        private Prog _prog;
        /// <summary>
        /// Raises PropertyChanged only when a different Prog reference is assigned.
        /// </summary>
        public Prog Prog
        {
            get
            {
                return _prog;
            }
            set
            {
                if (_prog != value)
                {
                    _prog = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Updates the cached program's temperature and sends it to the thermostat; it does nothing
        /// in demo. The program comes from the "_prg" cache of the current thermostat, or is a new
        /// Prog. It receives the comfort temperature in Celsius together with prog.GetMin() through
        /// SetTemp.
        /// </summary>
        public async Task UpdateProg()
        {
            if (this.demo) return;
            Prog prog = Application.Current.Properties.ContainsKey(Settings.TermostatoCorrente + "_prg") ? JsonConvert.DeserializeObject<Prog>(((string)Application.Current.Properties[Settings.TermostatoCorrente + "_prg"])) : new Prog();
            int min = prog.GetMin();
            prog.SetTemp(Utils.ForceCelsiusValue(GlobalResources.Current.TComfort), min);

            // The in-memory change made above is dropped when offline, because the cache is
            // written only after a successful publish.
            if (!Utils.CheckForInternetConnection())
            {
                page.DisplayToast(AppResources.timeoutWifi, 3);
                return;
            }

            if (!mqttClient.IsConnected)
            {
                await mqttClient.ConnectAsync(options);
            }

            if (prog != null)
            {
                // Numbers are written through FormatNumbersAsTextConverter, and null members are
                // omitted from the payload.
                var settings = new JsonSerializerSettings()
                {
                    Converters = new[] { new FormatNumbersAsTextConverter() },
                    NullValueHandling = NullValueHandling.Ignore,
                };
                string pStr = JsonConvert.SerializeObject(prog, settings);

                var applicationMessage = new MqttApplicationMessageBuilder()
                    .WithTopic("P/" + Settings.TermostatoCorrente + "/CMD/SET_PRG")
                    .WithPayload(pStr)
                    .Build();

                await mqttClient.PublishAsync(applicationMessage);
                // Written after PublishAsync returns, so if the publish throws, the stored program
                // and date stay as they were. The date is in Unix milliseconds, matching the
                // TimeBeforeProgReload check in the click handlers.
                Application.Current.Properties[Settings.TermostatoCorrente + "_prg"] = pStr;
                Application.Current.Properties[Settings.TermostatoCorrente + "_prg_date"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds().ToString();
            }
        }

        /// <summary>
        /// Switches to program mode without sending a program. It passes the slider value truncated
        /// to int, so 21.5 becomes 21, and the overload then sets the slider to 21.
        /// </summary>
        public async Task SetupProg()
        {
            await SetupProg(null, (int)this.slider.DesiredTemperature);
        }

        /// <summary>
        /// Puts the thermostat in program mode and can optionally send program p first. In demo no
        /// network is used: it only updates the buttons, the cache and the saved status. Live, it
        /// publishes SET_PRG when p is given, then always publishes SET_STATUS with Cmd 17, and
        /// only after that updates the slider and buttons.
        /// </summary>
        public async Task SetupProg(Prog p, int desiredTemp)
        {
            if (demo)
            {
                SetButton(ProgramBtn);
                slider.IsEnabled = true;
                if (p != null)
                {
                    string pStr = JsonConvert.SerializeObject(p, new JsonSerializerSettings
                    {
                        Converters = new[] { new FormatNumbersAsTextConverter() },
                        NullValueHandling = NullValueHandling.Ignore,
                    });
                    // Demo caches the program with the same key layout and timestamp as the live
                    // path, so the freshness checks in the click handlers treat it alike.
                    Application.Current.Properties[Settings.TermostatoCorrente + "_prg"] = pStr;
                    Application.Current.Properties[Settings.TermostatoCorrente + "_prg_date"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds().ToString();
                }
                CancelStatusMessage();
                StatusInfo.Cmd = 17;
                Application.Current.Properties[Termostato.Seriale + "_status"] = JsonConvert.SerializeObject(StatusInfo);
                return;
            }

            if (!Utils.CheckForInternetConnection())
            {
                page.DisplayToast(AppResources.timeoutWifi, 3);
                return;
            }

            if (!mqttClient.IsConnected)
            {
                await mqttClient.ConnectAsync(options);
            }

            if (p != null)
            {
                var settings = new JsonSerializerSettings()
                {
                    Converters = new[] { new FormatNumbersAsTextConverter() },
                    NullValueHandling = NullValueHandling.Ignore,
                };
                string pStr = JsonConvert.SerializeObject(p, settings);

                var applicationMessage = new MqttApplicationMessageBuilder()
                    .WithTopic("P/" + Settings.TermostatoCorrente + "/CMD/SET_PRG")
                    .WithPayload(pStr)
                    .Build();

                await mqttClient.PublishAsync(applicationMessage);
                Application.Current.Properties[Settings.TermostatoCorrente + "_prg"] = pStr;
                Application.Current.Properties[Settings.TermostatoCorrente + "_prg_date"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds().ToString();
            }

            // Only Cmd is set, and NullValueHandling.Ignore omits every member left null from the
            // payload.
            string settingsStr = JsonConvert.SerializeObject(new CmdSettings { Cmd = 17 }, new JsonSerializerSettings
            {
                Converters = new[] { new FormatNumbersAsTextConverter() },
                NullValueHandling = NullValueHandling.Ignore,
            });

            var applicationMessage2 = new MqttApplicationMessageBuilder()
                    .WithTopic("P/" + Settings.TermostatoCorrente + "/CMD/SET_STATUS")
                    .WithPayload(settingsStr)
                    .Build();

            await mqttClient.PublishAsync(applicationMessage2);
            
            // A desiredTemp of 0 or below leaves the slider untouched.
            if (desiredTemp != this.slider.DesiredTemperature && desiredTemp > 0)
                this.slider.DesiredTemperature = desiredTemp;
            CancelStatusMessage();
            SetButton(ProgramBtn);
            // The slider stays disabled while a toast is on screen.
            if (!page.IsToastVisible())
                slider.IsEnabled = true;
        }

        /// <summary>
        /// Opens SettingsPage at once when in demo, when there is no status, when Cmd lacks the
        /// program-bypass bit, or when the cached program is still fresh. Otherwise it records
        /// openSettingsOnProg and requests the program, so opening settings then depends on the PRG
        /// reply. Example: with TimeBeforeProgReload 60 and a cache written at T ms, the cache is
        /// fresh until T + 60000 ms. The long.Parse runs only when the "_prg_date" key exists,
        /// because &amp;&amp; short-circuits.
        /// </summary>
        async private void ImpostazioniBtn_Clicked(object sender, EventArgs e)
        {
            if (demo || StatusInfo == null || (StatusInfo.Cmd & (int)Status.CmdMask.WHCmdProgBypass) == 0 || 
                (Application.Current.Properties.ContainsKey(Termostato.Seriale + "_prg_date") && 
                DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() < long.Parse((string)Application.Current.Properties[Termostato.Seriale + "_prg_date"]) + Settings.TimeBeforeProgReload * 1000 &&
                Application.Current.Properties.ContainsKey(Termostato.Seriale + "_prg") && Application.Current.Properties[Termostato.Seriale + "_prg"] != null))
            {
                // Whether TComfort shows on the settings page depends only on a status having been
                // received.
                await OpenSettings(StatusInfo != null);
            } else
            {
                openSettingsOnProg = true;
                try
                {
                    await GetProg();
                }
                catch (Exception ex)
                {
                    CommandFailed(ex);
                }
            }
            return;
        }

        /// <summary>
        /// Requests the thermostat's program. progRequested is set first, so it stays set even when
        /// the connectivity check returns early. Exceptions from connecting, subscribing or
        /// publishing reach the awaiting caller, which passes them to CommandFailed.
        /// </summary>
        async Task GetProg()
        {
            this.progRequested = true;
            if (!Utils.CheckForInternetConnection())
            {
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                page.DisplayToast(AppResources.timeoutWifi, 3);
                return;
            }

            if (!mqttClient.IsConnected)
            {
                await mqttClient.ConnectAsync(options);
            }
            // Started before the request, so that a quick reply stops it.
            int timeout = Settings.CommandTimeout;
            timer = new System.Timers.Timer(timeout * 1000);
            timer.AutoReset = false;
            // On expiry it shows an alert and disables the buttons on the main thread, since
            // Elapsed fires on a pool thread.
            timer.Elapsed += (s1, e1) =>
            {
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    DisplayAlert(AppResources.error_msg, AppResources.gestioneTermostatoCS_noResponse, AppResources.close_msg);
                    DisableButtons();
                });
            };
            timer.Start();
            // The subscription to PRG precedes GET_PRG, so the reply cannot be missed.
            MqttTopicFilter topicFilter = new MqttTopicFilterBuilder()
                           .WithTopic("P/" + this.Termostato.Seriale + "/PRG")
                           .Build();
            await mqttClient.SubscribeAsync(topicFilter);

            var applicationMessage = new MqttApplicationMessageBuilder()
                .WithTopic("P/" + this.Termostato.Seriale + "/CMD/GET_PRG")
                .Build();

            await mqttClient.PublishAsync(applicationMessage);

            
        }

        /// <summary>
        /// The menu is closed only after the push has finished.
        /// </summary>
        async Task OpenSettings(bool isTComfortVisible = true)
        {
            await Navigation.PushAsync(new SettingsPage(isTComfortVisible));
            page.CloseMenu();
        }

        async private void AdvancedSettingsBtn_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new AdvancedSettingsPage());
            page.CloseMenu();
        }

        /// <summary>
        /// Removes the QR scanner page below this one, and AggiungiImportaTermostato below that
        /// when the stack has more than three pages, so Back skips the add flow. The deeper page is
        /// removed first: removing Count - 2 first would shift the stack and make Count - 3 point
        /// at a different page. Periodic refresh starts only outside demo and init and when holiday
        /// was not just clicked.
        /// </summary>
        void ContentPage_Appearing(object sender, System.EventArgs e)
        {
            if (this.Navigation.NavigationStack[this.Navigation.NavigationStack.Count - 2] is QRCodeScannerPage)
            {
                if (this.Navigation.NavigationStack.Count > 3 && this.Navigation.NavigationStack[this.Navigation.NavigationStack.Count - 3] is AggiungiImportaTermostato)
                {
                    this.Navigation.RemovePage(this.Navigation.NavigationStack[this.Navigation.NavigationStack.Count - 3]);
                }
                this.Navigation.RemovePage(this.Navigation.NavigationStack[this.Navigation.NavigationStack.Count - 2]);
            }
            if (!demo && !init && !HolidayClicked) StartRefreshTimer();
            termostatiPicker.ForceInvalidate();
        }

        /// <summary>
        /// Mirrors Appearing: the periodic refresh stops whenever the page is hidden, outside demo.
        /// </summary>
        void ContentPage_Disappearing(object sender, System.EventArgs e)
        {
            if (!demo) StopRefreshTimer();
        }

        /// <summary>
        /// Stops timers first, so no refresh overwrites state while the dialog is open, then asks
        /// whether to open the program editor. When the cache is fresh, or in demo, it works from
        /// the cached program: Yes opens the editor and No switches mode at once. When the cache is
        /// stale it fetches the program, and the reply decides what follows through
        /// setupProgOnProg.
        /// </summary>
        private async void ProgramBtn_Clicked(object sender, EventArgs e)
        {
            Utils.PreventMultiClick(sender as OnOffButton);
            StopTimers();
            IsConfirming = true;
            openProgAnswer = await DisplayAlert(AppResources.gestioneTermostatoCS_modalita, AppResources.gestioneTermostatoCS_auto_check, AppResources.yes_msg, AppResources.no_msg);
            IsConfirming = false;
            if (demo || (Application.Current.Properties.ContainsKey(Termostato.Seriale + "_prg_date") && 
                DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() < long.Parse((string)Application.Current.Properties[Termostato.Seriale + "_prg_date"]) + Settings.TimeBeforeProgReload * 1000 &&
                Application.Current.Properties.ContainsKey(Termostato.Seriale + "_prg") && Application.Current.Properties[Termostato.Seriale + "_prg"] != null))
            {
                // A missing or null cache entry gives an empty Prog.
                Prog p = Application.Current.Properties.ContainsKey(Termostato.Seriale + "_prg") && Application.Current.Properties[Termostato.Seriale + "_prg"] != null ? JsonConvert.DeserializeObject<Prog>((string)Application.Current.Properties[Settings.TermostatoCorrente + "_prg"]) : new Prog();

                int maxp = p.GetMax();
                // Example: comfort 20, T_set_min 18 gives tcomfort 20. With a program maximum of
                // 22 the temperature is 22. With a maximum of 19 and a slider at 18 it is max(21,
                // 18) = 21, truncated to int.
                double tcomfort = Math.Max(Utils.ForceCelsiusValue(GlobalResources.Current.TComfort), StatusInfo.T_set_min);
                int temperature = maxp > tcomfort ? maxp : (int)Math.Max(tcomfort + 1, this.slider.DesiredTemperature);

                if (openProgAnswer == true)
                {
                    // The stored answer is cleared before navigating, so it cannot carry over to a
                    // later click.
                    openProgAnswer = false;
                    OpenProgPage(temperature);
                }
                else
                {

                    this.slider.DesiredTemperature = temperature;
                    try
                    {
                        await SetupProg();
                    }
                    catch (Exception ex)
                    {
                        CommandFailed(ex);
                    }
                    // The refresh timer restarts only on this branch. On the Yes branch it stays
                    // stopped while the editor is open, and ContentPage_Appearing can start it
                    // again on return.
                    if (!demo) StartRefreshTimer();
                }
            }
            else
            {
                // Stores the inverted answer for the PRG reply: false means open the editor, true
                // means switch mode with the fetched program.
                setupProgOnProg = !openProgAnswer;
                try
                {
                    await GetProg();
                }
                catch (Exception ex)
                {
                    CommandFailed(ex);
                    // On success the timer stays stopped here, and restarting it depends on the
                    // PRG reply handling.
                    StartRefreshTimer();
                }
            }
        }

        /// <summary>
        /// Marshalled to the main thread, because it is also called from timer callbacks. It
        /// disables and unlights all five buttons, OnOffBtn included, and the slider. Unlike
        /// DisplayOFF, it leaves CurrentButton and StatusInfo unchanged.
        /// </summary>
        void DisableButtons()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                ManualBtn.IsEnabled = false;
                HolidayBtn.IsEnabled = false;
                ProgramBtn.IsEnabled = false;
                EcoBtn.IsEnabled = false;
                OnOffBtn.IsEnabled = false;

                slider.IsActive = false; 
                slider.IsEnabled = false;

                ManualBtn.ON = false;
                HolidayBtn.ON = false;
                ProgramBtn.ON = false;
                EcoBtn.ON = false;
                OnOffBtn.ON = false;
            });
        }

        /// <summary>
        /// Re-enables all five buttons and the slider but restores no ON state and no
        /// slider.IsActive, so SetButton is needed to show the mode again.
        /// </summary>
        void EnableButtons()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                ManualBtn.IsEnabled = true;
                HolidayBtn.IsEnabled = true;
                ProgramBtn.IsEnabled = true;
                EcoBtn.IsEnabled = true;
                OnOffBtn.IsEnabled = true;
                slider.IsEnabled = true;
            });
        }

        OnOffButton _currentButton;
        /// <summary>
        /// ManualBtn_Clicked and EcoBtn_Clicked compare against this value to ignore a click on the
        /// mode that is already active.
        /// </summary>
        public OnOffButton CurrentButton
        {
            get { return _currentButton; }
            set
            {
                if (value != _currentButton)
                {
                    _currentButton = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Returns the first lit mode button in the order Holiday, Program, Manual, Eco, or null
        /// when none is lit, for example after DisplayOFF or DisableButtons.
        /// </summary>
        OnOffButton GetButton()
        {
            OnOffButton button = null;
            if (HolidayBtn.ON)
                button = HolidayBtn;
            else if (ProgramBtn.ON)
                button = ProgramBtn;
            else if (ManualBtn.ON)
                button = ManualBtn;
            else if (EcoBtn.ON)
                button = EcoBtn;

            return button;
        }
        

        /// <summary>
        /// Makes b the only lit mode button and keeps the slider active only for Manual and
        /// Program. It writes that mode's fixed command value into StatusInfo.Cmd, so StatusInfo
        /// must exist for these four buttons. Any other button unlights all four and leaves Cmd
        /// unchanged. HolidayClicked is cleared unless b is HolidayBtn.
        /// </summary>
        void SetButton(OnOffButton b)
        {
            slider.IsActive = ManualBtn.Equals(b) || ProgramBtn.Equals(b);
            HolidayBtn.ON = HolidayBtn.Equals(b);
            ManualBtn.ON = ManualBtn.Equals(b);
            ProgramBtn.ON = ProgramBtn.Equals(b);
            EcoBtn.ON = EcoBtn.Equals(b);
            if (HolidayBtn.Equals(b))
            {
                if (demo) this.HeatingProgress = false;
                StatusInfo.Cmd = 65;
            }
            else if (ManualBtn.Equals(b))
            {
                // In demo only manual mode shows heating: desired 22 and current 20 heats, but 20
                // and 20 does not.
                if (demo) this.HeatingProgress = slider.DesiredTemperature > slider.CurrentTemperature;
                StatusInfo.Cmd = 9;
            }
            else if (ProgramBtn.Equals(b))
            {
                if (demo) this.HeatingProgress = false;
                StatusInfo.Cmd = 17;
            }
            else if (EcoBtn.Equals(b))
            {
                if (demo) this.HeatingProgress = false;
                StatusInfo.Cmd = 3;
            }
            if (!HolidayBtn.Equals(b))
                this.HolidayClicked = false;
            this.CurrentButton = b;
        }

        /// <summary>
        /// Ignores a click on the active mode, confirms, and needs internet outside demo. It
        /// updates the UI before the command goes out, then either saves the demo status or sends
        /// the command through Manual().
        /// </summary>
        async private void ManualBtn_Clicked(object sender, EventArgs e)
        {
            Utils.PreventMultiClick(sender as OnOffButton);
            if (this.CurrentButton == ManualBtn)
                return;

            IsConfirming = true;
            bool answer = await DisplayAlert(AppResources.gestioneTermostatoCS_modalita, AppResources.gestioneTermostatoCS_newModalita, AppResources.yes_msg, AppResources.no_msg);
            IsConfirming = false;
            if (answer == true)
            {
                if (!demo && !Utils.CheckForInternetConnection())
                {
                    page.DisplayToast(AppResources.timeoutWifi, 3);
                    return;
                }
                CancelStatusMessage();
                // Clamps the set point into [T_set_min, T_set_max]. Example: with limits 10 and
                // 30, 35 becomes 30, 5 becomes 10 and 20 stays 20.
                slider.DesiredTemperature = StatusInfo.T_SetPoint < StatusInfo.T_set_min ? StatusInfo.T_set_min : StatusInfo.T_SetPoint > StatusInfo.T_set_max ? StatusInfo.T_set_max : StatusInfo.T_SetPoint;
                slider.IsEnabled = true;
                SetButton(ManualBtn);
                if (demo)
                {
                    StatusInfo.Cmd = 9;
                    Application.Current.Properties[Termostato.Seriale + "_status"] = JsonConvert.SerializeObject(StatusInfo);
                }
                else
                {
                    // Manual() is async void and not awaited, so this handler returns while the
                    // publish is still running.
                    Manual();
                }
            }
        }

        /// <summary>
        /// Sends manual mode with the slider temperature. It records lastCommandTime, subscribes to
        /// STATUS before publishing so the thermostat's answer is received, and sends failures to
        /// CommandFailed. The refresh timer restarts whether or not the publish succeeded.
        /// </summary>
        async private void Manual()
        {
            StopTimers();
            lastCommandTime = DateTime.Now;
            var cmdSettings = new CmdSettings
            {
                Cmd = 9,
                T_SetPoint = (int)slider.DesiredTemperature
            };
            string jsonSettings = JsonConvert.SerializeObject(cmdSettings, new JsonSerializerSettings
            {
                Converters = new[] { new FormatNumbersAsTextConverter() },
                NullValueHandling = NullValueHandling.Ignore,
            });
            try
            {
                if (!mqttClient.IsConnected)
                {
                    await mqttClient.ConnectAsync(options);
                }

                MqttTopicFilter topicFilter = new MqttTopicFilterBuilder()
                                   .WithTopic("P/" + this.Termostato.Seriale + "/STATUS")
                                   .Build();
                await mqttClient.SubscribeAsync(topicFilter);

                var applicationMessage = new MqttApplicationMessageBuilder()
                .WithTopic("P/" + this.Termostato.Seriale + "/CMD/SET_STATUS")
                .WithPayload(jsonSettings)
                .Build();

                await mqttClient.PublishAsync(applicationMessage);
            }
            catch (Exception ex)
            {
                CommandFailed(ex);
            }
            StartRefreshTimer();
        }

        /// <summary>
        /// Same guard and confirmation as the manual handler, but it leaves the slider value
        /// unchanged.
        /// </summary>
        private async void EcoBtn_Clicked(object sender, EventArgs e)
        {
            Utils.PreventMultiClick(sender as OnOffButton);
            if (this.CurrentButton == EcoBtn)
                return;

            IsConfirming = true;
            bool answer = await DisplayAlert(AppResources.gestioneTermostatoCS_modalita, AppResources.gestioneTermostatoCS_newModalita, AppResources.yes_msg, AppResources.no_msg);
            IsConfirming = false;
            if (answer == true)
            {
                if (!demo && !Utils.CheckForInternetConnection())
                {
                    page.DisplayToast(AppResources.timeoutWifi, 3);
                    return;
                }
                CancelStatusMessage();
                Eco();
            }
        }

        /// <summary>
        /// Calls SetButton first so eco shows at once, even before the command is sent or if it
        /// fails. Live, the slider is disabled because eco sends no set point, and the flow follows
        /// Manual(): stop timers, subscribe, publish, restart the refresh timer.
        /// </summary>
        private async void Eco()
        {
            SetButton(EcoBtn);
            if (demo)
            {
                StatusInfo.Cmd = 3;
                Application.Current.Properties[Termostato.Seriale + "_status"] = JsonConvert.SerializeObject(StatusInfo);
            }
            else
            {
                StopTimers();
                lastCommandTime = DateTime.Now;
                slider.IsEnabled = false;

                var cmdSettings = new CmdSettings
                {
                    Cmd = 3,
                };
                string jsonSettings = JsonConvert.SerializeObject(cmdSettings, new JsonSerializerSettings
                {
                    Converters = new[] { new FormatNumbersAsTextConverter() },
                    NullValueHandling = NullValueHandling.Ignore,
                });
                try
                {
                    if (!mqttClient.IsConnected)
                    {
                        await mqttClient.ConnectAsync(options);
                    }

                    MqttTopicFilter topicFilter = new MqttTopicFilterBuilder()
                                       .WithTopic("P/" + this.Termostato.Seriale + "/STATUS")
                                       .Build();
                    await mqttClient.SubscribeAsync(topicFilter);

                    var applicationMessage = new MqttApplicationMessageBuilder()
                    .WithTopic("P/" + this.Termostato.Seriale + "/CMD/SET_STATUS")
                    .WithPayload(jsonSettings)
                    .Build();

                    await mqttClient.PublishAsync(applicationMessage);
                }
                catch (Exception ex)
                {
                    CommandFailed(ex);
                }
                StartRefreshTimer();
            }
        }

        /// <summary>
        /// The prompt depends on the sender: OnOffBtn gets a turn-off or turn-on question based on
        /// its state, and any other sender gets the generic mode-change question. After
        /// confirmation power is always toggled according to OnOffBtn.ON, whatever the sender.
        /// </summary>
        private async void OnOffBtn_Clicked(object sender, EventArgs e)
        {
            Utils.PreventMultiClick(sender as OnOffButton);
            IsConfirming = true;
            bool answer;
            if (sender == OnOffBtn)
            {
                if (OnOffBtn.ON)
                {
                    answer = await DisplayAlert(null, AppResources.turnoff_confirm, AppResources.yes_msg, AppResources.no_msg);
                }
                else
                {
                    answer = await DisplayAlert(null, AppResources.turnon_confirm, AppResources.yes_msg, AppResources.no_msg);
                }
            }
            else
            {
                answer = await DisplayAlert(AppResources.gestioneTermostatoCS_modalita, AppResources.gestioneTermostatoCS_newModalita, AppResources.yes_msg, AppResources.no_msg);
            }
            IsConfirming = false;
            if (answer == true)
            {
                if (!demo && !Utils.CheckForInternetConnection())
                {
                    page.DisplayToast(AppResources.timeoutWifi, 3);
                    return;
                }
                if (demo)
                {
                    if (OnOffBtn.ON)
                    {
                        // Clears or sets only the on-mask bits and keeps the rest of Cmd, so the
                        // mode is kept across power changes.
                        StatusInfo.Cmd = StatusInfo.Cmd & ~(int)Status.CmdMask.WHCmdOnMask;
                        this.DisplayOFF();
                    }
                    else
                    {
                        StatusInfo.Cmd = StatusInfo.Cmd | (int)Status.CmdMask.WHCmdOnMask;
                        this.DisplayON();
                    }
                    Application.Current.Properties[Termostato.Seriale + "_status"] = JsonConvert.SerializeObject(StatusInfo);
                }
                else
                {
                    lastCommandTime = DateTime.Now;
                    StopTimers();

                    var cmdSettings = new CmdSettings
                    {
                        Cmd = OnOffBtn.ON ? ((StatusInfo != null ? StatusInfo.Cmd : 8) & ~(int)Status.CmdMask.WHCmdOnMask) : ((StatusInfo != null ? StatusInfo.Cmd : 8) | (int)Status.CmdMask.WHCmdOnMask),
                    };

                    string jsonSettings = JsonConvert.SerializeObject(cmdSettings, new JsonSerializerSettings
                    {
                        Converters = new[] { new FormatNumbersAsTextConverter() },
                        NullValueHandling = NullValueHandling.Ignore,
                    });
                    try
                    {
                        if (!mqttClient.IsConnected)
                        {
                            await mqttClient.ConnectAsync(options);
                        }

                        MqttTopicFilter topicFilter = new MqttTopicFilterBuilder()
                                           .WithTopic("P/" + this.Termostato.Seriale + "/STATUS")
                                           .Build();
                        await mqttClient.SubscribeAsync(topicFilter);

                        var applicationMessage = new MqttApplicationMessageBuilder()
                        .WithTopic("P/" + this.Termostato.Seriale + "/CMD/SET_STATUS")
                        .WithPayload(jsonSettings)
                        .Build();

                        await mqttClient.PublishAsync(applicationMessage);

                        // OnOffBtn.ON still holds the state from before the command, because
                        // DisplayOFF and DisplayON are what change it. The page switches only
                        // after a successful publish, and on failure it stays as it was.
                        if (OnOffBtn.ON)
                        {
                            this.DisplayOFF();
                        }
                        else
                        {
                            this.DisplayON();
                        }
                    }
                    catch (Exception ex)
                    {
                        CommandFailed(ex);
                    }
                    // The refresh timer restarts after both success and failure, as in Manual()
                    // and Eco().
                    StartRefreshTimer();
                }
            }
        }
    }

}
