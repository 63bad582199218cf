// Stand-in for Xamarin.Essentials' DeviceDisplay: the phone's screen in pixels and its density, set by
// the host (default 1080 x 2340 at density 2.75).
namespace Xamarin.Essentials
{
    public readonly struct DisplayInfo
    {
        public DisplayInfo(double width, double height, double density)
        {
            Width = width;
            Height = height;
            Density = density;
        }

        public double Width { get; }

        public double Height { get; }

        public double Density { get; }
    }

    public static class DeviceDisplay
    {
        public static DisplayInfo MainDisplayInfo { get; set; } = new DisplayInfo(1080, 2340, 2.75);
    }
}
