/*
 * Runs the sign-in screen of the app. When the page appears it refills the username and password
 * fields from Settings. Sign-in posts a form to Settings.LoginUrl and reads the reply. Depending
 * on that reply, it opens the password-change page, the add-thermostat page or the thermostat
 * management page. The same static HttpClient also serves the password-reset request. In both
 * requests a validation, status or "KO" error is raised as an exception, and the catch block shows
 * its message in one alert.
 */
using System;
using System.Net.Http;
using System.Collections.Generic;
using Xamarin.Forms;
using Newtonsoft.Json;
using Plugin.FirebasePushNotification;
using Xamarin.Essentials;

namespace ElveMex
{
    public partial class Login : ContentPage
    {

        /// <summary>
        /// Created on the first call to GetLoginInstance and returned by every later call.
        /// </summary>
        private static Login loginInstance;

        /// <summary>
        /// One client for all instances, shared by the sign-in and password-reset posts.
        /// </summary>
        private static readonly HttpClient client = new HttpClient();

        public static Login GetLoginInstance()
        {
            if (loginInstance == null)
            {
                loginInstance = new Login();
            }
            return loginInstance;
        }

        public Login()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
        }

        async void AboutBtn_Clicked(object sender, EventArgs e)
        {
            await DisplayAlert(Resx.AppResources.about_msg, String.Format(Resx.AppResources.version_msg, App.Version), Resx.AppResources.close_msg);
        }

