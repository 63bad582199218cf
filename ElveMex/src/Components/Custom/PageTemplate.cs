/*
 * A reusable page frame that lays out a title bar, body, slide-in menu, popup and bottom toast,
 * with content supplied through the Body, Menu and Popup properties. Layout is recomputed from the
 * safe-area insets and screen aspect ratio at construction, on every size allocation and whenever
 * SafeAreaInsets changes. Opening the menu or popup attaches one shared tap recognizer to the
 * whole view, and a tap closes only the menu. A toast is measured, slid into view and, unless
 * Settings.DisableButtonsOnError is set, hidden by a one-shot timer.
 */
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElveMex.Components.Custom
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PageTemplate : ContentView
    {
        /// <summary>
        /// Created once by the TapGestureRecognizer property, so the Contains, Add and Remove calls
        /// elsewhere all see the same instance.
        /// </summary>
        private TapGestureRecognizer _tapGestureRecognizer;
        /// <summary>
        /// Holds the newest toast's timer so that the next DisplayToast can stop it.
        /// </summary>
        private System.Timers.Timer _toastTimer;

        public PageTemplate()
        {
            InitializeComponent();
            // Runs before any size is allocated, so it uses the default insets taken from
            // App.safeAreaInsets.
            RefreshLayout();
        }

        public bool IsToastVisible()
        {
            return ToastContent.IsVisible;
        }

        public void HideToast()
        {
            ToastMessage.Text = "";
            ToastContent.IsVisible = false;
        }

        public void DisplayToast(string mes, int seconds = 6)
        {
            // Ensures exactly one trailing newline, which is removed again when there is a bottom
            // inset: "Saved" becomes "Saved\n", but with a bottom inset of 34 it ends as "Saved",
            // and "Saved\n" also ends as "Saved".
            var message = mes.EndsWith("\n") ? mes : mes + "\n";

            if (SafeAreaInsets.Bottom > 0)
            {
                message = message.Remove(message.Length - 1);
            }

            // Create a measurer from the DependencyService and get the needed information for the label
            var measurer = DependencyService.Get<ITextMeter>();
            var displayInfo = Xamarin.Essentials.DeviceDisplay.MainDisplayInfo;
            // Measures the text at font size 15 in the resource font, with 16 taken off the
            // display width, and then adds the bottom inset so the toast clears the safe area.
            var toastHeight = measurer.MeasureTextSize(message, displayInfo.Width - 16, 15, Application.Current.Resources["DefaultFontName"].ToString())
                + SafeAreaInsets.Bottom;

            ToastMessage.Text = message;
            ToastContent.IsVisible = true;
            Task.Factory.StartNew(() =>
            {
                // Shifts the toast down by its height less the measured height, leaving only the
                // measured part showing: a height of 300 and a toastHeight of 70 give a Y
                // translation of 230.
                ToastContent.TranslateTo(0, ToastContent.Height - toastHeight, 200);
                // With the setting on, no timer is made and the toast stays up until HideToast is
                // called.
                if (!Settings.DisableButtonsOnError)
                {
                    // AutoReset false makes it fire once; seconds are turned into milliseconds, so
                    // the default 6 gives 6000.
                    // An earlier toast's timer is stopped, so it cannot hide this toast.
                    _toastTimer?.Stop();
                    var timer = _toastTimer = new System.Timers.Timer(seconds * 1000) { AutoReset = false };
                    timer.Elapsed += (sender, e) =>
                    {
                        // Elapsed is raised off the UI thread, so the hide is marshalled to the
                        // main thread.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ToastMessage.Text = "";
                            ToastContent.IsVisible = false;
                        });
                    };
                    timer.Start();
                }
            });
        }

        private void RefreshLayout()
        {
            // A height-to-width ratio above 2 with no top inset gives a taller bar: 2400 by 1080
            // (ratio 2.22) with a top inset of 0 gives 80, and 1920 by 1080 (ratio 1.78) gives 50.
            int baseHeight = Xamarin.Essentials.DeviceDisplay.MainDisplayInfo.Height / Xamarin.Essentials.DeviceDisplay.MainDisplayInfo.Width > 2 && SafeAreaInsets.Top == 0 ? 80 : 50;
            TitleStack.MinimumHeightRequest = baseHeight;
            TitleStack.HeightRequest = baseHeight;

            // Places the menu below the title bar and top inset, for example 50 + 44 = 94.
            MenuContent.Margin = new Thickness(0, TitleStack.HeightRequest + SafeAreaInsets.Top, 0, 0);
            TitleStack.Padding = new Thickness(0, SafeAreaInsets.Top, 0, 0);

            // Only the left and bottom insets pad the body; the top is already covered by the
            // title bar.
            BodyContent.Padding = new Thickness(SafeAreaInsets.Left, 0, 0, SafeAreaInsets.Bottom);
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            RefreshLayout();
        }

        void BackButton_Clicked(object sender, System.EventArgs e)
        {
            // PopAsync is not awaited, so the handler returns before navigation completes.
            Navigation.PopAsync();
        }

        public TapGestureRecognizer TapGestureRecognizer
        {
            get
            {
                if (_tapGestureRecognizer == null)
                {
                    _tapGestureRecognizer = new TapGestureRecognizer();
                    _tapGestureRecognizer.Tapped += TapGestureRecognizer_Tapped;
                }

                return _tapGestureRecognizer;
            }
        }

        void MenuButton_Clicked(object sender, System.EventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                MenuContent.IsVisible = true;
                // The check stops the shared recognizer from being added twice when the menu and
                // popup are both opened.
                if (!GestureRecognizers.Contains(TapGestureRecognizer))
                {
                    GestureRecognizers.Add(TapGestureRecognizer);
                }
            });
        }
        public void OpenPopup()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                PopupContent.IsVisible = true;
                if (!GestureRecognizers.Contains(TapGestureRecognizer))
                {
                    GestureRecognizers.Add(TapGestureRecognizer);
                }
            });
        }

        // SafeAreaInsets Property
        public static readonly BindableProperty SafeAreaInsetsProperty =
            BindableProperty.Create(nameof(SafeAreaInsets), typeof(Thickness), typeof(PageTemplate), App.safeAreaInsets,
                propertyChanged: OnSafeAreaInsetsChanged);

        public Thickness SafeAreaInsets
        {
            get
            {
                return (Thickness)GetValue(SafeAreaInsetsProperty);
            }
            set
            {
                SetValue(SafeAreaInsetsProperty, value);
            }
        }

        private static void OnSafeAreaInsetsChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            // Redoes the layout only when the inset value really changes.
            if (newvalue != null && !newvalue.Equals(oldvalue))
            {
                var controller = (PageTemplate)bindable;
                controller.RefreshLayout();
            }
        }

        // Title Property
        public static readonly BindableProperty TitleProperty =
            BindableProperty.Create(nameof(Title), typeof(string), typeof(PageTemplate), "",
                propertyChanged: OnTitleChanged);

        public string Title
        {
            get
            {
                return (string)GetValue(TitleProperty);
            }
            set
            {
                SetValue(TitleProperty, value);
            }
        }

        private static void OnTitleChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            // A null or unchanged title leaves the label text as it is.
            if (newvalue != null && !newvalue.Equals(oldvalue))
            {
                var controller = (PageTemplate)bindable;
                controller.TitleLabel.Text = newvalue.ToString();
            }
        }

        // UpperCase Property
        public static readonly BindableProperty UpperCaseProperty =
            BindableProperty.Create(nameof(UpperCase), typeof(bool), typeof(PageTemplate), true,
                propertyChanged: OnUpperCaseChanged);

        public bool UpperCase
        {
            get
            {
                return (bool)GetValue(UpperCaseProperty);
            }
            set
            {
                SetValue(UpperCaseProperty, value);
            }
        }

        private static void OnUpperCaseChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            if (newvalue != null && !newvalue.Equals(oldvalue))
            {
                var controller = (PageTemplate)bindable;
                // True maps to uppercase and false to no transform; the label is not updated when
                // the value is unchanged.
                controller.TitleLabel.TextTransform = (bool)newvalue ? TextTransform.Uppercase : TextTransform.None;
            }
        }

        public Thickness PaddingTitle
        {
            get => TitleStack.Padding;
            set => TitleStack.Padding = value;
        }

        public bool MenuVisible
        {
            get => MenuButton.IsVisible;
            set
            {
                MenuButton.IsVisible = value;
                // Hiding the button sets the title's right margin to 50, and showing it again does
                // not restore the old margin.
                if (!MenuButton.IsVisible)
                {
                    TitleLabel.Margin = new Thickness(
                        TitleLabel.Margin.Left,
                        TitleLabel.Margin.Top,
                        50,
                        TitleLabel.Margin.Bottom);
                }
            }
        }

        public View Body
        {
            get => BodyContent.Content;
            set => BodyContent.Content = value;
        }

        public View Menu
        {
            get => MenuContent.Content;
            set => MenuContent.Content = value;
        }

        public View Popup
        {
            get => PopupContent.Content;
            set => PopupContent.Content = value;
        }

        public void CloseMenu()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                MenuContent.IsVisible = false;
                // The menu and popup share one recognizer, so closing either removes tap-to-close
                // for the other too.
                if (GestureRecognizers.Contains(TapGestureRecognizer))
                {
                    GestureRecognizers.Remove(TapGestureRecognizer);
                }
            });
        }

        public void ClosePopup()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                PopupContent.IsVisible = false;
                if (GestureRecognizers.Contains(TapGestureRecognizer))
                {
                    GestureRecognizers.Remove(TapGestureRecognizer);
                }
            });
        }

        /// <summary>
        /// Only the menu is closed here; an open popup stays until ClosePopup is called.
        /// </summary>
        void TapGestureRecognizer_Tapped(object sender, System.EventArgs e)
        {
            CloseMenu();
        }
    }
}
