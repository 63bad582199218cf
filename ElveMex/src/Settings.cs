/*
 * Each setting is kept in Xamarin.Essentials Preferences under its property's own name, got
 * through nameof. A getter returns its default until a value has been set. Every read goes to
 * Preferences again, so a value set anywhere in the app is seen on the next read. Renaming a
 * property renames its key, so a value saved under the old name is no longer found and the default
 * comes back.
 */
using Xamarin.Essentials;

namespace ElveMex
{
    /// <summary>
    /// The app's settings, kept in Preferences. The server addresses are settings too, so that the
    /// app can be pointed at another server; every URL is built from ServerUrl.
    /// </summary>
    public static class Settings
    {
        public static string ServerUrl
        {
            // The type of the default picks the Preferences overload. A key written as a string
            // must be read as a string, and the int and bool settings below likewise.
            get => Preferences.Get(nameof(ServerUrl), "https://api.elvemex.example");
            set => Preferences.Set(nameof(ServerUrl), value);
        }

        /// <summary>
        /// These URLs are never stored. Each one is concatenated on every read, so a ServerUrl
        /// changed at run time applies to the next request built from it, with no restart.
        /// </summary>
        public static string LoginUrl => ServerUrl + "/login";
        public static string ResetPasswordUrl => ServerUrl + "/reset_password";
        public static string RegistraUrl => ServerUrl + "/registra";
        public static string ChangePasswordUrl => ServerUrl + "/change_password";
        public static string RimuoviAccountUrl => ServerUrl + "/rimuovi_account";
        public static string AssegnaTermostatoUrl => ServerUrl + "/assegna_termostato";
        public static string ImportaTermostatoUrl => ServerUrl + "/importa_termostato";
        public static string DissociaTermostatoUrl => ServerUrl + "/dissocia_termostato";
        public static string RinominaTermostatoUrl => ServerUrl + "/rinomina_termostato";
        public static string GetNotificationsUrl => ServerUrl + "/notifiche";
        public static string StatsUrl => ServerUrl + "/stats";
        public static string SetPowerUrl => ServerUrl + "/set_power";
        public static string SetRateUrl => ServerUrl + "/set_rate";
        public static string GetTComfortUrl => ServerUrl + "/get_tcomfort";
        public static string SetTComfortUrl => ServerUrl + "/set_tcomfort";
        /// <summary>
        /// Only this URL ends in a slash, so whatever is appended to it follows with no separator
        /// of its own: "abc.pdf" gives ServerUrl + "/pdf/abc.pdf".
        /// </summary>
        public static string PDFUrl => ServerUrl + "/pdf/";

        /// <summary>
        /// The MQTT broker is held apart from ServerUrl, so pointing the app at another server
        /// means setting AWSHost and AWSPort as well.
        /// </summary>
        public static string AWSHost
        {
            get => Preferences.Get(nameof(AWSHost), "mqtt.elvemex.example");
            set => Preferences.Set(nameof(AWSHost), value);
        }

        public static int AWSPort
        {
            // 8883 is the usual port for MQTT over TLS, which fits the client certificate settings
            // that follow.
            get => Preferences.Get(nameof(AWSPort), 8883);
            set => Preferences.Set(nameof(AWSPort), value);
        }

        /// <summary>
        /// The MQTT client certificate, a PFX in base64, and its password.
        /// </summary>
        public static string ClientCertificate
        {
            get => Preferences.Get(nameof(ClientCertificate), "");
            set => Preferences.Set(nameof(ClientCertificate), value);
        }

        public static string ClientCertificatePassword
        {
            // The password opens the PFX in ClientCertificate, so the two must be set together. A
            // certificate changed without its password can't be opened.
            get => Preferences.Get(nameof(ClientCertificatePassword), "");
            set => Preferences.Set(nameof(ClientCertificatePassword), value);
        }

        public static string Username
        {
            get => Preferences.Get(nameof(Username), "");
            set => Preferences.Set(nameof(Username), value);
        }

