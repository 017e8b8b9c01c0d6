/*
 * Turns the device family version into a dotted four-part string.
 */
using Windows.System.Profile;

namespace de.spring.mobile.streaming.uahelper
{
    class OsHelper
    {
        public static string getOsVersion()
        {
            // The platform reports one 64-bit number as a decimal string, with four 16-bit fields
            // packed from high to low. For example, 0x000A00004A610000 splits into 10, 0, 19041
            // and 0, giving "10.0.19041.0".
            ulong version = ulong.Parse(AnalyticsInfo.VersionInfo.DeviceFamilyVersion);
            ulong major = (version & 0xFFFF000000000000L) >> 48;
            ulong minor = (version & 0x0000FFFF00000000L) >> 32;
            ulong build = (version & 0x00000000FFFF0000L) >> 16;
            ulong revision = (version & 0x000000000000FFFFL);
            return string.Format("{0}.{1}.{2}.{3}", major, minor, build, revision);
        }
    }
}
