/*
 * Shows a bar chart of consumption for the currently selected device, fetched from a stats service
 * and bound to this page's own properties. The mode picker and the previous and last buttons call
 * UpdateEntries, which posts the account, device and period to Settings.StatsUrl and stores the
 * parsed reply in the stats field. It then calls InvalidateChart, which turns stats into chart
 * entries, period labels and a total. The fetch and the redraw share power and rate values cached
 * in Application.Current.Properties under keys that begin with the device serial. The Appearing
 * handler sends the user to the tariff page when those values are missing.
 */
using ElveMex.Components.Custom;
using ElveMex.Global;
using ElveMex.Resx;
using Microcharts;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Xamarin.Essentials;
using Xamarin.Forms;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.CommunityToolkit.Extensions;
using Plugin.DeviceOrientation;
using System.Globalization;

namespace ElveMex
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Consumi : ContentPage, INotifyPropertyChanged
    {

        /// <summary>
        /// Static, so a single client is reused by every instance of the page for all stats
        /// requests.
        /// </summary>
        static readonly HttpClient client = new HttpClient();

        Chart _chart;
        /// <summary>
        /// Starts true so the first request asks for the latest period. The value is sent to the
        /// service as the "last" or "prev" prefix of the mode parameter.
        /// </summary>
        bool _isLast = true;
        string _last;
        string _prev;
        string _total;
        /// <summary>
        /// Each bindable setter below raises PropertyChanged only when the value really changes, so
        /// setting the same value does not refresh the bound views.
        /// </summary>
        public Chart Chart
        {
            set
            {
                if (value != _chart)
                {
                    _chart = value;
                    OnPropertyChanged();
                }
            }
            get => _chart;
        }

        public bool IsLast
        {
            set
            {
                if (value != _isLast)
                {
                    _isLast = value;
                    OnPropertyChanged();
                }
            }
            get => _isLast;
        }

        public string Last
        {
            set
            {
                if (value != _last)
                {
                    _last = value;
                    OnPropertyChanged();
                }
            }
            get => _last;
        }

        public string Prev
        {
            set
            {
                if (value != _prev)
                {
                    _prev = value;
                    OnPropertyChanged();
                }
            }
            get => _prev;
        }

        public string Total
        {
            set
            {
                if (value != _total)
                {
                    _total = value;
                    OnPropertyChanged();
                }
            }
            get => _total;
        }


        /// <summary>
        /// The Value strings are what the service expects after the last or prev prefix, and
        /// InvalidateChart compares against them to choose labels and margins.
        /// </summary>
        Mode[] _modes = new Mode[]
        {
            new Mode { Value = "day", Name = ElveMex.Resx.AppResources.giorno_msg },
            new Mode { Value = "month", Name = ElveMex.Resx.AppResources.mese_msg },
            new Mode { Value = "year", Name = ElveMex.Resx.AppResources.anno_msg }
        };
        public Mode[] Modes => _modes;

        Mode _mode;
        /// <summary>
        /// Picking a new mode resets IsLast to true, so switching between day, month and year
        /// always returns to the latest period.
        /// </summary>
        public Mode Mode
        {
            set
            {
                if (value != _mode)
                {
                    _mode = value;
                    IsLast = true;
                    OnPropertyChanged();
                }
            }
            get => _mode;
        }

        /// <summary>
        /// True while a fetch is in flight, so the Appearing handler does not redraw or redirect to
        /// the tariff page in the middle of a request.
        /// </summary>
        bool IsUpdating;
        /// <summary>
        /// Two checks must pass before any request is sent: the platform must report internet
        /// access, and Utils.CheckForInternetConnection must succeed. Each failure clears
        /// IsUpdating, shows its own alert and returns before the loading dialog is shown.
        /// </summary>
        private async Task UpdateEntries()
        {
            IsUpdating = true;
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                IsUpdating = false;
                await DisplayAlert(ElveMex.Resx.AppResources.error_msg, ElveMex.Resx.AppResources.internet_msg, ElveMex.Resx.AppResources.close_msg);
                return;
            }

            if (!Utils.CheckForInternetConnection())
            {
                IsUpdating = false;
                await DisplayAlert(ElveMex.Resx.AppResources.error_msg, ElveMex.Resx.AppResources.timeoutWifi, ElveMex.Resx.AppResources.close_msg);
                return;
            }

            //SERVICE CALL
            var content = new FormUrlEncodedContent(new[]
                {
                new KeyValuePair<string, string>("email", Settings.Username),
                new KeyValuePair<string, string>("password", Settings.Password),
                new KeyValuePair<string, string>("seriale", Settings.TermostatoCorrente),
                new KeyValuePair<string, string>("mode", (this.IsLast ? "last" : "prev") + this.Mode.Value),
                new KeyValuePair<string, string>("version", App.Version),
                new KeyValuePair<string, string>("lang", Settings.Language),
                new KeyValuePair<string, string>("app", App.Name),
            });

            UserDialogs.Instance.ShowLoading(ElveMex.Resx.AppResources.loading_msg);
            try
            {
                var response = await client.PostAsync(Settings.StatsUrl, content);
                // Any status other than 200 is reported with the same message as a timeout.
                if (response.StatusCode != System.Net.HttpStatusCode.OK)
                    throw new Exception(ElveMex.Resx.AppResources.timeoutWifi);

                var responseString = await response.Content.ReadAsStringAsync();
                // An error body starts with "KO", and the user message is taken from the fourth
                // character on, so a one-character separator after "KO" is dropped.
                if (responseString.StartsWith("KO"))
                {
                    throw new Exception(responseString.Substring(3));
                }

                //STATS 
                stats = JsonConvert.DeserializeObject<StatsResponse>(responseString);
                // A missing or zero power means the chart cannot be scaled. Zero is cached, so the
                // Appearing check keeps redirecting, and the user is sent to the tariff page
                // without drawing.
                if (!stats.power.HasValue || stats.power.Value == 0)
                {
                    IsUpdating = false;
                    UserDialogs.Instance.HideLoading();
                    // Power is stored as a boxed int, and the later (int) casts in this page
                    // depend on that type.
                    Application.Current.Properties[Settings.TermostatoCorrente + "_power"] = 0;
                    await DisplayAlert(ElveMex.Resx.AppResources.info_msg, ElveMex.Resx.AppResources.avviso_impostazione_potenza, ElveMex.Resx.AppResources.close_msg);
                    await Navigation.PushAsync(new ImpostaTariffe());
                    return;
                }
                else if (!Application.Current.Properties.ContainsKey(Settings.TermostatoCorrente + "_power") || (int)Application.Current.Properties[Settings.TermostatoCorrente + "_power"] != stats.power.Value)
                {
                    //Ridondo il setting del power x sicurezza
                    Application.Current.Properties[Settings.TermostatoCorrente + "_power"] = stats.power.Value;
                }

                // A missing rate only blocks the cost view (index 1). The energy view still draws
                // with no rate.
                if (string.IsNullOrEmpty(stats.rate) || stats.rate == "0")
                {
                    if (ValueTypes.SelectedIndex == 1)
                    {
                        IsUpdating = false;
                        UserDialogs.Instance.HideLoading();
                        // The rate is stored as a string, and both the "0" check and the
                        // float.Parse in InvalidateChart read it back as a string.
                        Application.Current.Properties[Settings.TermostatoCorrente + "_rate"] = "0";
                        await DisplayAlert(ElveMex.Resx.AppResources.info_msg, ElveMex.Resx.AppResources.avviso_impostazione_tariffa, ElveMex.Resx.AppResources.close_msg);
                        await Navigation.PushAsync(new ImpostaTariffe());
                        return;
                    }
                }
                else if (!Application.Current.Properties.ContainsKey(Settings.TermostatoCorrente + "_rate") || (string)Application.Current.Properties[Settings.TermostatoCorrente + "_rate"] != stats.rate)
                {
                    //Ridondo il setting della tariffa x sicurezza
                    Application.Current.Properties[Settings.TermostatoCorrente + "_rate"] = stats.rate;
                }

                // Reached only when power is valid and, for the cost view, a rate exists, so the
                // cached values the chart reads are in place.
                InvalidateChart();
            }
            catch (Exception ex)
            {
                await DisplayAlert(ElveMex.Resx.AppResources.error_msg, ex.Message, ElveMex.Resx.AppResources.close_msg);
                // Any failure in the request, the parsing or the checks closes this page after the
                // alert.
                await Navigation.PopAsync();
            }
            finally
            {
                // Runs on the early return paths as well, so the flag and the loading dialog are
                // cleared whatever way the method leaves.
                IsUpdating = false;
                UserDialogs.Instance.HideLoading();
            }
        }

        StatsResponse stats;
        /// <summary>
        /// Rebuilds the chart from the cached stats without a new request, so it can also be called
        /// after a change of value type or when a redraw is flagged. It does nothing until a fetch
        /// has succeeded.
        /// </summary>
        void InvalidateChart()
        {
            if (stats == null)
                return;

            if (!Settings.ConsumptionMsgViewed)
            {
                // Not awaited, so the one-time info alert shows while the chart is still being
                // built.
                this.DisplayAlert(ElveMex.Resx.AppResources.info_msg, ElveMex.Resx.AppResources.info_consumi, ElveMex.Resx.AppResources.close_msg);
                Settings.ConsumptionMsgViewed = true;
            }

            List<ChartEntry> ent = new List<ChartEntry>();
            if (this.Mode.Value.Equals("year"))
            {
                // The server's reference is the period that was requested. For a reference year N
                // with IsLast set, Last is N and Prev is N-1. With IsLast cleared, Last is N+1 and
                // Prev is N.
                Last = this.IsLast ? stats.reference : (int.Parse(stats.reference) + 1).ToString();
                Prev = this.IsLast ? (int.Parse(stats.reference) - 1).ToString() : stats.reference;
            }
            else if (this.Mode.Value.Equals("day"))
            {
                // Day mode shifts by one day the same way and formats both labels as dd/MM/yyyy
                // with the invariant culture.
                DateTimeOffset x = DateTimeOffset.Parse(stats.reference);
                Last = (this.IsLast ? x : x.AddDays(1)).ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
                Prev = (this.IsLast ? x.AddDays(-1) : x).ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
            }
            else if (this.Mode.Value.Equals("month"))
            {
                // The month number is the second dash-separated part of the reference, for example
                // "2" from a value shaped like year-02-day.
                int month = int.Parse(stats.reference.Split('-')[1]);
                Last = this.IsLast ? Utils.GetMonthName(month) : Utils.GetMonthNameNext(month);
                Prev = this.IsLast ? Utils.GetMonthNamePrev(month) : Utils.GetMonthName(month);
            }

            var cmslist = stats.data;
            foreach (string key in cmslist.Keys)
            {

                Consumo dtl = cmslist[key];

                String x = "";
                if (this.Mode.Value.Equals("year"))
                {
                    // Year keys are month numbers shown as short names. Day keys keep only the
                    // part before the first colon, so "14:00" becomes "14". Month keys are used as
                    // they are.
                    x = Utils.GetMonthShortName(int.Parse(key));
                }
                else if (this.Mode.Value.Equals("day"))
                {
                    x = key.Split(':')[0];
                }
                else if (this.Mode.Value.Equals("month"))
                {
                    x = key;
                }

                float y = 0;
                if (this.ValueTypes.SelectedIndex == 0)
                {
                    // Index 0 sums f1 and f23. Index 1 also multiplies that sum by the cached
                    // rate, parsed with the invariant culture, so a dot is the decimal separator.
                    y = dtl.f1 + dtl.f23;
                }
                else
                {
                    y = (dtl.f1 + dtl.f23) * float.Parse((string)Application.Current.Properties[Settings.TermostatoCorrente + "_rate"], CultureInfo.InvariantCulture);
                }

                // Scales by power, then divides by 1000 and by 60. With f1 120, f23 60 and power
                // 2000, index 0 gives 180*2000/1000/60 = 6.00. With a rate of 0.25 it gives
                // 45*2000/1000/60 = 1.50.
                y = ((y * (int)Application.Current.Properties[Settings.TermostatoCorrente + "_power"]) / 1000f)/60f;

                var entry = new ChartEntry(y)
                {
                    Label = x,
                    ValueLabel = y.ToString("0.00"),
                    Color = SKColor.Parse(((Color)Application.Current.Resources["Accent"]).ToHex())
                    
                };

                ent.Add(entry);
            }

            // The cost view formats with two decimals and the energy view with one. The margin is
            // 35 for year, 10 for month and 15 for day. The label size is scaled by screen
            // density.
            Chart = new TMWChartV2(true, this.ValueTypes.SelectedIndex == 1 ? "0.00" : "0.0") { Entries = ent, Margin = (this.Mode.Value.Equals("year") ? 35 : (this.Mode.Value.Equals("month") ? 10 : 15)), LabelOrientation = Orientation.Horizontal, BarAreaAlpha = 0, BackgroundColor = SKColors.Transparent, LabelTextSize = 10 * (float)DeviceDisplay.MainDisplayInfo.Density };
            // The total adds up the scaled values of the entries, so it matches the bars shown.
            float total = ent.Sum(x => x.Value);
            Total = string.Format(ElveMex.Resx.AppResources.totale_msg, this.ValueTypes.SelectedIndex == 1 ? total.ToString("0.00") : total.ToString("0.0"));
        }

        public Consumi()
        {
            InitializeComponent();

            // The page binds to itself, so the XAML reads Chart, Modes, Mode, Last, Prev and Total
            // straight from these properties.
            BindingContext = this;
            this.Mode = Modes[0];

            NavigationPage.SetHasNavigationBar(this, false);
        }

        private async void ImpostaTariffeBtn_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new ImpostaTariffe());
            page.CloseMenu();
        }

        /// <summary>
        /// A new mode triggers a fresh request, because each mode needs different data from the
        /// service.
        /// </summary>
        private async void Modes_SelectedIndexChanged(object sender, EventArgs e)
        {
            await UpdateEntries();
        }

        /// <summary>
        /// Switching value type only redraws from cached stats. The cost view first requires a
        /// cached rate other than "0", and otherwise opens the tariff page without awaiting it.
        /// </summary>
        private void ValueTypes_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (this.ValueTypes.SelectedIndex == 1)
            {
                if (!Application.Current.Properties.ContainsKey(Settings.TermostatoCorrente + "_rate") || (string)Application.Current.Properties[Settings.TermostatoCorrente + "_rate"] == "0")
                {
                    this.DisplayAlert(ElveMex.Resx.AppResources.info_msg, ElveMex.Resx.AppResources.avviso_impostazione_tariffa, ElveMex.Resx.AppResources.close_msg);
                    Navigation.PushAsync(new ImpostaTariffe());
                    return;
                }
            }

            InvalidateChart();
        }

        /// <summary>
        /// Android is locked to landscape and other platforms to flipped portrait while this page
        /// is shown.
        /// </summary>
        private void ContentPage_Appearing(object sender, EventArgs e)
        {
            base.OnAppearing();
            CrossDeviceOrientation.Current.LockOrientation(Device.RuntimePlatform == "Android" ? Plugin.DeviceOrientation.Abstractions.DeviceOrientations.Landscape : Plugin.DeviceOrientation.Abstractions.DeviceOrientations.PortraitFlipped);

            
            Thickness insets = new Thickness();
            // In landscape the notch side is on the left, so the top safe-area inset is used as
            // left padding.
            insets.Left = App.safeAreaInsets.Top;
            insets.Top = 0; // top behave as notch in landscape mode, so we don't need this padding
            insets.Bottom = App.safeAreaInsets.Bottom;
            insets.Right = 0;
            page.SafeAreaInsets = insets;

            if (!IsUpdating)
            {
                // A redraw requested elsewhere through GlobalResources is done once here and then
                // cleared.
                if (GlobalResources.Current.IsReloadingChartRequired)
                {
                    this.InvalidateChart();
                    GlobalResources.Current.IsReloadingChartRequired = false;
                }

                // Each visit checks that a non-zero power is cached, and for the cost view a rate,
                // before the chart can be shown. The alert and the navigation are not awaited.
                if (!Application.Current.Properties.ContainsKey(Settings.TermostatoCorrente + "_power") || (int)Application.Current.Properties[Settings.TermostatoCorrente + "_power"] == 0)
                {
                    this.DisplayAlert(ElveMex.Resx.AppResources.info_msg, ElveMex.Resx.AppResources.avviso_impostazione_potenza, ElveMex.Resx.AppResources.close_msg);
                    Navigation.PushAsync(new ImpostaTariffe());
                    return;
                }
                else if (this.ValueTypes.SelectedIndex == 1)
                {
                    if (!Application.Current.Properties.ContainsKey(Settings.TermostatoCorrente + "_rate") || (string)Application.Current.Properties[Settings.TermostatoCorrente + "_rate"] == "0")
                    {
                        this.DisplayAlert(ElveMex.Resx.AppResources.info_msg, ElveMex.Resx.AppResources.avviso_impostazione_tariffa, ElveMex.Resx.AppResources.close_msg);
                        Navigation.PushAsync(new ImpostaTariffe());
                        return;
                    }
                }
            }


        }

        private void ContentPage_Disappearing(object sender, EventArgs e)
        {
            base.OnDisappearing();
            // Restores portrait orientation for the pages that follow.
            CrossDeviceOrientation.Current.LockOrientation(Plugin.DeviceOrientation.Abstractions.DeviceOrientations.Portrait);
        }

        private async void prevbtn_Clicked(object sender, EventArgs e)
        {
            // Setting the direction before the request means the mode parameter carries "prev" for
            // this fetch.
            this.IsLast = false;
            await this.UpdateEntries();
        }

        private async void lastbtn_Clicked(object sender, EventArgs e)
        {
            this.IsLast = true;
            await this.UpdateEntries();
        }
    }
}
