/*
 * Handles MQTT messages from water heaters for the thermostat page, using the serial taken from
 * each message's topic. STATUS payloads are cached in Application.Current.Properties for every
 * heater, with a Unix time in milliseconds. PRG payloads are cached the same way, but only while a
 * program request is pending and the payload passes Utils.checkProg. Only the heater shown on the
 * page updates the screen: a STATUS reply only while RefreshRequested is set, a PRG reply only
 * while progRequested is set, so callers set the flag before asking the heater. A write-only
 * Json.NET converter writes nullable integers as strings.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

using Acr.UserDialogs;

using Teltarel.ZoneInfo;

using Microcharts;
using Newtonsoft.Json;
using Plugin.FirebasePushNotification;

using ElveMex.Components.Custom;
using ElveMex.Global;
using ElveMex.Resx;

using Xamarin.CommunityToolkit.Extensions;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ElveMex
{
    public partial class GestioneTermostato : ContentPage
    {
        /// <summary>
        /// A single static client, shared by every instance of this page.
        /// </summary>
        static readonly HttpClient client = new HttpClient();

        void OnMessageArrived(object sender, MQTTnet.MqttApplicationMessageReceivedEventArgs eventArgs)
        {
            // Removes the add/import pages that sit below this one, so that Back skips them once
            // the heater has answered. The Count > 3 check keeps the index at Count - 3 in range.
            // Messages arrive on the client's thread, so the stack is changed on the main thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                if (Navigation.NavigationStack.Count > 3 && Navigation.NavigationStack[Navigation.NavigationStack.Count - 3 ] is AggiungiImportaTermostato)
                {
                    Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 3]);
                }

                if (Navigation.NavigationStack.Count > 1 && Navigation.NavigationStack[Navigation.NavigationStack.Count - 2] is AggiungiTermostato)
                {
                    Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
                }
            });

            // Takes the second '/' segment of the topic as the serial, so "x/ABC123/STATUS" gives
            // "ABC123".
            string seriale = eventArgs.ApplicationMessage.Topic.Split('/')[1];
            string message = System.Text.Encoding.UTF8.GetString(eventArgs.ApplicationMessage.Payload);
            Console.WriteLine($"Messaggio {seriale}: {message}");
            // Any message from the shown heater, whatever its type, ends the waiting state: the
            // timeout timer stops and the loading dialog closes.
            if (seriale.Equals(Termostato.Seriale))
            {
                timer.Stop();
                init = false;
                UserDialogs.Instance.HideLoading();
            }

            if (eventArgs.ApplicationMessage.Topic.EndsWith("STATUS"))
            {
                // The raw JSON is cached for every heater that reports, even when no refresh was
                // requested or the heater is not the one shown.
                Application.Current.Properties[$"{seriale}_status"] = message;
                // Stored as a string of Unix milliseconds, which is the format long.Parse reads
                // back when program reload times are compared.
                Application.Current.Properties[$"{seriale}_status_date"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds().ToString();

                if (seriale.Equals(Termostato.Seriale) && RefreshRequested)
                {
                    // The flag is cleared at once, so a second STATUS before the next request does
                    // not redraw the page.
                    RefreshRequested = false;
                    EnableButtons();
                    // Taken before StatusInfo is replaced and truncated to int, so the bypass
                    // branch can restore the value the user saw.
                    int prevTemp = (int)slider.DesiredTemperature;
                    StatusInfo = JsonConvert.DeserializeObject<Status>(message);
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        UpdateToast();
                        slider.IsSampling = true;
                        if (!IsDragging && !IsConfirming)
                        {
                            // Clamps the setpoint into [T_set_min, T_set_max]: setpoint 80 with
                            // limits 40–75 gives 75. If max is below min, Min runs last and max
                            // wins, e.g. min 60 and max 50 give 50. The value is left alone while
                            // the user drags or confirms.
                            slider.DesiredTemperature = Math.Min(Math.Max(StatusInfo.T_SetPoint, StatusInfo.T_set_min), StatusInfo.T_set_max);
                        }

                        // In program-bypass mode the clamped setpoint is dropped for the previous
                        // slider value; the bypass branch below may set it again from the program.
                        if ((StatusInfo.Cmd & (int)Status.CmdMask.WHCmdProgBypass) != 0)
                        {
                            slider.DesiredTemperature = prevTemp;
                        }

                        if (StatusInfo.T_set_max < StatusInfo.T_set_min)
                        {
                            DisplayAlert(AppResources.warning_msg, AppResources.gestioneTermostatoCS_temp, AppResources.close_msg);
                        }

                        // This branch is entered on a fatal error, on volatile or non-volatile
                        // error counts, or when WiFi is not configured, and only if
                        // Settings.DisableButtonsOnError is on.
                        if (Settings.DisableButtonsOnError && ((StatusInfo.WaterHeaterSts & (int)Status.StsMask.WHStsFatalErrorMask) != 0 || (StatusInfo.WaterHeaterSts & (int)Status.StsMask.WHStsWifiConfiguredMask) == 0 || StatusInfo.VolatileErrors > 0 || StatusInfo.NonVolatileErrors > 0))
                        {
                            if ((StatusInfo.WaterHeaterSts & (int)Status.StsMask.WHStsWifiConfiguredMask) == 0)
                            {
                                _ = DisplayAlert(AppResources.info_msg, AppResources.gestioneTermostatoCS_onlyRead, AppResources.close_msg);
                            }

                            // The page still shows as on, but every mode button and the slider are
                            // disabled. The blocks after this still run and update the slider
                            // limits.
                            DisplayON();
                            HolidayBtn.IsEnabled = false;
                            ManualBtn.IsEnabled = false;
                            ProgramBtn.IsEnabled = false;
                            EcoBtn.IsEnabled = false;
                            OnOffBtn.IsEnabled = false;
                            slider.IsEnabled = false;
                        }
                        else if ((StatusInfo.Cmd & (int)Status.CmdMask.WHCmdOnMask) != 0)
                        {
                            DisplayON();
                        }
                        else
                        {
                            DisplayOFF();
                        }

                        // Runs whether or not the error branch was taken, and the first matching
                        // mode wins: boost, then holiday, then normal or program.
                        if ((StatusInfo.Cmd & (int)Status.CmdMask.WHCmdOnMask) != 0)
                        {
                            if ((StatusInfo.Cmd & (int)Status.CmdMask.WHCmdBoostMask) != 0)
                            {
                                slider.IsEnabled = false;
                                CancelStatusMessage();
                            }
                            else if ((StatusInfo.Cmd & (int)Status.CmdMask.WHCmdHolidayMask) != 0)
                            {
                                slider.IsEnabled = false;

                                if (StatusInfo.Time_Back_Cmd != 0)
                                {
                                    // Time_Back_Cmd is read as minutes until holiday mode ends.
                                    // One minute is added before RoundToDay gives the date shown
                                    // to the user.
                                    DateTime back = DateTime.Now.AddMinutes(StatusInfo.Time_Back_Cmd + 1);
                                    back = back.RoundToDay();
                                    UpdateStatusMessage(string.Format(AppResources.gestioneTermostatoCS_stopHoliday, back.ToString("dd/MM/yyyy")));
                                }
                            }
                            else
                            {
                                if ((StatusInfo.Cmd & (int)Status.CmdMask.WHCmdProgBypass) != 0)
                                {
                                    // The program temperature is the maximum of the cached program
                                    // for the current thermostat, or of an empty Prog when none is
                                    // cached.
                                    int progTemp = ((Application.Current.Properties.ContainsKey($"{Settings.TermostatoCorrente}_prg") && Application.Current.Properties[$"{Settings.TermostatoCorrente}_prg"] != null) ? JsonConvert.DeserializeObject<Prog>((string)Application.Current.Properties[$"{Settings.TermostatoCorrente}_prg"]) : new Prog()).GetMax();
                                    // The lower limit is the higher of the comfort temperature,
                                    // forced to Celsius, and the heater's minimum setpoint.
                                    double min = Math.Max(GlobalResources.Current.TComfort.ForceCelsiusValue(), StatusInfo.T_set_min);
                                    // With progTemp 40 and min 45, the result is the higher of 46
                                    // and the current slider value. With progTemp 50, the result
                                    // is 50.
                                    int temp = progTemp > min ? progTemp : (int)Math.Max(((min + 1)), slider.DesiredTemperature);
                                    slider.DesiredTemperature = temp;

                                    // Reloads the program when no fetch time is stored, or when
                                    // the last one is older than TimeBeforeProgReload seconds (300
                                    // becomes 300000 ms).
                                    if (!Application.Current.Properties.ContainsKey($"{Termostato.Seriale}_prg_date") || DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() > long.Parse((string)Application.Current.Properties[$"{Termostato.Seriale}_prg_date"]) + Settings.TimeBeforeProgReload * 1000)
                                    {
                                        // Runs in the background and is not awaited, so the status
                                        // update does not wait for the program reply.
                                        _ = Task.Factory.StartNew(async () =>
                                        {
                                            await GetProg();
                                        });
                                    }
                                }

                                CancelStatusMessage();
                            }
                        }

                        // The limits and current temperature are applied last, in every branch,
                        // including the error one.
                        slider.MinTemperature = StatusInfo.T_set_min;
                        slider.MaxTemperature = StatusInfo.T_set_max;
                        slider.CurrentTemperature = StatusInfo.T_Avg;
                    });
                }
            }

            if (eventArgs.ApplicationMessage.Topic.EndsWith("PRG"))
            {
                // PRG messages that were not requested are ignored. The shown heater's reply clears
                // the flag first, so each request is handled only once.
                if (!progRequested)
                {
                    return;
                }

                // Only the shown heater's reply clears the flag, so replies from other heaters
                // that arrive in the meantime are still cached.
                if (seriale.Equals(Termostato.Seriale)) progRequested = false;

                // Only a payload that passes Utils.checkProg replaces the cache. Otherwise the
                // code below reads the older cached program or an empty one.
                if (Utils.checkProg(message))
                {
                    Application.Current.Properties[$"{seriale}_prg"] = message;
                    Application.Current.Properties[$"{seriale}_prg_date"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds().ToString();
                }

                if (seriale.Equals(Termostato.Seriale))
                {
                    Prog p = (Application.Current.Properties.ContainsKey($"{Settings.TermostatoCorrente}_prg") && Application.Current.Properties[$"{Settings.TermostatoCorrente}_prg"] != null) ? JsonConvert.DeserializeObject<Prog>((string)Application.Current.Properties[$"{Settings.TermostatoCorrente}_prg"]) : new Prog();
                    int progTemp = p.GetMax();
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        double min = Math.Max(GlobalResources.Current.TComfort.ForceCelsiusValue(), StatusInfo.T_set_min);
                        // Same rule as in the STATUS handler: the program maximum is used only if
                        // it is above the lower limit, otherwise the higher of min + 1 and the
                        // current slider value.
                        int temp = progTemp > min ? progTemp : (int)Math.Max(((min + 1)), slider.DesiredTemperature);

                        // Only one pending action runs per reply, in this order: open the program
                        // page, open settings, or update the slider.
                        if (openProgAnswer)
                        {
                            openProgAnswer = false;
                            OpenProgPage(temp);
                        }
                        else if (openSettingsOnProg)
                        {
                            UserDialogs.Instance.HideLoading();
                            openSettingsOnProg = false;
                            await OpenSettings(true);
                        }
                        else
                        {
                            slider.DesiredTemperature = temp;
                            if (setupProgOnProg)
                            {
                                setupProgOnProg = false;
                                // The pending setup step runs before the refresh timer restarts,
                                // because the call is awaited.
                                await SetupProg();
                            }
                            StartRefreshTimer();
                        }
                    });
                }
            }
        }
    }

    /// <summary>
    /// A write-only Json.NET converter that writes int? values as JSON strings.
    /// </summary>
    internal class FormatNumbersAsTextConverter : JsonConverter
    {
        public override bool CanRead
        {
            get
            {
                // False means Json.NET never calls ReadJson, so the NotSupportedException below is
                // never reached when deserializing.
                return false;
            }
        }

        public override bool CanWrite
        {
            get
            {
                return true;
            }
        }

        public override bool CanConvert(Type type)
        {
            // Compares against the declared type, so only properties typed int? are converted;
            // plain int is not.
            return type == typeof(int?);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            int? t = (int?)value;
            // A value of 5 is written as "5" whatever the device culture. Null gives a null
            // string, which WriteValue writes as a JSON null.
            writer.WriteValue(t?.ToString(CultureInfo.InvariantCulture));
        }

        public override object ReadJson(JsonReader reader, Type type, object existingValue, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}
