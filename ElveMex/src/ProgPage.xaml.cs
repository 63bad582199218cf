/*
 * Shows one day's hourly on/off schedule out of a week of schedules, lets the user copy that day
 * onto other chosen days, and sets which span of hours the calendar shows. The constructor keeps
 * the caller's week array itself rather than a copy, stores the day in
 * GlobalResources.Current.DayIndex, and builds a checkbox row for every other weekday. Copy clears
 * those checkboxes and opens the popup. OK then overwrites each checked day's dictionary in place,
 * so the caller's data changes too.
 */
using Rollbar;
using System;
using System.Collections.Generic;
using System.Linq;
using ElveMex.Global;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElveMex
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProgPage : ContentPage
    {
        int desiredTemp;
        /// <summary>
        /// This seven-slot array is replaced by the caller's array in the constructor.
        /// </summary>
        Dictionary<int, bool>[] prg = new Dictionary<int, bool>[7];
        Dictionary<int, CheckBox> checkboxMap = new Dictionary<int, CheckBox>();

        int _switchMargin = -1;
        public int SwitchMargin { 
            get {
                // -1 marks "not computed yet", so the ratio is read only once. For example, a
                // 2340×1080 display gives about 2.17, which is above 2, so the margin is 50; a
                // ratio of 2 or less gives 30.
                if (_switchMargin == -1)
                {
                    double ratio = DeviceDisplay.MainDisplayInfo.Height / DeviceDisplay.MainDisplayInfo.Width;
                    _switchMargin = ratio > 2 ? 50 : 30;
                }
                return _switchMargin;
            } 
        }

        public ProgPage(int desiredTemp, Dictionary<int, bool>[] prg, int day)
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            this.desiredTemp = desiredTemp;
            this.prg = prg;
            GlobalResources.Current.DayIndex = day;
            calendarView.Hours = prg[GlobalResources.Current.DayIndex.Value];
            // The checkbox rows start at row 1, so row 0 of pastegrid gets none of them.
            int cRow = 1;

            for(int i=0; i < GlobalResources.Current.Week.Count; i++)
            {
                // The shown day is skipped because it is the copy source. With seven days and day
                // 3, six rows are built, in rows 1 to 6.
                if(i != day)
                {
                    CheckBox checkBox = new CheckBox
                    {
                        VerticalOptions = LayoutOptions.Center
                    };
                    Grid.SetRow(checkBox, cRow);
                    Grid.SetColumn(checkBox, 0);
                    pastegrid.Children.Add(checkBox);
                    // The key is the weekday index, which PopupOk_Clicked uses to choose the
                    // target schedule.
                    checkboxMap.Add(i, checkBox);

                    Label label = new Label
                    {
                        VerticalOptions = LayoutOptions.Center
                    };
                    label.SetBinding(Label.TextProperty, new Binding("Week[" + i + "]", BindingMode.OneWay, source: GlobalResources.Current));
                    Grid.SetRow(label, cRow);
                    Grid.SetColumn(label, 1);
                    pastegrid.Children.Add(label);
                    cRow++;
                }
            }

            // Bindings on this page resolve against the page's own properties.
            this.BindingContext = this;
        }

        async void Back_Clicked(object sender, EventArgs e)
        {
            (sender as Button).PreventMultiClick();
            await Navigation.PopAsync();
        }

        void Copy_Clicked(object sender, EventArgs e)
        {
            (sender as Button).PreventMultiClick();
            foreach (var checkbox in checkboxMap.Values)
            {
                // The checkboxes are cleared on every open, so earlier choices are not carried
                // over.
                checkbox.IsChecked = false;
            }
            page.OpenPopup();
        }
        void PopupOk_Clicked(object sender, EventArgs e)
        {
            (sender as Button).PreventMultiClick();
            List<int> programsToBePasted = checkboxMap.Where(i => i.Value.IsChecked).Select(i => i.Key).ToList();
            foreach(var program in programsToBePasted)
            {
                // Every key from 0 to Count-1 of the source day is copied. The dictionary indexer
                // adds a key the target lacks and overwrites one it has.
                for(int i =0; i < prg[GlobalResources.Current.DayIndex.Value].Count; i++)
                {
                    prg[program][i] = prg[GlobalResources.Current.DayIndex.Value][i];
                }
            }
            page.ClosePopup();
        }
        void PopupCancel_Clicked(object sender, EventArgs e)
        {
            (sender as Button).PreventMultiClick();
            page.ClosePopup();
        }

        private void timeRange_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The half-day range is applied only while the picker is shown.
            if (timeRange.IsVisible)
            {
                if (timeRange.SelectedIndex == 0)
                    calendarView.Range = new Interval<int>(0, 12);
                else
                    calendarView.Range = new Interval<int>(12, 24);
            }
        }

        async void ImpostazioniBtn_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new SettingsPage(true));
            page.CloseMenu();
        }

        private void ContentPage_Appearing(object sender, EventArgs e)
        {
            // With HoursFormat 0, the picker chooses between the 0–12 and 12–24 halves. Any other
            // value shows all 24 hours.
            if (GlobalResources.Current.HoursFormat == 0)
            {
                if (timeRange.SelectedIndex == 0)
                    calendarView.Range = new Interval<int>(0, 12);
                else
                    calendarView.Range = new Interval<int>(12, 24);
            }
            else
            {
                calendarView.Range = new Interval<int>(0, 24);
            }
        }
    }
}
