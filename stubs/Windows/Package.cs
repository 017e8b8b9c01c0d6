// A stand-in for the Windows Runtime: the app package, named and versioned after the entry assembly.
using System.Reflection;

namespace Windows.ApplicationModel
{
    public struct PackageVersion
    {
        public ushort Major;
        public ushort Minor;
        public ushort Build;
        public ushort Revision;
    }

    public sealed class PackageId
    {
        public PackageVersion Version { get; internal set; }
    }

    public sealed class Package
    {
        /// <summary>
        /// This works in any process, while the Windows Runtime's Package.Current throws when the
        /// process has no package identity.
        /// </summary>
        public static Package Current { get; } = new Package(Assembly.GetEntryAssembly().GetName());

        private Package(AssemblyName entry)
        {
            this.DisplayName = entry.Name;
            this.Id = new PackageId
            {
                Version = new PackageVersion
                {
                    Major = (ushort)entry.Version.Major,
                    Minor = (ushort)entry.Version.Minor,
                    Build = (ushort)entry.Version.Build,
                    Revision = (ushort)entry.Version.Revision
                }
            };
        }

        public string DisplayName { get; }

        public PackageId Id { get; }
    }
}
