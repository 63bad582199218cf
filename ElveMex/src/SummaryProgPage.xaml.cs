/*
 * Shows a thermostat's weekly program as seven bar charts and lets the user save it back to the
 * device. The constructor reads the stored program for the current thermostat from the application
 * properties and turns each day into a map from slot index to a flag that marks the higher
 * temperature. Each time the page appears, the charts are rebuilt from that map. Touching a chart
 * opens ProgPage with the same map array. Saving encodes every slot back into two-digit
 * temperatures, with a start offset in minutes, and sends them through GestioneTermostato.
 */
using Teltarel.ZoneInfo;
using Microcharts;
using Microcharts.Forms;
using Newtonsoft.Json;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using ElveMex.Components.Custom;
using ElveMex.Global;
using ElveMex.Resx;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElveMex
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SummaryProgPage : ContentPage
    {
        int desiredTemp;
        private GestioneTermostato gestioneTermostato;
        private ObservableCollection<Chart> _charts;
        /// <summary>
        /// Created on first read so bindings never see null; the change notification fires only
        /// when a different collection instance is assigned.
        /// </summary>
        public ObservableCollection<Chart> Charts
        {
            get
            {
                if (_charts == null)
                {
                    _charts = new ObservableCollection<Chart>();
                }
                return _charts;
            }
            set
            {
                if (value != _charts)
                {
                    _charts = value;
                    OnPropertyChanged("Charts");
                }
            }
        }
        /// <summary>
        /// One dictionary per weekday, indices 0 to 6, keyed by slot index; true means the slot
        /// uses the desired temperature.
        /// </summary>
        Dictionary<int, bool>[] prg = new Dictionary<int, bool>[7];

        public SummaryProgPage(int desiredTemp)
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            bool isDemo = Settings.TermostatoCorrente.Equals("demo");
            this.desiredTemp = desiredTemp;
            gestioneTermostato = isDemo ? GestioneTermostato.GetDemoInstance() : GestioneTermostato.GetInstance();

            // The program is stored as JSON under the current thermostat's id plus "_prg"; a new
            // Prog is used when no entry exists.
            Prog progCurrent = Application.Current.Properties.ContainsKey(Settings.TermostatoCorrente + "_prg")
                ? JsonConvert.DeserializeObject<Prog>((string)Application.Current.Properties[Settings.TermostatoCorrente + "_prg"])
                : new Prog();

            int max = progCurrent.GetMax();
            int min = progCurrent.GetMin();

            for (int i = 0; i < 7; i++)
            {
                prg[i] = new Dictionary<int, bool>();
                List<string> prgTemp = progCurrent.GetDay(i).Split(2);
                for (int j = 0; j < prgTemp.Count; j++)
                {
                    // With distinct max and min, a slot is true only if it equals max (max 20, min
                    // 18: "20" gives true, "18" false). If every slot is equal, all flags copy
                    // whether max exceeds TComfort.
                    prg[i][j] = max != min ? int.Parse(prgTemp[j]) == max : max > Settings.TComfort;
                }
            }
            BindingContext = this;
        }

        async private void ChartView_Touch(object sender, SKTouchEventArgs e)
        {
            var chart = ((ChartView)sender).Chart as TMWChartV3;
            // The same prg array instance is passed, along with the touched chart's day index.
            await Navigation.PushAsync(new ProgPage(desiredTemp, prg, chart.Index));
        }

        async private void ImpostazioniBtn_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new SettingsPage(true));
            page.CloseMenu();
        }

        private void ContentPage_Appearing(object sender, EventArgs e)
        {
            Prog progCurrent = Application.Current.Properties.ContainsKey(Settings.TermostatoCorrente + "_prg")
                ? JsonConvert.DeserializeObject<Prog>((string)Application.Current.Properties[Settings.TermostatoCorrente + "_prg"])
                : new Prog();

            ObservableCollection<Chart> temp = new ObservableCollection<Chart>();
            for (int i = 0; i < 7; i++)
            {
                List<ChartEntry> entries = new List<ChartEntry>();
                for (int j = 0; j < prg[i].Count; j++)
                {
                    // Each slot is a bar of equal height; only its color carries the value, Accent
                    // for desired-temperature slots and white otherwise.
                    ChartEntry entry = new ChartEntry(1)
                    {
                        Label = j.ToString(),
                        Color = prg[i][j]
                            ? SKColor.Parse(((Color)Application.Current.Resources["Accent"]).ToHex())
                            : SKColors.White,
                    };
                    entries.Add(entry);
                }
                // A closing entry labelled "24" is added after the slots, with no color set.
                entries.Add(new ChartEntry(1) { Label = "24" });

                var chart = new TMWChartV3(true, "0")
                {
                    Index = i,
                    Entries = entries,
                    Margin = 5,
                    LabelOrientation = Orientation.Vertical,
                    BarAreaAlpha = 0,
                    BackgroundColor = SKColors.Transparent,
                    LabelTextSize = 10 * (float)DeviceDisplay.MainDisplayInfo.Density
                };

                temp.Add(chart);
            }
            // Replacing the whole collection, rather than editing it, is what triggers the Charts
            // property notification.
            this.Charts = temp;
        }

        async private void Save_Clicked(object sender, EventArgs e)
        {
            // Previene il doppio clic
            Utils.PreventMultiClick(sender as Button);
            if (!await DisplayAlert(AppResources.confirm_msg, AppResources.progPageCS_save, AppResources.yes_msg, AppResources.no_msg))
            {
                return;
            }

            string[] temp = new string[7];
            for (int i = 0; i < prg.Length; i++)
            {
                temp[i] = "";
                for (int j = 0; j < prg[i].Count; j++)
                {
                    // True slots become desiredTemp and false ones the comfort value in Celsius,
                    // each padded to two digits, so 5 is written as "05".
                    temp[i] += prg[i][j] ? desiredTemp.ToString("00") : Utils.ForceCelsiusValue(GlobalResources.Current.TComfort).ToString("00");
                }
            }

            // An empty country is passed when no status info is available yet.
            DateTime now = Utils.GetLocalNow(gestioneTermostato.StatusInfo != null ? gestioneTermostato.StatusInfo.Country : "");

            // Minutes since Monday 00:00, since DayOfWeek counts Sunday as 0: Wednesday 14:30
            // gives (3+6)%7=2, so 2*1440+14*60+30 = 3750.
            int offset = ((int)now.DayOfWeek + 6) % 7 * 1440 + now.Hour * 60 + now.Minute;

            Prog progTemp = new Prog(temp, offset);

            try
            {
                await gestioneTermostato.SetupProg(progTemp, desiredTemp);
                // The page is closed only after SetupProg completes without throwing, and the
                // navigation is dispatched to the main thread.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await Navigation.PopAsync();
                });
            }
            catch (Exception ex)
            {
                // On failure the page stays open and the user gets an error alert.
                Console.WriteLine("Errore durante il setup della programmazione: " + ex.Message);
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlert(AppResources.error_msg, AppResources.Prog_error, AppResources.close_msg);
                });
            }
        }

        async private void Exit_Clicked(object sender, EventArgs e)
        {
            // Previene il doppio clic
            Utils.PreventMultiClick(sender as Button);
            // Leaves without saving, and only after the user confirms.
            if (!await DisplayAlert(AppResources.confirm_msg, AppResources.progPageCS_exit, AppResources.yes_msg, AppResources.no_msg))
            {
                return;
            }

            await Navigation.PopAsync();
        }
    }
}
