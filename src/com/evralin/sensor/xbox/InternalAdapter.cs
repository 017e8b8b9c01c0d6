/*
 * Turns an IStreamAdapater's synchronous getters into tasks that return either a single value or a
 * small dictionary under short keys. Each method reads the adapter inside Task.Run, so the read
 * runs on the thread pool and any exception it throws comes back through the returned task.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace com.evralin.sensor.xbox
{
    class InternalAdapter : IAdapter<IStreamAdapater>
    {
        /// <summary>
        /// "sy" and "sx" hold the stream's height and width here, while GetMeta uses the same keys
        /// for screen height and width.
        /// </summary>
        public Task<Dictionary<string, object>> GetAdditional(IStreamAdapater ns)
        {
            return Task.Run(() =>
            {
                Dictionary<string, object> result = new Dictionary<string, object>();

                result.Add("sy", ns.getHeight());
                result.Add("sx", ns.getWidth());

                return result;
            });
        }

        public Task<int> GetDuration(IStreamAdapater ns)
        {
            return Task.Run(() =>
            {
                return ns.getDuration();
            });
        }

        /// <summary>
        /// Calls getMeta() once per entry, so the four values come from four separate calls.
        /// </summary>
        public Task<Dictionary<string, object>> GetMeta(IStreamAdapater ns)
        {
            return Task.Run(() =>
            {
                Dictionary<string, object> result = new Dictionary<string, object>();

                result.Add("pl", ns.getMeta().getPlayerName());
                result.Add("plv", ns.getMeta().getPlayerVersion());
                result.Add("sy", ns.getMeta().getScreenHeight());
                result.Add("sx", ns.getMeta().getScreenWidth());

                return result;
            });
        }

        public Task<int> GetPosition(IStreamAdapater ns)
        {
            return Task.Run(() =>
            {
                return ns.getPosition();
            });
        }
    }
}
