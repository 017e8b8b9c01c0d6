/*
 * Reads the running package's display name and its version, formatted as
 * Major.Minor.Build.Revision.
 */
using Windows.ApplicationModel;

namespace de.spring.mobile.streaming.uahelper
{
    class AppHelper
    {
        public static string getApplicationName()
        {
            return Package.Current.DisplayName;
        }

        public static string getApplicationVersion()
        {
            PackageVersion packageVersion = Package.Current.Id.Version;
            return string.Format("{0}.{1}.{2}.{3}", packageVersion.Major, packageVersion.Minor, packageVersion.Build, packageVersion.Revision);
        }
    }
}
