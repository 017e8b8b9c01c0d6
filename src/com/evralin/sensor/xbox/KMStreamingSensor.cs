using System.Collections.Generic;
using System.Threading.Tasks;

using System.Net.Http.Headers;
using System.Net.Http;
using System.Numerics;
using Windows.System.Threading;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Navigation;

namespace com.evralin.sensor.xbox
{
    /// <summary>
    /// Async access to a player; Stream treats any exception from it as the end of the stream or as
    /// missing metadata.
    /// </summary>
    interface IAdapter<in IStreamAdapater>
    {
        Task<int> GetDuration(IStreamAdapater ns);
        Task<Dictionary<string, object>> GetMeta(IStreamAdapater ns);
        /// <summary>
        /// Positions and durations are compared as whole units; a duration of 0 means unknown.
        /// </summary>
        Task<int> GetPosition(IStreamAdapater ns);
        Task<Dictionary<string, object>> GetAdditional(IStreamAdapater ns);
    }

    public interface IMeta
    {
        string getPlayerName();
        string getPlayerVersion();
        int getScreenWidth();
        int getScreenHeight();
    }

    public interface IStreamAdapater
    {
        IMeta getMeta();
        int getPosition();
        int getDuration();
        int getWidth();
        int getHeight();
    }
}
