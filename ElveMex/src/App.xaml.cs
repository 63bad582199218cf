/*
 * Starts the application: it records the version and a trimmed app name, wires Firebase push
 * events, sets the UI culture from the saved or device language, locks portrait and shows the
 * login page. Notifications that are received or opened and carry a "message" entry become a
 * Notifica object, which is shown on a pushed VisualizzaNotifica page. Token refreshes are saved
 * to Settings.Token.
 */
using System;
using System.Collections.Generic;
using Plugin.FirebasePushNotification;
using Xamarin.Forms;
using System.Globalization;
using Xamarin.CommunityToolkit.Helpers;
using ElveMex.Resx;
using System.Text.RegularExpressions;
using Microcharts.Forms;
using Microcharts;

using System.Linq;
using Xamarin.Essentials;
using Plugin.DeviceOrientation;
using Plugin.DeviceOrientation.Abstractions;
using MQTTnet;
using System.Diagnostics;
using Acr.UserDialogs;
using Newtonsoft.Json;

using Thickness = Xamarin.Forms.Thickness;

namespace ElveMex
{
    public partial class App : Application
    {
        // Languages that we are managing
        public static string[] managedLanguages = new string[] { "en", "it", "ar", "es", "el" };

        // App version and package name
        public static string Version { get; set; }
        /// <summary>
        /// The app name is lowercased, has its spaces removed and loses a leading "my". BLEAdapter
        /// sends it as the "app" field when a thermostat is registered.
        /// </summary>
        public static string Name { get; set; }

        // Setting for safeArea
        public static Thickness safeAreaInsets { get; set; }

        // Identifies this device, set by the platform's head
        public string UniqueDeviceID { get; set; }

        public App()
        {
            InitializeComponent();

            App.Version = AppInfo.VersionString;
            Regex reg = new Regex("^my");
            // Example: the name "My App" becomes "myapp" and then "app". The pattern is anchored,
            // so only a "my" at the very start is removed.
            App.Name = reg.Replace(AppInfo.Name.ToLower().Replace(" ", ""), "");// "myelvemex";

            ConfigurePushNotification();

            // App resource manager initialization
            LocalizationResourceManager.Current.Init(AppResources.ResourceManager);
            // The handler is attached before CurrentCulture is first set below. That first
            // assignment therefore also updates AppResources.Culture, and later language changes
            // keep both in step.
            LocalizationResourceManager.Current.PropertyChanged += (s, a) => AppResources.Culture = LocalizationResourceManager.Current.CurrentCulture;

            // Language initialization
            if (String.IsNullOrEmpty(Settings.Language))
            {
                // Default setting is based on the device language
                String language = managedLanguages.Contains(CultureInfo.CurrentUICulture.TwoLetterISOLanguageName) ? CultureInfo.CurrentUICulture.TwoLetterISOLanguageName : "en";
                // Only two-letter codes in managedLanguages are accepted. Example: device culture
                // it-IT gives "it", which is kept, while fr-FR gives "fr", which falls back to
                // "en". The choice is saved, so later launches take the else branch.
                LocalizationResourceManager.Current.CurrentCulture = new CultureInfo(language);
                Settings.Language = language;
            }
            else
            {
                LocalizationResourceManager.Current.CurrentCulture = new CultureInfo(Settings.Language);
            }

            CrossDeviceOrientation.Current.LockOrientation(DeviceOrientations.Portrait);

            // Initial page based on login user (if any)
            this.MainPage = new NavigationPage(Login.GetLoginInstance());
        }

        protected override void OnStart()
        {
        }

        protected override void OnSleep()
        {
        }

        protected override void OnResume()
        {
        }

        /// <summary>
        /// Looks for a "message" key in the payload. If several match, the last one wins, and a
        /// non-string value counts as absent. The string must be JSON for Notifica. Deserializing
        /// and pushing the page both run on the UI thread.
        /// </summary>
        private void OnNotification(IDictionary<string, object> Data)
        {
            String payload = null;
            foreach (KeyValuePair<string, object> pair in Data)
            {
                if (pair.Key.Equals("message"))
                {
                    payload = pair.Value as string;
                }
            }
            if (payload != null)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    Notifica notifica = JsonConvert.DeserializeObject<Notifica>(payload);
                    // Pushes onto the current main page's navigation, so the notification page
                    // appears on top of whatever is showing.
                    Application.Current.MainPage.Navigation.PushAsync(new VisualizzaNotifica(notifica));
                });
            }
        }

        /// <summary>
        /// Welcome to Firebase for Xamarin Push Notifications plugin!Please visit 
        /// https://github.com/rdavisau/Xamarin-FirebasePushNotifications for full documentation
        /// </summary>
        void ConfigurePushNotification()
        {
            // Handle token refresh event for App hosted firebase
            CrossFirebasePushNotification.Current.OnNotificationReceived += (s, p) =>
            {
                // Received and opened notifications share one path, so both open the notification
                // page.
                OnNotification(p.Data);
            };

            CrossFirebasePushNotification.Current.OnNotificationOpened += (s, p) =>
            {
                OnNotification(p.Data);
            };

            CrossFirebasePushNotification.Current.OnNotificationAction += (s, p) =>
            {
                System.Diagnostics.Debug.WriteLine("Action");

                // Actions are only written to debug output; nothing is shown to the user.
                if (!string.IsNullOrEmpty(p.Identifier))
                {
                    System.Diagnostics.Debug.WriteLine($"ActionId: {p.Identifier}");
                    foreach (var data in p.Data)
                    {
                        System.Diagnostics.Debug.WriteLine($"{data.Key} : {data.Value}");
                    }
                }
            };

            CrossFirebasePushNotification.Current.OnTokenRefresh += (s, p) =>
            {
                // Replaces any earlier stored token with the newest one.
                Settings.Token = p.Token;
                System.Diagnostics.Debug.WriteLine($"TOKEN : {p.Token}");
                Console.WriteLine(p.Token);
            };
        }
    }
}
