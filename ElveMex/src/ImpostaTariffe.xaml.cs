/*
 * Lets the user set a power value and a rate for the currently selected thermostat. Both values
 * live in Application.Current.Properties under keys made of the current thermostat serial plus a
 * suffix, so each thermostat keeps its own pair. Changing either value sets the chart reload flag.
 * When an entry loses focus, its handler validates the value and checks connectivity. It then
 * posts the value with the account credentials, app version, language and name, showing a loading
 * dialog until the request ends.
 */
using Acr.UserDialogs;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text.RegularExpressions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ElveMex.Resx;

namespace ElveMex
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImpostaTariffe : ContentPage
    {
        /// <summary>
        /// One static client is shared by both upload handlers and by every instance of this page.
        /// </summary>
        static readonly HttpClient client = new HttpClient();

        public int Power
        {
            // An unset power reads as 0, which Power_Unfocused rejects as invalid.
            get
            {
                if (!Application.Current.Properties.ContainsKey(Settings.TermostatoCorrente + "_power"))
                    return 0;
                return (int)Application.Current.Properties[Settings.TermostatoCorrente + "_power"];
            }
            set
            {
                // The value is written only when the key is missing or the value differs, so a
                // binding that pushes the same value back neither sets the reload flag nor raises
                // PropertyChanged again.
                if (!Application.Current.Properties.ContainsKey(Settings.TermostatoCorrente + "_power") || value != (int)Application.Current.Properties[Settings.TermostatoCorrente + "_power"])
                {
                    Application.Current.Properties[Settings.TermostatoCorrente + "_power"] = value;
                    Global.GlobalResources.Current.IsReloadingChartRequired = true;

                    OnPropertyChanged(nameof(Power));
                }
            }
        }

        public string Rate
        {
            // The rate is kept as text, and an unset rate reads as "0".
            get
            {
                if (!Application.Current.Properties.ContainsKey(Settings.TermostatoCorrente + "_rate"))
                    return "0";

                return (string)Application.Current.Properties[Settings.TermostatoCorrente + "_rate"];
            }
            set
            {
                if (value == null)
                    return;

                // The comparison uses the incoming text before commas are replaced. For example,
                // typing "1,5" differs from a stored "1.5", so it is written as "1.5" and
                // PropertyChanged makes the entry show "1.5".
                if (!Application.Current.Properties.ContainsKey(Settings.TermostatoCorrente + "_rate") || value != (string)Application.Current.Properties[Settings.TermostatoCorrente + "_rate"])
                {
                    // Commas become dots so the posted rate always uses a dot separator; for
                    // example, "0,25" is stored and sent as "0.25".
                    Application.Current.Properties[Settings.TermostatoCorrente + "_rate"] = value.Replace(',', '.');
                    Global.GlobalResources.Current.IsReloadingChartRequired = true;

                    OnPropertyChanged(nameof(Rate));
                }
            }
        }

        public ImpostaTariffe()
        {
            InitializeComponent();

            // The page is its own binding source, so the XAML entries bind directly to Power and
            // Rate.
            BindingContext = this;

            NavigationPage.SetHasNavigationBar(this, false);
        }

        void CheckDecimal(object sender, TextChangedEventArgs e)
        {
            var entry = (Entry)sender;

            // An edit that is not digits followed by at most one dot or comma and more digits is
            // undone by restoring the old text. For example, "12,5" is kept, while ",5" and
            // "1.2.3" are reverted. Empty text is allowed so the field can be cleared.
            if (!string.IsNullOrEmpty(e.NewTextValue) && !Regex.IsMatch(e.NewTextValue, "^[0-9]+[\\.,]?[0-9]*$"))
            {
                entry.Text = e.OldTextValue;
            }
        }

        async void Power_Unfocused(object sender, FocusEventArgs e)
        {
            if (Power == 0)
            {
                await DisplayAlert(AppResources.error_msg, AppResources.wrong_power_msg, AppResources.close_msg);

                return;
            }

			// The platform's reported network access is checked first, then the reachability check
			// in Utils, and each failure shows its own message.
			if (Xamarin.Essentials.Connectivity.NetworkAccess != NetworkAccess.Internet)
			{
				await this.DisplayAlert(AppResources.error_msg, AppResources.internet_msg, AppResources.close_msg);
				return;
			}

            if (!Utils.CheckForInternetConnection())
            {
                await this.DisplayAlert(AppResources.error_msg, AppResources.timeoutWifi, AppResources.close_msg);
                return;
            }

            // The loading dialog appears only after validation passes, and the finally block hides
            // it on every path through the try.
            UserDialogs.Instance.ShowLoading(AppResources.loading_msg);
            try
            {
                var formContent = new FormUrlEncodedContent(new[]
                {
                    new KeyValuePair<string, string>("email", Settings.Username ),
                    new KeyValuePair<string, string>("password", Settings.Password ),
                    new KeyValuePair<string, string>("seriale", Settings.TermostatoCorrente ),
                    new KeyValuePair<string, string>("power", Power.ToString()),
                    new KeyValuePair<string, string>("version", App.Version),
                    new KeyValuePair<string, string>("lang", Settings.Language),
                    new KeyValuePair<string, string>("app", App.Name),
                });

                var response = await client.PostAsync(Settings.SetPowerUrl, formContent);
                // A non-OK status is turned into the Wi-Fi timeout message and shown by the catch
                // block.
                if (response.StatusCode != System.Net.HttpStatusCode.OK)
                    throw new Exception(AppResources.timeoutWifi);

                var content = await response.Content.ReadAsStringAsync();
                // A reply starting with "KO" carries an error text from its fourth character on,
                // and that text is shown to the user.
                if (content.StartsWith("KO"))
					throw new Exception(content.Substring(3));
            }
            catch (Exception e2)
            {
                // Any failure in the try block, including exceptions thrown by PostAsync, is shown
                // by its message.
                await DisplayAlert(AppResources.error_msg, e2.Message, AppResources.close_msg);
            }
            finally
            {
                UserDialogs.Instance.HideLoading();
            }
        }

        async void Rate_Unfocused(object sender, FocusEventArgs e)
        {
            // Only empty text or exactly "0" is rejected here.
            if (string.IsNullOrEmpty(Rate) || Rate == "0")
            {
                await DisplayAlert(AppResources.error_msg, AppResources.wrong_rate_msg, AppResources.close_msg);
                return;
            }

			if (Xamarin.Essentials.Connectivity.NetworkAccess != NetworkAccess.Internet)
			{
				await this.DisplayAlert(AppResources.error_msg, AppResources.internet_msg, AppResources.close_msg);
				return;
			}

            if (!Utils.CheckForInternetConnection())
            {
                await this.DisplayAlert(AppResources.error_msg, AppResources.timeoutWifi, AppResources.close_msg);
                return;
            }

            UserDialogs.Instance.ShowLoading(AppResources.loading_msg);
            try
            {
                var formContent = new FormUrlEncodedContent(new[]
                {
                    new KeyValuePair<string, string>("email", Settings.Username ),
                    new KeyValuePair<string, string>("password", Settings.Password ),
                    new KeyValuePair<string, string>("seriale", Settings.TermostatoCorrente ),
                    new KeyValuePair<string, string>("rate", Rate),
                    new KeyValuePair<string, string>("version", App.Version),
                    new KeyValuePair<string, string>("lang", Settings.Language),
                    new KeyValuePair<string, string>("app", App.Name),
                });

                // This mirrors the power upload but posts the dot-normalized rate to the rate URL.
                var response = await client.PostAsync(Settings.SetRateUrl, formContent);
                if (response.StatusCode != System.Net.HttpStatusCode.OK)
                    throw new Exception(AppResources.timeoutWifi);

                var content = await response.Content.ReadAsStringAsync();
                if (content.StartsWith("KO"))
					throw new Exception(content.Substring(3));
            }
            catch (Exception e2)
            {
                await DisplayAlert(AppResources.error_msg, e2.Message, AppResources.close_msg);
            }
            finally
            {
                UserDialogs.Instance.HideLoading();
            }
        }
    }
}
