/*
 * Runs the settings screen for the current thermostat: it lists the app's supported languages,
 * deletes the user's account on a remote service, and edits a comfort temperature. The constructor
 * binds the page to itself, sets the lower comfort bound and selects the language that matches the
 * stored setting. When the page appears, the comfort value is loaded from the remote service, or
 * from stored settings in demo mode, and its Celsius form is kept in OldTComfort. When the entry
 * loses focus, its value is clamped and then saved. OldTComfort is refreshed only after a
 * successful remote update, so that a failed update can put the old value back. A single static
 * HttpClient serves both the account removal and the comfort requests.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using Acr.UserDialogs;
using Plugin.BLE;
using Plugin.FirebasePushNotification;
using ElveMex.Global;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static Xamarin.Essentials.Permissions;

namespace ElveMex
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPage : ContentPage
    {
        /// <summary>
        /// Static, so every instance of the page shares one client.
        /// </summary>
        static readonly HttpClient client = new HttpClient();

        List<CultureInfo> languages;

        /// <summary>
        /// Raises PropertyChanged only when the value actually changes, so bindings that use it are
        /// not refreshed for nothing.
        /// </summary>
        public bool IsTComfortVisible
        {
            get { return _isTComfortVisible; }
            set
            {
                if (value != _isTComfortVisible)
                {
                    _isTComfortVisible = value;
                    OnPropertyChanged(nameof(IsTComfortVisible));
                }
            }
        }
        private bool _isTComfortVisible = true;

        int minTComfort;

        /// <summary>
        /// Celsius form of the last loaded or saved comfort value. It lets an unchanged edit be
        /// skipped, and it restores the entry when a save fails.
        /// </summary>
        double OldTComfort;

        public SettingsPage(bool isTComfortVisible = true)
        {
            InitializeComponent();

            BindingContext = this;

            // The lower comfort limit is 10 for app names starting with "evbeza", and 20 for all
            // others.
            minTComfort = AppInfo.Name.StartsWith("evbeza", StringComparison.OrdinalIgnoreCase) ? 10 : 20;

            NavigationPage.SetHasNavigationBar(this, false);

            IsTComfortVisible = isTComfortVisible;

            // Keeps only the neutral cultures whose two-letter code is in App.managedLanguages, in
            // the order GetCultures returns them.
            languages = CultureInfo.GetCultures(CultureTypes.NeutralCultures).ToList().FindAll(delegate (CultureInfo element)
            {
                return App.managedLanguages.Contains(element.TwoLetterISOLanguageName);
            });

            Languages.ItemsSource = languages;

            // First throws InvalidOperationException when no listed culture matches
            // Settings.Language.
            GlobalResources.Current.Lang = languages.Where(ci => ci.TwoLetterISOLanguageName.Equals(Settings.Language)).First();
        }

        private async void RemoveAccountBtn_Clicked(object sender, EventArgs e)
        {
            Utils.PreventMultiClick(sender as Button);

            bool answer = await DisplayAlert(Resx.AppResources.remove_account, Resx.AppResources.confirm_remove_account, Resx.AppResources.yes_msg, Resx.AppResources.no_msg);
            if (!answer) return;

            // Two checks run in turn: first the device network state, then an actual connection
            // test. Each failure shows its own message and stops before any request is sent.
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                await DisplayAlert(Resx.AppResources.error_msg, Resx.AppResources.internet_msg, Resx.AppResources.close_msg);
                return;
            }

            if (!Utils.CheckForInternetConnection())
            {
                await DisplayAlert(Resx.AppResources.error_msg, Resx.AppResources.timeoutWifi, Resx.AppResources.close_msg);
                return;
            }

            try
            {
                var content = new FormUrlEncodedContent(new[] {
                        new KeyValuePair<string, string>("email", Settings.Username),
                        new KeyValuePair<string, string>("password", Settings.Password),
                        new KeyValuePair<string, string>("version", App.Version),
                        new KeyValuePair<string, string>("lang", Settings.Language),
                        new KeyValuePair<string, string>("app", App.Name)
                    });

                // Posts the stored credentials, version, language and app name as form fields to
                // the account removal URL.
                var response = await client.PostAsync(Settings.RimuoviAccountUrl, content);

                // A non-200 status is turned into an exception, so the catch block shows it like
                // any other failure.
                if (response.StatusCode != System.Net.HttpStatusCode.OK)
                {
                    throw new Exception(Resx.AppResources.timeoutWifi);
                }

                var responseString = await response.Content.ReadAsStringAsync();
                // A body starting with "KO" means the server refused. Substring(3) drops "KO" and
                // one separator, so "KO:denied" shows "denied".
                if (responseString.StartsWith("KO"))
                {
                    throw new Exception(responseString.Substring(3));
                }

                // Unsubscribe from all subscribed topics
                foreach (string t in CrossFirebasePushNotification.Current.SubscribedTopics)
                {
                    CrossFirebasePushNotification.Current.Unsubscribe(t);
                }

                await DisplayAlert(Resx.AppResources.info_msg, Resx.AppResources.remove_account_response, Resx.AppResources.close_msg);
                // Only after a successful removal does navigation go back to the root of the login
                // page's stack.
                await Login.GetLoginInstance().Navigation.PopToRootAsync();
            }
            catch (Exception ex)
            {
                await DisplayAlert(Resx.AppResources.error_msg, ex.Message, Resx.AppResources.close_msg);
            }
        }

        public bool NotDemo
        {
            get { return !Settings.TermostatoCorrente.Equals("demo"); }
        }

        private void CheckNumeric(object sender, TextChangedEventArgs e)
        {
            Entry entry = (Entry)sender;
            if (!string.IsNullOrEmpty(e.NewTextValue))
            {
                // Text that is not all digits, or that is exactly "00", reverts to the previous
                // text. Empty text is allowed through.
                if (!System.Text.RegularExpressions.Regex.IsMatch(e.NewTextValue, @"^[0-9]+$") || "00".Equals(e.NewTextValue))
                {
                    entry.Text = e.OldTextValue;
                }
            }
        }

        private async void TComfortText_Unfocused(object sender, FocusEventArgs e)
        {
            // If the comfort value in Celsius still equals OldTComfort, nothing has changed since
            // the last load or save, so no clamping or sending happens.
            if (OldTComfort == Utils.ForceCelsiusValue(GlobalResources.Current.TComfort))
                return;

            Entry entry = (Entry)sender;
            // Empty text or a lone "-" counts as 0, which the bounds below then raise to the
            // minimum.
            if (string.IsNullOrEmpty(entry.Text) || "-".Equals(entry.Text))
            {
                entry.Text = "0";
            }

            // In Celsius the allowed range is minTComfort to 99. In Fahrenheit it is the converted
            // minimum to 210.
            if (GlobalResources.Current.MeasureUnitValue.Equals("C"))
            {
                if (int.Parse(entry.Text) < minTComfort)
                {
                    entry.Text = minTComfort.ToString();
                }
                else if (int.Parse(entry.Text) > 99)
                {
                    entry.Text = "99";
                }
            }
            else if (GlobalResources.Current.MeasureUnitValue.Equals("F"))
            {
                if (int.Parse(entry.Text) < minTComfort.FromCelsiusToFahrenheit())
                {
                    entry.Text = minTComfort.FromCelsiusToFahrenheit().ToString();
                }
                else if (int.Parse(entry.Text) > 210)
                {
                    entry.Text = "210";
                }
            }

            GestioneTermostato gestioneTermostato = !"demo".Equals(Settings.TermostatoCorrente)
                ? GestioneTermostato.GetInstance() : GestioneTermostato.GetDemoInstance();

            // Comfort must stay below the desired temperature. For example, with a desired value
            // of 21 and an entry of 23 in Celsius, the entry becomes 20; in Fahrenheit, that 20 is
            // converted back for display.
            if (Utils.ForceCelsiusValue(int.Parse(entry.Text)) >= gestioneTermostato.GetDesiredTemperature())
            {
                if (GlobalResources.Current.MeasureUnitValue.Equals("C"))
                {
                    entry.Text = (gestioneTermostato.GetDesiredTemperature() - 1).ToString();
                }
                else
                {
                    entry.Text = (gestioneTermostato.GetDesiredTemperature() - 1).FromCelsiusToFahrenheit().ToString();
                }
            }

            if (!"demo".Equals(Settings.TermostatoCorrente))
            {
                UserDialogs.Instance.ShowLoading(Resx.AppResources.loading_msg);
                try
                {
                    // Sends the new value and then reloads the program. OldTComfort is updated
                    // only if both steps succeed.
                    GlobalResources.Current.UpdateRemoteTComfort(client, int.Parse(entry.Text));
                    await gestioneTermostato.UpdateProg();
                    OldTComfort = Utils.ForceCelsiusValue(GlobalResources.Current.TComfort);
                }
                catch (Exception)
                {
                    // Restores the last good value, converted to the display unit, before showing
                    // the error.
                    entry.Text = GlobalResources.Current.MeasureUnitValue.Equals("C")
                        ? OldTComfort.ToString() : OldTComfort.FromCelsiusToFahrenheit().ToString();
                    await DisplayAlert(Resx.AppResources.error_msg, Resx.AppResources.gestioneTermostatoCS_noResponse, Resx.AppResources.close_msg);
                }
                finally
                {
                    UserDialogs.Instance.HideLoading();
                }
            }
            else
            {
                // Demo mode stores the value as an integer in Celsius and makes no network call.
                Settings.TComfortDemo = (int)Utils.ForceCelsiusValue(GlobalResources.Current.TComfort);
            }
        }

        private async void ContentPage_Appearing(object sender, EventArgs e)
        {
            // When the comfort field is hidden, nothing is loaded and OldTComfort is left
            // unchanged.
            if (IsTComfortVisible)
            {
                if (!"demo".Equals(Settings.TermostatoCorrente))
                {
                    await GlobalResources.Current.LoadRemoteTComfort(client);
                }
                else
                {
                    // The demo value is stored in Celsius and converted only when the display unit
                    // is not "C".
                    GlobalResources.Current.TComfort = GlobalResources.Current.MeasureUnitValue.Equals("C")
                        ? Settings.TComfortDemo : Settings.TComfortDemo.FromCelsiusToFahrenheit();
                }

                OldTComfort = Utils.ForceCelsiusValue(GlobalResources.Current.TComfort);
            }
        }
    }
}
