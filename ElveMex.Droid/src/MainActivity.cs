using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Threading.Tasks;
using SkiaSharp;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace ElveMex.Droid
{
    /// <summary>
    /// The app's start on this machine: what the Android activity does on a phone. It starts the
    /// platform (the host), registers the platform's implementations of the app's services, loads the
    /// App with the device's id, and the screen then runs on the console.
    /// </summary>
    public class MainActivity
    {
        public static void Main(string[] args)
        {
            var index = Array.IndexOf(args, "--settings");
            var settingsFile = index >= 0 && index + 1 < args.Length ? args[index + 1] : null;
            var (_, screen) = Start(settingsFile, Console.In, Console.Out);
            screen.Run();
        }

        /// <summary>
        /// Stores the settings in settingsFile (a JSON object of Settings property names and values), if
        /// given, then starts the app; the screen reads commands from input and prints to output.
        /// </summary>
        public static (App, Screen) Start(string settingsFile, TextReader input, TextWriter output)
        {
            if (settingsFile != null)
            {
                StoreSettings(File.ReadAllText(settingsFile));
            }

            Host.Init();
            DependencyService.Register<ITextMeter, TextMeter>();
            DependencyService.Register<IPermissionService, PermissionService>();
            DependencyService.Register<ILocSettings, LocSettings>();
            DependencyService.Register<INetworkHelper, NetworkHelper>();
            DependencyService.Register<IPostNotificationPermissionService, PostNotificationPermissionService>();

            var app = Host.LoadApplication(() => new App { UniqueDeviceID = Phone.AndroidId });
            return (app, new Screen(input, output));
        }

        static void StoreSettings(string json)
        {
            foreach (var setting in JsonDocument.Parse(json).RootElement.EnumerateObject())
            {
                var property = typeof(Settings).GetProperty(setting.Name, BindingFlags.Public | BindingFlags.Static);
                var text = setting.Value.ValueKind == JsonValueKind.String ? setting.Value.GetString() : setting.Value.GetRawText();
                property.SetValue(null, Convert.ChangeType(text, property.PropertyType, CultureInfo.InvariantCulture));
            }
        }
    }

    /// <summary>
    /// The height text takes in the given font and size, wrapped at word boundaries to width.
    /// </summary>
    class TextMeter : ITextMeter
    {
        public double MeasureTextSize(string text, double width, double fontSize, string fontName)
        {
            using (var typeface = SKTypeface.FromFamilyName(fontName))
            using (var paint = new SKPaint { Typeface = typeface, TextSize = (float)fontSize })
            {
                var lines = text.Split('\n').Sum(paragraph => CountLines(paint, paragraph, (float)width));
                return lines * paint.FontSpacing;
            }
        }

        static int CountLines(SKPaint paint, string paragraph, float width)
        {
            var lines = 1;
            var line = "";
            foreach (var word in paragraph.Split(' '))
            {
                var candidate = line.Length == 0 ? word : line + " " + word;
                if (line.Length > 0 && paint.MeasureText(candidate) > width)
                {
                    lines++;
                    line = word;
                }
                else
                {
                    line = candidate;
                }
                // A word wider than the line breaks where it reaches the edge.
                while (line.Length > 1 && paint.MeasureText(line) > width)
                {
                    line = line.Substring(Math.Max(1, (int)paint.BreakText(line, width)));
                    lines++;
                }
            }
            return lines;
        }
    }

    /// <summary>
    /// Android 12's BLUETOOTH_SCAN and BLUETOOTH_CONNECT.
    /// </summary>
    class BluetoothPermission : Permissions.BasePermission
    {
    }

    /// <summary>
    /// Android 13's POST_NOTIFICATIONS.
    /// </summary>
    class PostNotificationsPermission : Permissions.BasePermission
    {
    }

    class PermissionService : IPermissionService
    {
        public async Task<bool> RequestBlePermissions()
        {
            return await new BluetoothPermission().RequestAsync() == PermissionStatus.Granted;
        }
    }

    class PostNotificationPermissionService : IPostNotificationPermissionService
    {
        public async Task CheckAndRequestPermissions()
        {
            var permission = new PostNotificationsPermission();
            if (await permission.CheckStatusAsync() != PermissionStatus.Granted)
            {
                await permission.RequestAsync();
            }
        }
    }

    class LocSettings : ILocSettings
    {
        public bool IsLocationEnabled()
        {
            return Phone.LocationEnabled;
        }

        // The phone's location settings open (Settings.ActionLocationSourceSettings).
        public void OpenSettings()
        {
            lock (Launcher.Opened)
            {
                Launcher.Opened.Add("android.settings.LOCATION_SOURCE_SETTINGS");
            }
        }
    }

    class NetworkHelper : INetworkHelper
    {
        public Task<string> GetSSID()
        {
            return Task.FromResult(Phone.ConnectedWifi);
        }

        public Task<List<string>> GetNetworkList()
        {
            return Task.FromResult(Phone.WifiNetworks.ToList());
        }
    }
}
