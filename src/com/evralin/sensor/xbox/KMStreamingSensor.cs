/*
 * Sets up the HTTP client that reports playback and starts the tracking. track wraps a player in a
 * Stream and drives it with a one-second timer that samples first and then syncs. Each sync calls
 * Send, which turns the Stream's data and attribute dictionaries into one GET query on Url.
 * Reporting failures are swallowed and are logged only in debug mode.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

using System.Net.Http.Headers;
using System.Net.Http;
using System.Numerics;
using Windows.System.Threading;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using de.spring.mobile.streaming.uahelper;

namespace com.evralin.sensor.xbox
{
    /// <summary>
    /// The Stream samples its player through these async readers; an exception from GetPosition or
    /// GetDuration during Update closes the stream.
    /// </summary>
    interface IAdapter<in IStreamAdapater>
    {
        Task<int> GetDuration(IStreamAdapater ns);
        Task<Dictionary<string, object>> GetMeta(IStreamAdapater ns);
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

    public class KMStreamingSensor<IStreamAdapater>
    {
        private HttpClient client;
        private string application;
        /// <summary>
        /// When false, Stream.Update stops reading the position, so playback looks paused to the
        /// stream, while the duration is still read.
        /// </summary>
        private bool tracking = true;

        /// <summary>
        /// The next Stream constructor reads this value, and a non-empty one becomes that stream's
        /// uid; track clears it right afterwards, so it applies to one stream only.
        /// </summary>
        public string nextUid = "";

        public string Url { get; set; }
        public int PauseSync { get; set; } = 6;
        public int MaxStates { get; set; } = 50;
        public int SyncRate { get; set; } = 10;

        public KMStreamingSensor(string site, string application)
        {
            this.application = application;
            this.client = new HttpClient();
            this.client.Timeout = TimeSpan.FromSeconds(Env.REQUEST_TIMEOUT);
            new UserAgentHelper().SetUserAgentAsync(this.client);
            // e.g. site "abc" yields protocol + "abc." + domain + "/"; Send appends "?" and the
            // query to this.
            this.Url = Env.PROTOCOL + site + "." + Env.DOMAIN + "/";
        }

        public bool isTracking()
        {
            return this.tracking;
        }

        public void setTracking(bool tracking)
        {
            this.tracking = tracking;
        }

        public string GetApplication()
        {
            return this.application;
        }

        /// <summary>
        /// Samples the stream once a second and syncs when the stream asks for it.
        /// </summary>
        public Stream<IStreamAdapater> track(IStreamAdapater stream, Dictionary<string, object> attributes)
        {
            Stream<IStreamAdapater> s = new Stream<IStreamAdapater>(this, stream, attributes, (IAdapter<IStreamAdapater>)new InternalAdapter());
            this.nextUid = "";
            // The timer is not stored, so it keeps firing; once the stream is closed, Update
            // returns at once and no longer requests syncs.
            ThreadPoolTimer.CreatePeriodicTimer(async (timer) =>
            {
                await s.Update(timer);
                await s.Sync(timer);
            }, TimeSpan.FromSeconds(1));
            return s;
        }

        /// <summary>
        /// data and attributes both hold sy and sx, so they stay apart; the query is built before
        /// any await, since the stream keeps changing its attributes.
        /// </summary>
        internal async void Send(Dictionary<string, object> data, Dictionary<string, object> attributes)
        {
            try
            {
                string query = string.Join("&", Pairs(data).Concat(Pairs(attributes)));
                (await this.client.GetAsync(this.Url + "?" + query)).EnsureSuccessStatusCode();
            }
            catch (Exception e)
            {
                if (Env.DEBUG_MODE)
                    Debug.WriteLine(Env.DEBUG_PREF + "send failed: " + e.Message);
            }
        }

        private static IEnumerable<string> Pairs(Dictionary<string, object> values)
        {
            // A null dictionary, as when the meta read in Sync failed, adds no pairs.
            if (values == null)
                return Enumerable.Empty<string>();
            // Keys go in unescaped and values escaped; a play-state list such as
            // [[0,12,"a"],[30,31,"b"]] is flattened to "0,12,a;30,31,b" before escaping, and other
            // values use Convert.ToString.
            return values.Select(p => p.Key + "=" + Uri.EscapeDataString(p.Value is List<object[]> states
                ? string.Join(";", states.Select(state => string.Join(",", state)))
                : Convert.ToString(p.Value)));
        }
    }
}