        async void SignUpBtn_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new Registrazione());
        }

        private async void SignInBtn_Clicked(object sender, EventArgs e)
        {
            // The cast gives null when the sender is not a Button.
            Utils.PreventMultiClick(sender as Button);
            // Two checks in order: the platform network state first, then
            // Utils.CheckForInternetConnection, each with its own message.
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                await DisplayAlert(Resx.AppResources.error_msg, Resx.AppResources.internet_msg, Resx.AppResources.close_msg);
                return;
            }
            else
            {
                if (!Utils.CheckForInternetConnection())
                {
                    await DisplayAlert(Resx.AppResources.error_msg, Resx.AppResources.timeoutWifi, Resx.AppResources.close_msg);
                    return;
                }
            }
            try
            {
                // Throwing here sends the empty-field message to the same catch and alert as
                // server errors.
                if (String.IsNullOrWhiteSpace(username.Text) || String.IsNullOrWhiteSpace(password.Text))
                {
                    throw new Exception(Resx.AppResources.loginCS_noCred);
                }
                // Email and password are trimmed before sending, and the stored push token goes as
                // new_token.
                var content = new FormUrlEncodedContent(new Dictionary<string, string> {
                    { "new_token", Settings.Token },
                    { "email", username.Text.Trim() },
                    { "password", password.Text.Trim() },
                    { "version", App.Version},
                    { "lang", Settings.Language},
                    { "app", App.Name}
                });
                HttpResponseMessage response = await client.PostAsync(Settings.LoginUrl, content);
                // Any status other than 200 is reported with the timeout/Wi-Fi message, not the
                // real status.
                if (response.StatusCode != System.Net.HttpStatusCode.OK)
                {
                    throw new Exception(Resx.AppResources.timeoutWifi);
                }
                string result = await response.Content.ReadAsStringAsync();
                // An error reply starts with "KO". Substring(3) drops those two letters plus one
                // separator, so "KO:Bad password" shows "Bad password".
                if (result.StartsWith("KO"))
                {
                    throw new Exception(result.Substring(3));
                }
                LoginResponse loginResponse = JsonConvert.DeserializeObject<LoginResponse>(result);
                // Stato 2 sends the user to the password-change page with the untrimmed username,
                // and credentials are not saved on this path.
                if (loginResponse.Stato == 2)
                {
                    await Navigation.PushAsync(new CambiaPassword(username.Text));
                    return;
                }
                else
                {
                    // Credentials are stored only after a normal login, and ContentPage_Appearing
                    // puts them back into the fields.
                    Settings.Username = username.Text.Trim();
                    Settings.Password = password.Text.Trim();
                    Termostato[] lTermostati = loginResponse.Termostati;
                    //Subscribe topics
                    if (Settings.NotificationEnabled)
                    {
                        // Clears all topics first, so only the thermostats from this reply stay
                        // subscribed. For example, serial A1 with language it gives topic "A1-it".
                        CrossFirebasePushNotification.Current.UnsubscribeAll();
                        foreach (Termostato termostato in lTermostati)
                        {
                            CrossFirebasePushNotification.Current.Subscribe(termostato.Seriale + "-" + Settings.Language);
                        }
                    }
                    // With no thermostats the user goes to add or import one, after any topics
                    // have already been cleared.
                    if (lTermostati.Length == 0)
                    {
                        await Navigation.PushAsync(new AggiungiImportaTermostato());
                        return;
                    }
                    else
                    {
                        GestioneTermostato gestioneTermostato = GestioneTermostato.NewInstance();
                        gestioneTermostato.Termostati = new System.Collections.ObjectModel.ObservableCollection<Termostato>(lTermostati);
                        gestioneTermostato.AdvancedUser = Utils.IsAdvancedUser();
                        if (!string.IsNullOrEmpty(Settings.TermostatoCorrente))
                        {
                            bool termFound = false;
                            // Matches on the serial saved in Settings.TermostatoCorrente and stops
                            // at the first match.
                            for (int i = 0; i < gestioneTermostato.Termostati.Count && !termFound; i++)
                            {
                                if (gestioneTermostato.Termostati[i].Seriale.Equals(Settings.TermostatoCorrente))
                                {
                                    gestioneTermostato.Termostato = gestioneTermostato.Termostati[i];
                                    termFound = true;
                                }
                            }
                        }
                        // If the saved serial is missing or not found, the first thermostat is
                        // selected. This branch always has at least one.
                        if (gestioneTermostato.Termostato == null && gestioneTermostato.Termostati.Count > 0)
                        {
                            gestioneTermostato.Termostato = gestioneTermostato.Termostati[0];
                        }
                        await Navigation.PushAsync(gestioneTermostato);
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                // Network exceptions from PostAsync and JSON errors also end here, so their raw
                // message is shown.
                await DisplayAlert(Resx.AppResources.error_msg, ex.Message, Resx.AppResources.close_msg);
            }
        }

        async void ForgotPassword_Clicked(object sender, EventArgs e)
        {
            // The reset runs only if the user answers yes to the confirmation.
            if (await DisplayAlert(Resx.AppResources.loginCS_confirm_reset_title, Resx.AppResources.loginCS_confirm_reset, Resx.AppResources.yes_msg, Resx.AppResources.no_msg))
            {
                try
                {
                    // The reset needs the email typed in the username field.
                    if (String.IsNullOrWhiteSpace(username.Text))
                    {
                        throw new Exception(Resx.AppResources.loginCS_noMail);
                    }
                    var content = new FormUrlEncodedContent(new Dictionary<string, string> {
                        { "email", username.Text.Trim() },
                        { "version", App.Version},
                        { "lang", Settings.Language},
                        { "app", App.Name}
                    });
                    HttpResponseMessage response = await client.PostAsync(Settings.ResetPasswordUrl, content);
                    if (response.StatusCode != System.Net.HttpStatusCode.OK)
                    {
                        throw new Exception(Resx.AppResources.timeoutWifi);
                    }
                    string result = await response.Content.ReadAsStringAsync();
                    if (result.StartsWith("KO"))
                    {
                        // This uses the same "KO" prefix rule as sign-in.
                        throw new Exception(result.Substring(3));
                    }
                    await DisplayAlert(Resx.AppResources.info_msg, Resx.AppResources.loginCS_mailPwd, Resx.AppResources.close_msg);
                }
                catch (Exception ex)
                {
                    await DisplayAlert(Resx.AppResources.error_msg, ex.Message, Resx.AppResources.close_msg);
                }
            }
        }

        private async void demomode_Clicked(object sender, EventArgs e)
        {
            Utils.PreventMultiClick(sender as Button);
            // Demo mode skips the network and credentials, and always opens as a non-advanced
            // user.
            GestioneTermostato gestioneTermostato = GestioneTermostato.NewDemoInstance();
            gestioneTermostato.AdvancedUser = false;
            await Navigation.PushAsync(gestioneTermostato);
        }

        private async void ContentPage_Appearing(object sender, EventArgs e)
        {
            // Stores this page's iOS safe-area insets in App.safeAreaInsets each time the page
            // appears.
            App.safeAreaInsets = Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SafeAreaInsets(this.On<Xamarin.Forms.PlatformConfiguration.iOS>());
            username.Text = Settings.Username;
            password.Text = Settings.Password;
            // Only on Android, asks the platform service to check or request notification
            // permission.
            if (Device.RuntimePlatform.Equals("Android"))
            {
                await DependencyService.Get<IPostNotificationPermissionService>().CheckAndRequestPermissions();
            }
        }
    }
}
