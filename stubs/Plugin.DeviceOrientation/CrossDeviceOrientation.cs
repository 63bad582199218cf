// Stand-in for the Plugin.DeviceOrientation package: the phone's orientation lock. LockOrientation
// records the locked orientation in LockedOrientation (null until locked).
using Plugin.DeviceOrientation.Abstractions;

namespace Plugin.DeviceOrientation.Abstractions
{
    public enum DeviceOrientations
    {
        Portrait,
        PortraitFlipped,
        Landscape
    }
}

namespace Plugin.DeviceOrientation
{
    public class DeviceOrientationImplementation
    {
        public DeviceOrientations? LockedOrientation { get; private set; }

        public void LockOrientation(DeviceOrientations orientation)
        {
            LockedOrientation = orientation;
        }
    }

    public static class CrossDeviceOrientation
    {
        public static DeviceOrientationImplementation Current { get; } = new DeviceOrientationImplementation();
    }
}