        public static string Password
        {
            get => Preferences.Get(nameof(Password), "");
            set => Preferences.Set(nameof(Password), value);
        }

        public static string Token
        {
            get => Preferences.Get(nameof(Token), "");
            set => Preferences.Set(nameof(Token), value);
        }

        public static string Language
        {
            get => Preferences.Get(nameof(Language), "");
            set => Preferences.Set(nameof(Language), value);
        }

        /// <summary>
        /// Serial of the heater shown on the heater page.
        /// </summary>
        public static string TermostatoCorrente
        {
            get => Preferences.Get(nameof(TermostatoCorrente), "");
            set => Preferences.Set(nameof(TermostatoCorrente), value);
        }

        public static bool NotificationEnabled
        {
            // Notifications are on until the user turns them off, since a key never written reads
            // as true.
            get => Preferences.Get(nameof(NotificationEnabled), true);
            set => Preferences.Set(nameof(NotificationEnabled), value);
        }

        public static bool ConsumptionMsgViewed
        {
            get => Preferences.Get(nameof(ConsumptionMsgViewed), false);
            set => Preferences.Set(nameof(ConsumptionMsgViewed), value);
        }

        /// <summary>
        /// 0 for 12 hours, 1 for 24 hours.
        /// </summary>
        public static int HoursFormat
        {
            // The default of 1 means a clock of 24 hours until the user picks 12.
            get => Preferences.Get(nameof(HoursFormat), 1);
            set => Preferences.Set(nameof(HoursFormat), value);
        }

        /// <summary>
        /// "C" or "F".
        /// </summary>
        public static string MeasureUnit
        {
            // Here the value is the text "C" or "F", while the MeasureUnit class holds the ints 0
            // and 1 of the settings page options. Inside this class the simple name MeasureUnit
            // means this property, so the class must be written ElveMex.MeasureUnit to be reached.
            get => Preferences.Get(nameof(MeasureUnit), "C");
            set => Preferences.Set(nameof(MeasureUnit), value);
        }

        /// <summary>
        /// Comfort temperature in °C: the last one read from the server, and the demo heater's own.
        /// </summary>
        public static int TComfort
        {
            // Both values stay in °C even when MeasureUnit is "F", so any display in Fahrenheit
            // converts them. The default of 40 is 104 °F (40 × 9 / 5 + 32).
            get => Preferences.Get(nameof(TComfort), 40);
            set => Preferences.Set(nameof(TComfort), value);
        }

        public static int TComfortDemo
        {
            // The demo heater keeps its own value apart from TComfort, so changing one leaves the
            // other as it was.
            get => Preferences.Get(nameof(TComfortDemo), 40);
            set => Preferences.Set(nameof(TComfortDemo), value);
        }

        // Advanced settings, in seconds.
        public static int TimeAfterWifiSetup
        {
            get => Preferences.Get(nameof(TimeAfterWifiSetup), 60);
            set => Preferences.Set(nameof(TimeAfterWifiSetup), value);
        }

        public static int CommandTimeout
        {
            get => Preferences.Get(nameof(CommandTimeout), 20);
            set => Preferences.Set(nameof(CommandTimeout), value);
        }

        public static int TimeBeforeProgReload
        {
            // All these are whole seconds: 300 here is five minutes, 60 for TimeAfterWifiSetup is
            // one minute, and 20 for CommandTimeout is twenty seconds.
            get => Preferences.Get(nameof(TimeBeforeProgReload), 300);
            set => Preferences.Set(nameof(TimeBeforeProgReload), value);
        }

        public static int TimeBeforeNextRefresh
        {
            get => Preferences.Get(nameof(TimeBeforeNextRefresh), 30);
            set => Preferences.Set(nameof(TimeBeforeNextRefresh), value);
        }

        public static bool DisableButtonsOnError
        {
            // Off by default, so the buttons stay usable after an error until this is turned on.
            get => Preferences.Get(nameof(DisableButtonsOnError), false);
            set => Preferences.Set(nameof(DisableButtonsOnError), value);
        }
    }
}
