// A stand-in for the Windows Runtime: what the device tells of itself, read off this machine.
using System;
using System.IO;

namespace Windows.System.Profile
{
    public sealed class AnalyticsVersionInfo
    {
        // Four 16-bit parts, highest first, a missing part as 0, as a decimal string.
        public string DeviceFamilyVersion
        {
            get
            {
                Version v = Environment.OSVersion.Version;
                ulong packed = 0;
                foreach (int part in new[] { v.Major, v.Minor, v.Build, v.Revision })
                    packed = (packed << 16) | (ushort)Math.Max(part, 0);
                return packed.ToString();
            }
        }
    }

    public static class AnalyticsInfo
    {
        public static AnalyticsVersionInfo VersionInfo { get; } = new AnalyticsVersionInfo();
    }
}

namespace Windows.Security.ExchangeActiveSyncProvisioning
{
    public sealed class EasClientDeviceInformation
    {
        public string SystemSku
        {
            get
            {
                try
                {
                    return File.ReadAllText("/sys/class/dmi/id/product_sku").Trim();
                }
                catch (Exception)
                {
                    return "";
                }
            }
        }
    }
}
