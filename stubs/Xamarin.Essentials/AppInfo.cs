// Stand-in for Xamarin.Essentials' AppInfo: the app's name and version as the phone reports them,
// set by the host (defaults "ElveMex" and "1.0").
namespace Xamarin.Essentials
{
    public static class AppInfo
    {
        public static string Name { get; set; } = "ElveMex";

        public static string VersionString { get; set; } = "1.0";
    }
}
