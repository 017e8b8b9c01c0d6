// A stand-in for the Windows Runtime: the app's local settings, kept as long as the process lives.
using System.Collections.Concurrent;
using Windows.Foundation.Collections;

namespace Windows.Storage
{
    public sealed class ApplicationData
    {
        public static ApplicationData Current { get; } = new ApplicationData();

        public ApplicationDataContainer LocalSettings { get; } = new ApplicationDataContainer();
    }

    public sealed class ApplicationDataContainer
    {
        public PropertySet Values { get; } = new PropertySet();
    }
}

namespace Windows.Foundation.Collections
{
    public sealed class PropertySet
    {
        private readonly ConcurrentDictionary<string, object> values = new ConcurrentDictionary<string, object>();

        // A missing key reads as null, as on UWP.
        public object this[string key]
        {
            get { return this.values.TryGetValue(key, out object value) ? value : null; }
            set { this.values[key] = value; }
        }
    }
}
