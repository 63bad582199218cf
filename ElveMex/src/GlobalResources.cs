using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Plugin.FirebasePushNotification;
using Rollbar;
using Xamarin.CommunityToolkit.Helpers;

namespace ElveMex.Global
{
    /// <summary>
    /// App-wide values that pages bind to: language, hours format, temperature unit, comfort
    /// temperature, notifications and the week shown by the program pages.
    /// </summary>
    public class GlobalResources : INotifyPropertyChanged
    {
        public static GlobalResources Current { get; } = new GlobalResources();

        public event PropertyChangedEventHandler PropertyChanged;

        void OnPropertyChanged([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        GlobalResources()
        {
            LocalizationResourceManager.Current.PropertyChanged += (s, a) =>
            {
                OnPropertyChanged(nameof(IsArabic));
                OnPropertyChanged(nameof(Week));
            };
        }

        /// <summary>
        /// Picking a language changes the texts at once and is kept for the next start.
        /// </summary>
        public CultureInfo Lang
        {
            get => LocalizationResourceManager.Current.CurrentCulture;
            set
            {
                // Raised even for the language already in use, so that a new page's picker shows it.
                if (value == null)
                    return;
                Settings.Language = value.TwoLetterISOLanguageName;
                LocalizationResourceManager.Current.CurrentCulture = value;
                OnPropertyChanged();
            }
        }

        public bool? IsArabic => LocalizationResourceManager.Current.CurrentCulture?.TwoLetterISOLanguageName == "ar";

        /// <summary>
        /// 0 for 12 hours, 1 for 24 hours.
        /// </summary>
        public int HoursFormat
        {
            get => Settings.HoursFormat;
            set
            {
                Settings.HoursFormat = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(timeRangeVisible));
            }
        }

        /// <summary>
        /// MeasureUnit.Celsius or MeasureUnit.Fahrenheit. The comfort temperature shown follows it.
        /// </summary>
        public int MeasureUnit
        {
            get => Settings.MeasureUnit.Equals("F") ? ElveMex.MeasureUnit.Fahrenheit : ElveMex.MeasureUnit.Celsius;
            set
            {
                if (value == MeasureUnit)
                    return;
                Settings.MeasureUnit = value == ElveMex.MeasureUnit.Fahrenheit ? "F" : "C";
                TComfort = value == ElveMex.MeasureUnit.Fahrenheit ? TComfort.FromCelsiusToFahrenheit() : Utils.FromFahrenheitToCelsius(TComfort);
                OnPropertyChanged();
                OnPropertyChanged(nameof(MeasureUnitValue));
            }
        }

        public string MeasureUnitValue => MeasureUnit == ElveMex.MeasureUnit.Fahrenheit ? "F" : "C";

        double _tComfort = Settings.MeasureUnit.Equals("F") ? Settings.TComfort.FromCelsiusToFahrenheit() : Settings.TComfort;
        /// <summary>
        /// Comfort temperature in the unit shown.
        /// </summary>
        public double TComfort
        {
            get => _tComfort;
            set
            {
                if (_tComfort != value)
                {
                    _tComfort = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// 0 when notifications are on, 1 when off: the index of yes and no in the settings page.
        /// Off drops the push topics at once; on is applied by the next sign-in.
        /// </summary>
        public int NotificationEnabled
        {
            get => Settings.NotificationEnabled ? 0 : 1;
            set
            {
                Settings.NotificationEnabled = value == 0;
                if (value != 0)
                    CrossFirebasePushNotification.Current.UnsubscribeAll();
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Day names from Monday, as DayPrg_0 to DayPrg_6 of a program.
        /// </summary>
        public ObservableCollection<string> Week => new ObservableCollection<string>(new List<string>
        {
            Resx.AppResources.Lun_msg, Resx.AppResources.Mar_msg, Resx.AppResources.Mer_msg, Resx.AppResources.Gio_msg,
            Resx.AppResources.Ven_msg, Resx.AppResources.Sab_msg, Resx.AppResources.Dom_msg
        });

        int? _dayIndex;
        public int? DayIndex
        {
            get => _dayIndex;
            set
            {
                _dayIndex = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Set by the app's resource of the same name.
        /// </summary>
        public bool ProgLegendVisible => (bool)Xamarin.Forms.Application.Current.Resources[nameof(ProgLegendVisible)];

        /// <summary>
        /// The AM/PM switch of the program page shows only in 12-hour format.
        /// </summary>
        public bool timeRangeVisible => HoursFormat == 0;

        public bool IsReloadingChartRequired { get; set; }

        /// <summary>
        /// Reads the current heater's comfort temperature from the server, or the demo heater's
        /// own. When the server can't be read, the last value read stays.
        /// </summary>
        public async Task LoadRemoteTComfort(HttpClient client)
        {
            int celsius = Settings.TComfortDemo;
            if (!"demo".Equals(Settings.TermostatoCorrente))
            {
                try
                {
                    var response = await client.PostAsync(Settings.GetTComfortUrl, TComfortForm(null));
                    string result = await response.Content.ReadAsStringAsync();
                    if (response.IsSuccessStatusCode && int.TryParse(result.Trim(), out int value))
                        Settings.TComfort = value;
                }
                catch (Exception ex)
                {
                    RollbarLocator.RollbarInstance.Error(ex);
                }
                celsius = Settings.TComfort;
            }
            TComfort = MeasureUnit == ElveMex.MeasureUnit.Fahrenheit ? celsius.FromCelsiusToFahrenheit() : celsius;
        }

        /// <summary>
        /// Takes a comfort temperature in the unit shown and saves it on the server in Celsius. It
        /// returns once the server has answered, and throws when the value was not saved.
        /// </summary>
        public void UpdateRemoteTComfort(HttpClient client, int tcomfort)
        {
            TComfort = tcomfort;
            int celsius = (int)Utils.ForceCelsiusValue(tcomfort);
            var response = client.PostAsync(Settings.SetTComfortUrl, TComfortForm(celsius.ToString())).GetAwaiter().GetResult();
            string result = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
            if (!response.IsSuccessStatusCode || result.StartsWith("KO"))
                throw new Exception(result.Length > 3 ? result.Substring(3) : Resx.AppResources.timeoutWifi);
            Settings.TComfort = celsius;
        }

        static FormUrlEncodedContent TComfortForm(string tcomfort)
        {
            var values = new Dictionary<string, string>
            {
                { "email", Settings.Username },
                { "password", Settings.Password },
                { "seriale", Settings.TermostatoCorrente },
                { "lang", Settings.Language },
                { "app", App.Name }
            };
            if (tcomfort != null)
                values.Add("tcomfort", tcomfort);
            return new FormUrlEncodedContent(values);
        }
    }
}
