// Stand-in for Xamarin.Essentials' Connectivity: the phone's network state, set by the host and tests
// (default: Internet over Wi-Fi).
using System.Collections.Generic;

namespace Xamarin.Essentials
{
    public enum NetworkAccess
    {
        None,
        Internet
    }

    public enum ConnectionProfile
    {
        Cellular,
        WiFi
    }

    public static class Connectivity
    {
        public static NetworkAccess NetworkAccess { get; set; } = NetworkAccess.Internet;

        public static IEnumerable<ConnectionProfile> ConnectionProfiles { get; set; } = new[] { ConnectionProfile.WiFi };
    }
}
