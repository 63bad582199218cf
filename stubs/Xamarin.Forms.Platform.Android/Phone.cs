// Stand-in for the phone's own state that the app's Android head reads through Android services
// (Settings.Secure, LocationManager, WifiManager): the device id, whether location is on, the Wi-Fi
// networks in range and the one the phone is connected to. Set by the host's user and tests.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Xamarin.Forms.Platform.Android
{
    public static class Phone
    {
        /// <summary>
        /// ANDROID_ID: 16 hex digits, the same on every start (made from this machine's name).
        /// </summary>
        public static string AndroidId { get; set; } = string.Concat(SHA256.HashData(Encoding.UTF8.GetBytes(Environment.MachineName)).Take(8).Select(b => b.ToString("x2")));

        public static bool LocationEnabled { get; set; } = true;

        public static List<string> WifiNetworks { get; } = new List<string> { "HomeNetwork" };

        public static string ConnectedWifi { get; set; } = "HomeNetwork";
    }
}
