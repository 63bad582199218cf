/*
 * Registration page: it checks that the device is online, validates the entered email and
 * passwords, posts them with the consent checkbox states to Settings.RegistraUrl, and shows the
 * server's verdict. It also downloads a language-specific PDF and opens it in an external viewer.
 * Both network paths use one shared static HttpClient. Each path is guarded against re-entry by
 * its own boolean flag, which is set before the work and cleared in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Essentials;
using Xamarin.CommunityToolkit.Extensions;
using ElveMex.Resx;
using Acr.UserDialogs;

namespace ElveMex
{
    public partial class Registrazione : ContentPage
    {
        /// <summary>
        /// Set while a registration post is in flight, so repeated taps are ignored until the
        /// finally block clears it.
        /// </summary>
        bool isRegistering;
        /// <summary>
        /// Set while a PDF download is running; it is reset on every exit path of
        /// DownloadAndOpenFile.
        /// </summary>
        bool isTapped;
        /// <summary>
        /// Shared by every instance of the page, for both the registration post and the PDF
        /// download.
        /// </summary>
        private static readonly HttpClient client = new HttpClient();

        public Registrazione()
        {
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);
        }

        async void ImpostazioniBtn_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new SettingsPage(true));
            page.CloseMenu();
        }

        async void SignUpBtn_Clicked(object sender, EventArgs e)
        {
            // Returning here means a double tap sends only one request.
            if (isRegistering || SignUpBtn.IsDisabled)
                return;

            // Connectivity checks return before isRegistering is set, so no reset is needed on
            // these paths.
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                await DisplayAlert(AppResources.error_msg, AppResources.internet_msg, AppResources.close_msg);
                return;
            }

            if (!Utils.CheckForInternetConnection())
            {
                await DisplayAlert(AppResources.error_msg, AppResources.timeoutWifi, AppResources.close_msg);
                return;
            }


            isRegistering = true;

            try
            {
                // Validation failures are thrown so that the single catch shows their localized
                // message in an alert.
                if (string.IsNullOrWhiteSpace(username.Text) || string.IsNullOrWhiteSpace(password.Text) || string.IsNullOrWhiteSpace(conferma_password.Text))
                    throw new Exception(AppResources.fillAll_msg);

                // Passwords are compared after trimming, and the trimmed value is the one posted.
                if (!password.Text.Trim().Equals(conferma_password.Text.Trim()))
                    throw new Exception(AppResources.loginCS_diffPwd);

                // The checkbox states are sent as bool.ToString text, "True" or "False".
                var formContent = new FormUrlEncodedContent(new[]
                {
                    new KeyValuePair<string, string>("token", Settings.Token),
                    new KeyValuePair<string, string>("email", username.Text.Trim()),
                    new KeyValuePair<string, string>("password", password.Text.Trim()),
                    new KeyValuePair<string, string>("version", App.Version),
                    new KeyValuePair<string, string>("lang", Settings.Language),
                    new KeyValuePair<string, string>("c1", c1.IsChecked.ToString()),
                    new KeyValuePair<string, string>("c2", c2.IsChecked.ToString()),
                    new KeyValuePair<string, string>("c3", c3.IsChecked.ToString()),
                    new KeyValuePair<string, string>("app", App.Name), });

                var response = await client.PostAsync(Settings.RegistraUrl, formContent);

                // Any status other than 200 is reported with the timeout message, not the server's
                // text.
                if (response.StatusCode != System.Net.HttpStatusCode.OK)
                    throw new Exception(AppResources.timeoutWifi);

                var responseText = await response.Content.ReadAsStringAsync();

                // A reply starting with "KO" means failure. Substring(3) skips "KO" and one
                // separator character, so "KO:Email in use" shows "Email in use".
                if (responseText.StartsWith("KO"))
                {
                    throw new Exception(responseText.Substring(3));
                }

                await DisplayAlert(AppResources.info_msg, AppResources.registrazioneCS_regOK, AppResources.close_msg);
                // On success the stack is popped back to its root page.
                await Navigation.PopToRootAsync();
            }
            catch (Exception ex)
            {
                await DisplayAlert(AppResources.error_msg, ex.Message, AppResources.close_msg);
            }
            finally
            {
                isRegistering = false;
            }
        }

        async Task DownloadAndOpenFile(string fileName)
        {
            if (!isTapped)
            {
                isTapped = true;

                // Each early return clears isTapped first, so the link can be tapped again.
                if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                {
                    isTapped = false;
                    await DisplayAlert(AppResources.error_msg, AppResources.internet_msg, AppResources.close_msg);
                    return;
                }

                if (!Utils.CheckForInternetConnection())
                {
                    isTapped = false;
                    await DisplayAlert(AppResources.error_msg, AppResources.timeoutWifi, AppResources.close_msg);
                    return;
                }


                UserDialogs.Instance.ShowLoading(AppResources.loading_msg);

                try
                {
                    // For fileName "PrivacyNotice" and language "it", the request goes to PDFUrl +
                    // "it/PrivacyNotice-" + App.Name + ".pdf".
                    byte[] content = await client.GetByteArrayAsync(Settings.PDFUrl + Settings.Language + "/" + fileName + "-" + App.Name + ".pdf");
                    // Saved as "PrivacyNotice_it.pdf" in local app data, overwriting any earlier
                    // copy.
                    string localPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), fileName + "_" + Settings.Language + ".pdf");
                    File.WriteAllBytes(localPath, content);
                    await Launcher.OpenAsync(new OpenFileRequest { File = new ReadOnlyFile(localPath) });
                }
                catch (Exception)
                {
                    // A failure in the download, the file write or the open is shown as the same
                    // timeout message.
                    await DisplayAlert(AppResources.error_msg, AppResources.timeoutWifi, AppResources.close_msg);
                }
                finally
                {
                    // The loading overlay is hidden and the guard cleared whether or not the
                    // download succeeded.
                    UserDialogs.Instance.HideLoading();
                    isTapped = false;
                }
            }
        }

        private async void TermsAndConditions_Tapped(object sender, EventArgs e)
        {
            // Both link handlers differ only in the base file name they pass.
            await DownloadAndOpenFile("TermsAndConditions");
        }

        private async void PrivacyNotice_Tapped(object sender, EventArgs e)
        {
            await DownloadAndOpenFile("PrivacyNotice");
        }

    }
}
