// Stand-in for Xamarin.Forms' Android platform services (what Forms.Init installs on a phone): the
// main thread, timers, the animation ticker, named font sizes, hashes, the screen's metrics, and the
// size a native control asks for. No native control exists here, so that size is reckoned from the
// control's text and font size the way a phone's controls roughly measure.
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    class AndroidPlatformServices : IPlatformServices
    {
        static readonly HttpClient http = new HttpClient();
        readonly UiThread ui;

        public AndroidPlatformServices(UiThread ui)
        {
            this.ui = ui;
        }

        public bool IsInvokeRequired => !ui.IsCurrent;

        /// <summary>
        /// Always Light here, while on a phone this follows the system's dark or light mode.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action)
        {
            ui.Post(_ => action(), null);
        }

        public Ticker CreateTicker()
        {
            return new AndroidTicker(ui);
        }

        public Assembly[] GetAssemblies()
        {
            return AppDomain.CurrentDomain.GetAssemblies();
        }

        public string GetHash(string input)
        {
            return GetMD5Hash(input);
        }

        public string GetMD5Hash(string input)
        {
            return string.Concat(MD5.HashData(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
        }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro:
                    return 10;
                case NamedSize.Small:
                    return 14;
                case NamedSize.Medium:
                    return 17;
                case NamedSize.Large:
                    return 22;
                case NamedSize.Body:
                    return 16;
                case NamedSize.Caption:
                    return 12;
                case NamedSize.Header:
                    return 96;
                case NamedSize.Title:
                    return 24;
                case NamedSize.Subtitle:
                    return 16;
                default:
                    return 14;
            }
        }

        /// <summary>
        /// Every name gives Color.Default here, whereas Xamarin.Forms on Android looks the name up
        /// among Android's own named colors.
        /// </summary>
        public Color GetNamedColor(string name)
        {
            return Color.Default;
        }

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            var response = await http.GetAsync(uri, cancellationToken);
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadAsStreamAsync(cancellationToken);
        }

        public IIsolatedStorageFile GetUserStoreForApplication()
        {
            // On a phone this returns the app's isolated storage, but this stub throws instead.
            throw new NotSupportedException("No isolated storage on this machine.");
        }

        public void OpenUriAction(Uri uri)
        {
            // A phone hands the URI to another app to open it, but here it is only recorded in
            // Launcher.Opened, where the Screen prints it.
            lock (Launcher.Opened)
            {
                Launcher.Opened.Add(uri.ToString());
            }
        }

        public void QuitApplication()
        {
        }

        // Like Android's Handler.PostDelayed: the callback runs on the main thread, again while it
        // returns true.
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => ui.Post(__ =>
            {
                if (callback())
                {
                    timer.Change(interval, Timeout.InfiniteTimeSpan);
                }
                else
                {
                    timer.Dispose();
                }
            }, null), null, interval, Timeout.InfiniteTimeSpan);
        }

        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            string text;
            double padding;
            switch (view)
            {
                case Label label:
                    text = label.FormattedText?.ToString() ?? label.Text;
                    padding = 0;
                    break;
                case Button button:
                    text = button.Text;
                    padding = 16;
                    break;
                case Entry entry:
                    text = string.IsNullOrEmpty(entry.Text) ? entry.Placeholder : entry.Text;
                    padding = 12;
                    break;
                case Editor editor:
                    text = editor.Text;
                    padding = 12;
                    break;
                case Picker picker:
                    text = picker.SelectedItem?.ToString() ?? picker.Title;
                    padding = 12;
                    break;
                case DatePicker datePicker:
                    text = datePicker.Date.ToString(datePicker.Format);
                    padding = 12;
                    break;
                case Switch _:
                    return new SizeRequest(new Size(51, 31));
                case CheckBox _:
                    return new SizeRequest(new Size(32, 32));
                case Slider _:
                    return new SizeRequest(new Size(double.IsInfinity(widthConstraint) ? 200 : widthConstraint, 40));
                default:
                    return new SizeRequest(new Size(40, 40));
            }

            // A character takes about 0.55 of the font size, a line 1.2 of it; text wraps at the
            // width available.
            var fontSize = view is IFontElement font ? font.FontSize : 14;
            // For example, a Button "Save" at font size 14 in a width of 100 has 100 - 2*16 = 68
            // available and a line width of 4*14*0.55 = 30.8. That fits on one line, so it
            // requests 62.8 x 48.8, with a minimum width of 32 + 14 = 46.
            var lines = (text ?? "").Split('\n');
            var lineWidth = lines.Max(l => l.Length) * fontSize * 0.55;
            var available = double.IsInfinity(widthConstraint) ? double.PositiveInfinity : Math.Max(1, widthConstraint - 2 * padding);
            var lineCount = lines.Sum(l => Math.Max(1, Math.Ceiling(l.Length * fontSize * 0.55 / available)));
            var size = new Size(Math.Min(lineWidth, available) + 2 * padding, lineCount * fontSize * 1.2 + 2 * padding);
            return new SizeRequest(size, new Size(Math.Min(size.Width, 2 * padding + fontSize), size.Height));
        }
    }

    class AndroidDeviceInfo : DeviceInfo
    {
        public AndroidDeviceInfo()
        {
            // This stays Portrait, since nothing here updates it when Host lays pages out in
            // landscape. On a phone, it follows the turn.
            CurrentOrientation = DeviceOrientation.Portrait;
        }

        public override Size PixelScreenSize => new Size(DeviceDisplay.MainDisplayInfo.Width, DeviceDisplay.MainDisplayInfo.Height);

        public override Size ScaledScreenSize => new Size(PixelScreenSize.Width / ScalingFactor, PixelScreenSize.Height / ScalingFactor);

        public override double ScalingFactor => DeviceDisplay.MainDisplayInfo.Density;
    }

    // The display's frame clock: a signal every 16 ms while animations run, on the main thread.
    class AndroidTicker : Ticker
    {
        readonly UiThread ui;
        Timer timer;

        public AndroidTicker(UiThread ui)
        {
            this.ui = ui;
        }

        protected override void EnableTimer()
        {
            timer = new Timer(_ => ui.Post(__ => SendSignals(-1), null), null, 0, 16);
        }

        protected override void DisableTimer()
        {
            timer?.Dispose();
            timer = null;
        }
    }
}
