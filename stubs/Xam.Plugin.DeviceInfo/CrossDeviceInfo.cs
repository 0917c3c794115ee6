// Stand-in for the Xam.Plugin.DeviceInfo package (not served here): what the app asks of the
// device it runs on, read from this machine.
using System;

namespace Plugin.DeviceInfo
{
    public static class CrossDeviceInfo
    {
        public static DeviceInfo Current { get; } = new DeviceInfo();
    }

    public class DeviceInfo
    {
        public PlatformID Platform => Environment.OSVersion.Platform;

        public string Version => Environment.OSVersion.Version.ToString();

        public string DeviceName => Environment.MachineName;
    }
}
