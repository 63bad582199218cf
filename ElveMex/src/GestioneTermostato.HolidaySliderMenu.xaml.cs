/*
 * Runs the holiday-mode button, the temperature slider's drag-and-confirm flow and the side-menu
 * buttons of the thermostat page. For holiday mode, the button click stops the timers, remembers
 * the active mode button and selects holiday. When the date picker loses focus, ManageHoliday
 * confirms the change, turns the chosen date into minutes and either stores command 65 in the
 * saved demo status or publishes it over MQTT to the thermostat's command topic. A slider drag
 * saves the old temperature when it starts; when it ends, the change goes out as a manual setpoint
 * or a program update, and the saved temperature is restored on refusal or failure. Most menu
 * buttons open a page and then close the menu; the notifications button first downloads the
 * history from a server.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Acr.UserDialogs;
using MQTTnet;
using MQTTnet.Packets;
using MQTTnet.Protocol;
using Newtonsoft.Json;
using ElveMex.Components.Custom;
using ElveMex.Global;
using ElveMex.Resx;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Application = Xamarin.Forms.Application;
using Device = Xamarin.Forms.Device;
using NetworkAccess = Xamarin.Essentials.NetworkAccess;

namespace ElveMex
{
    public partial class GestioneTermostato : ContentPage
    {
        void HolidayBtn_Clicked(object sender, EventArgs e)
        {
            Utils.PreventMultiClick(sender as OnOffButton);
            StopTimers();
            // The previous button is captured before SetButton, so revertButton can restore the
            // mode if the user declines or the command fails.
            prevButton = GetButton();
            SetButton(HolidayBtn);
            // ManageHoliday clears this flag once the confirmation dialog has been answered.
            HolidayClicked = true;
        }

        /// <summary>
        /// Does nothing when no previous button has been recorded.
        /// </summary>
        void revertButton()
        {
            if (prevButton != null)
            {                
                SetButton(prevButton);
            }

        }

        /// <summary>
        /// A command that could not reach the broker (connect, subscribe or publish failed) is
        /// logged and shown with the no-answer toast.
        /// </summary>
        void CommandFailed(Exception e)
        {
            Console.WriteLine(string.Format("Errore durante il comando: {0}", e.Message));
            page.DisplayToast(AppResources.timeoutWifi, 3);
        }

        async void HolidayPicker_Unfocused(object sender, FocusEventArgs e)
        {
            try
            {
                // Exceptions from connect, subscribe or publish inside ManageHoliday land here, so
                // the button, status message and toast are handled in one place.
                await ManageHoliday();
            }
            catch (Exception ex)
            {
                revertButton();
                CancelStatusMessage();
                CommandFailed(ex);
            }
            // The refresh timer restarts on success, on failure and after every early return in
            // ManageHoliday, because HolidayBtn_Clicked stopped it.
            StartRefreshTimer();
        }

        async Task ManageHoliday()
        {
            // With no date chosen, this returns without reverting the button or clearing
            // HolidayClicked.
            if (!HolidayPicker.NullableDate.HasValue)
            {
                return;
            }

            bool res = await DisplayAlert(AppResources.gestioneTermostatoCS_modalita, AppResources.gestioneTermostatoCS_newModalita, AppResources.yes_msg, AppResources.no_msg);
            // The flag is cleared whatever the answer, before the yes/no branch.
            HolidayClicked = false;
            if (!res)
            {
                revertButton();
                return;
            }

            // Demo mode never reaches the broker, so it skips the connectivity check.
            if (!demo && !Utils.CheckForInternetConnection())
            {
                revertButton();
                page.DisplayToast(AppResources.timeoutWifi, 3);
                return;
            }

            slider.IsEnabled = false;
            UpdateStatusMessage(string.Format(AppResources.gestioneTermostatoCS_stopHoliday, HolidayPicker.NullableDate.Value.ToString("dd/MM/yyyy")));

            lastCommandTime = DateTime.Now;
            DateTime now = Utils.GetLocalNow(StatusInfo.Country);
            // Minutes from the local time in the thermostat's country to the picked date; for a
            // date 2 days and 6 hours ahead this is 3240. The int cast below truncates toward
            // zero, so 3240.7 becomes 3240.
            double delta = (HolidayPicker.NullableDate.Value - now).TotalMinutes;

            if (demo)
            {
                // In demo mode the command and minutes are written into the persisted status JSON
                // under the serial plus "_status" key, and no MQTT traffic happens.
                StatusInfo.Cmd = 65;
                StatusInfo.Time_Back_Cmd = (int)delta;
                Application.Current.Properties[Termostato.Seriale + "_status"] = JsonConvert.SerializeObject(StatusInfo);
                return;
            }


            CmdSettings settings = new CmdSettings()
            {
                Cmd = 65,
                Time_Back_Cmd = (int)delta
            };
            // Numbers are written as text by FormatNumbersAsTextConverter, and properties left
            // null are omitted from the payload.
            var jsonSettings = JsonConvert.SerializeObject(settings, new JsonSerializerSettings()
            {
                Converters = { new FormatNumbersAsTextConverter() },
                NullValueHandling = NullValueHandling.Ignore 
            });


            // The connection is opened only when needed, using the shared options that are also
            // handed to the firmware page.
            if (!mqttClient.IsConnected)
            {
                await mqttClient.ConnectAsync(options);
            }

            // Subscribing before publishing lets status messages sent after the command reach this
            // client.
            var topic = new MqttTopicFilterBuilder().WithTopic("P/" + Termostato.Seriale + "/STATUS").Build();
            await mqttClient.SubscribeAsync(topic);
            await mqttClient.PublishAsync(new MqttApplicationMessageBuilder()
            .WithTopic("P/" + Termostato.Seriale + "/CMD/SET_STATUS")
            .WithPayload(jsonSettings)
            .Build()
             );
        }

        async void slider_DragCompleted(object sender, EventArgs e)
        {
            IsDragging = false;
            // IsConfirming stays true only while the confirmation dialog is open.
            IsConfirming = true;

            bool res = await DisplayAlert(AppResources.gestioneTermostatoCS_temperature, AppResources.gestioneTermostatoCS_newTemperature, AppResources.yes_msg, AppResources.no_msg);
            IsConfirming = false;

            if (!res)
            {
                // prevTemp is the value saved in slider_DragStarted.
                slider.DesiredTemperature = prevTemp;
                return;
            }

            if (!demo && !Utils.CheckForInternetConnection())
            {
                slider.DesiredTemperature = prevTemp;
                page.DisplayToast(AppResources.timeoutWifi, 3);
                return;
            }

            Console.WriteLine("DragCompleted: " + slider.DesiredTemperature.ToString());

            // The outcome depends on the active mode button; in any mode other than manual or
            // program, a confirmed drag sends nothing.
            if (CurrentButton.Equals(ManualBtn))
            {
                if (demo)
                {
                    // The demo setpoint is truncated to an int, and the heater indicator comes
                    // from comparing the desired and current temperatures.
                    StatusInfo.T_SetPoint = (int)slider.DesiredTemperature;
                    StatusInfo.Cmd = 9;
                    Application.Current.Properties[Termostato.Seriale + "_status"] = JsonConvert.SerializeObject(StatusInfo);
                    slider.IsHeaterEnabled = slider.DesiredTemperature > slider.CurrentTemperature;
                    return;
                }
                // Timers are stopped before Manual sends the manual command.
                StopTimers();
                Manual();
            }
            else if (CurrentButton.Equals(ProgramBtn))
            {
                // In program mode a target at or below the comfort temperature, converted by
                // ForceCelsiusValue, is silently reverted; for example, with comfort 20 a drag to
                // 20 snaps back.
                if (slider.DesiredTemperature <= Utils.ForceCelsiusValue(GlobalResources.Current.TComfort))
                {
                    slider.DesiredTemperature = prevTemp;
                    return;
                }

                // The program comes from the JSON stored under the current thermostat plus "_prg",
                // or a new Prog when none is saved.
                Prog prog = Application.Current.Properties.ContainsKey(Settings.TermostatoCorrente + "_prg") ?
                    JsonConvert.DeserializeObject<Prog>((string)Application.Current.Properties[Settings.TermostatoCorrente + "_prg"]) : new Prog();

                // max is read before SetTemp changes the program and is then passed to it.
                int max = prog.GetMax();
                prog.SetTemp(slider.DesiredTemperature, max);

                try
                {
                    // SetupProg receives the truncated integer temperature; on failure the slider
                    // returns to prevTemp and the no-answer toast appears.
                    await SetupProg(prog, (int)slider.DesiredTemperature);
                }
                catch (Exception ex)
                {
                    slider.DesiredTemperature = prevTemp;
                    CommandFailed(ex);
                }
            }
        }

        async void DettagliBtn_Clicked(object sender, EventArgs e)
        {
            // The details page opens only when a status has been saved for this thermostat; the
            // menu closes whichever way the check goes.
            if (Application.Current.Properties.ContainsKey(Termostato.Seriale + "_status"))
            {
                await Navigation.PushAsync(new Dettagli());
            }
            else {
                await DisplayAlert(AppResources.error_msg, AppResources.gestioneTermostatoCS_noThermostat, AppResources.close_msg);
            }
            page.CloseMenu();
        }

        async void DiagnosticaBtn_Clicked(object sender, EventArgs e)
        {
            if (Application.Current.Properties.ContainsKey(Termostato.Seriale + "_status"))
            {
                await Navigation.PushAsync(new Diagnostica());
            }
            else {
                await DisplayAlert(AppResources.error_msg, AppResources.gestioneTermostatoCS_noThermostat, AppResources.close_msg);
            }
            page.CloseMenu();
        }

        async void AboutBtn_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new Info());
            page.CloseMenu();
        }

        void slider_DragStarted(object sender, EventArgs e)
        {
            IsDragging = true;
            prevTemp = slider.DesiredTemperature;
        }

        async void UpdateFirmwareBtn_Clicked(object sender, EventArgs e)
        {
            // The firmware page reuses this page's MQTT client and connection options.
            await Navigation.PushAsync(new UploadFirmware(mqttClient, options));
            page.CloseMenu();
        }

        async void AggiungiImportaBtn_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new AggiungiImportaTermostato());
            page.CloseMenu();
        }


        async void ListaTermostatiBtn_Clicked(object sender, EventArgs e)
        {
            // The thermostat list page receives this page's Termostati collection.
            await Navigation.PushAsync(new ListaTermostati(Termostati));
            page.CloseMenu();
        }


        async void NotificheBtn_Clicked(object sender, EventArgs e)
        {
            // Two checks give different messages: no device network access at all, then the
            // connection test that also guards commands.
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                await DisplayAlert(AppResources.error_msg, AppResources.internet_msg, AppResources.close_msg);
                return;
            }
            else if (!Utils.CheckForInternetConnection())
            {
                await DisplayAlert(AppResources.error_msg, AppResources.timeoutWifi, AppResources.close_msg);
                return;
            }

            // The loading indicator is hidden on every exit from the try: empty list, success, or
            // any exception.
            UserDialogs.Instance.ShowLoading(AppResources.loading_msg);
            try {
                // Account credentials, app version, language, name and current thermostat serial
                // are posted as a URL-encoded form.
                var values = new Dictionary<string, string>
                {
                    { "email", Settings.Username },
                    { "password", Settings.Password },
                    { "version", App.Version },
                    { "lang", Settings.Language },
                    { "seriale", Settings.TermostatoCorrente },           
                    { "app", App.Name }
                };
                var content = new FormUrlEncodedContent(values);
                var response = await client.PostAsync(Settings.GetNotificationsUrl, content);
                if (response.StatusCode != System.Net.HttpStatusCode.OK)
                {
                    // A non-200 status becomes an exception whose no-answer message the catch
                    // shows in an alert.
                    throw new Exception(AppResources.timeoutWifi);
                }
                var responseString = await response.Content.ReadAsStringAsync();
                if (responseString.StartsWith("KO"))
                {
                    // A body starting with "KO" is an error; text after the first three characters
                    // becomes the message, so "KO bad login" shows "bad login".
                    throw new Exception(responseString.Substring(3));
                }

                // Any other body is parsed as a JSON array of notifications.
                Notifica[] notifiche = JsonConvert.DeserializeObject<Notifica[]>(responseString);


                // With no notifications an info alert appears and the menu stays open.
                if (notifiche.Length == 0)
                {
                    UserDialogs.Instance.HideLoading();
                    await DisplayAlert(AppResources.info_msg, AppResources.no_notifications_msg, AppResources.close_msg);
                    return;
                }

                UserDialogs.Instance.HideLoading();
                await Navigation.PushAsync(new StoricoNotifiche(notifiche));
                page.CloseMenu();
            }
            catch (Exception e1)
            {
                UserDialogs.Instance.HideLoading();
                await DisplayAlert(AppResources.error_msg, e1.Message, AppResources.close_msg);
            }
        }

        async void ConsumiBtn_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new Consumi());
            page.CloseMenu();
        }

    }
}
