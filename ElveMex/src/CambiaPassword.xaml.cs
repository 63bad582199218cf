/*
 * A page for changing the password: it checks the username, current password and new password
 * fields, then posts them as form data with the app version, language and name. On success it
 * stores the new password and leaves the page. Every failure is thrown as an exception: an empty
 * field, a mismatch, a non-OK status or a "KO" reply. A single catch block then shows its message
 * as an alert.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using Xamarin.Forms;

namespace ElveMex
{
    public partial class CambiaPassword : ContentPage
    {
        /// <summary>
        /// One static client is shared by every instance of this page, so each request reuses it.
        /// </summary>
        static readonly HttpClient client = new HttpClient();

        public CambiaPassword(String username)
        {
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);

            // The username field starts filled with the value passed in.
            this.username.Text = username;
        }

        async void ImpostazioniBtn_Clicked(object sender, System.EventArgs e)
        {
            await Navigation.PushAsync(new SettingsPage(false));
            page.CloseMenu();
        }

        async void ChangePasswordBtn_Clicked(object sender, System.EventArgs e)
        {
            Utils.PreventMultiClick(sender as Button);
            try
            {
                // The confirmation field is not checked for blanks here, because the next check
                // requires it to equal the non-blank new password.
                if (String.IsNullOrWhiteSpace(username.Text) || String.IsNullOrWhiteSpace(password.Text) || String.IsNullOrWhiteSpace(nuovaPassword.Text))
                {
                    throw new Exception(Resx.AppResources.loginCS_noCred);
                }
                if (!nuovaPassword.Text.Equals(confermaPassword.Text))
                {
                    throw new Exception(Resx.AppResources.loginCS_diffPwd);
                }

                // Values are trimmed only in the request; the equality check above and the stored
                // password use the untrimmed text.
                var content = new FormUrlEncodedContent(new[]
                {
                    new KeyValuePair<string, string>("email", username.Text.Trim()),
                    new KeyValuePair<string, string>("password", password.Text.Trim()),
                    new KeyValuePair<string, string>("nuova_password", nuovaPassword.Text.Trim()),
                    new KeyValuePair<string, string>("version", App.Version),
                    new KeyValuePair<string, string>("lang", Settings.Language),
                    new KeyValuePair<string, string>("app", App.Name)
                });
                var response = await client.PostAsync(Settings.ChangePasswordUrl, content);
                // Any status other than 200 means the server did not take the change.
                if (response.StatusCode != System.Net.HttpStatusCode.OK)
                {
                    throw new Exception(Resx.AppResources.timeoutWifi);
                }

                string responseString = await response.Content.ReadAsStringAsync();
                // A reply starting with "KO" means the server refused; everything after its first
                // three characters is shown as the error text, or the no-answer message if there is none.
                if (responseString.StartsWith("KO"))
                {
                    // For example, "KO:bad" has length 6, so the alert shows "bad".
                    throw new Exception(responseString.Length > 3 ? responseString.Substring(3) : Resx.AppResources.timeoutWifi);
                }

                await DisplayAlert(Resx.AppResources.info_msg, Resx.AppResources.loginCS_changeOK, Resx.AppResources.close_msg);
                // The password is stored only after the server accepted it and the alert was
                // dismissed.
                Settings.Password = nuovaPassword.Text;

                await Navigation.PopAsync();
            }
            catch (Exception ex)
            {
                // Network exceptions thrown by the post also end up here.
                await DisplayAlert(Resx.AppResources.error_msg, ex.Message, Resx.AppResources.close_msg);
            }
        }
    }
}
