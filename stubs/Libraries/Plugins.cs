// Stand-in for Plugin.DeviceInfo and Plugin.LatestVersion: this machine's id, and no app store.
using System;
using System.IO;
using System.Threading.Tasks;

namespace Plugin.DeviceInfo
{
    public static class CrossDeviceInfo
    {
        public static DeviceInfoImplementation Current { get; } = new DeviceInfoImplementation();
    }

    public class DeviceInfoImplementation
    {
        /// <summary>The first 16 characters of /etc/machine-id, else the machine name.</summary>
        public string Id { get; } = Read();

        static string Read()
        {
            var id = File.Exists("/etc/machine-id") ? File.ReadAllText("/etc/machine-id").Trim() : "";
            return id.Length >= 16 ? id.Substring(0, 16) : Environment.MachineName;
        }
    }
}

namespace Plugin.LatestVersion
{
    public static class CrossLatestVersion
    {
        public static LatestVersionImplementation Current { get; } = new LatestVersionImplementation();
    }

    public class LatestVersionImplementation
    {
        public Task<bool> IsUsingLatestVersion() => Task.FromResult(true);

        public Task OpenAppInStore() => Task.CompletedTask;
    }
}
