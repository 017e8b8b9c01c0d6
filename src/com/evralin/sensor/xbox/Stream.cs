/*
 * Follows one playback session and decides when to report it. On each tick, Update reads the
 * position and duration through the adapter and sorts the change into still, one-second progress,
 * a jump, or a resume after a pause; jumps must be confirmed by delayed AddTempState checks before
 * a new state opens. A state is an array of start position, end position and a base-36 seconds
 * stamp, collected in _playStates. Sync sends only when _doSync is set, and Stop closes the stream
 * and forces one last sync.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Windows.System.Threading;

namespace com.evralin.sensor.xbox
{
    public class Stream<IStreamAdapater>
    {
        private IAdapter<IStreamAdapater>       _adapter;
        private Dictionary<string, object>      _attributes;
        private KMStreamingSensor<IStreamAdapater> _collector;
        private IStreamAdapater                 _ns;
        private string                          _uid = "";
        private long                            _start = DateTime.Now.GetTime() / 1000;
        /// <summary>
        /// Same array as the last one added to _playStates, so updating its end position also
        /// changes that list entry, unless the MaxStates cap kept it out.
        /// </summary>
        private object[]                        _state;
        /// <summary>
        /// Counts consecutive ticks without movement; it is reset to 0 on one-second progress or on
        /// a new state.
        /// </summary>
        private int                             _pause;
        private int                             _lastSync;

        /// <summary>
        /// Shared by all pending AddTempState callbacks, so one mismatch resets the whole run.
        /// </summary>
        private int                             _tempStates;
        private bool                            _doSync = true;
        private bool                            _closed;

        private List<object[]>                  _playStates = new List<object[]>();

        private int                             _syncRatesIndex;
        private int                             _syncRate;
        private List<int>                       _syncRates;

        /// <summary>
        /// One second after a jump, re-reads the position and counts a confirmation if it is temp
        /// or temp+1. E.g. end position 10, seek to 60: each tick sees a forward jump and schedules
        /// a check, and each check finds playback one second further on. The fifth check, with temp
        /// near 64, is more than 1 away from 10, so a new state starts at the current position.
        /// </summary>
        void AddTempState(int temp)
        {
            ThreadPoolTimer.CreateTimer(async delegate {
                int now;
                try {
                    now = await this._adapter.GetPosition(this._ns);
                }
                catch (Exception)
                {
                    this._closed = true;
                    return;
                }

                if (temp == now || temp + 1 == now)
                {
                    this._tempStates = this._tempStates + 1;
                    if (this._tempStates >= 5)
                    {
                        this._tempStates = 0;
                        // Compares against the end position at confirmation time, so a jump that
                        // came back within one second of it opens nothing.
                        if (temp - (int)this._state[1] > 1 || (int)this._state[1] - temp > 1)
                        {
                            this.AddState(now);
                        }
                    }
                }
                else
                {
                    this._tempStates = 0;
                }
            }, TimeSpan.FromMilliseconds(1000));

        }

        internal async Task Update(Object te)
        {
            if(_closed)
            {
                return;
            }
            // Index 1 is the end position; with tracking off, now keeps this value, so the tick
            // counts as still.
            int last = (int)this._state[1];
            int now = last;
            int dur = 0;

            try {
                if(this._collector.isTracking())
                {
                    now = await this._adapter.GetPosition(this._ns);
                }
                dur = await this._adapter.GetDuration(this._ns);
            }
            catch (Exception)
            {
                this._closed = true;
                return;
            }

            try {
                if(now == last)
                {
                    // A sync is requested once, when the still count reaches PauseSync exactly (6
                    // by default), and not on later still ticks.
                    if(_pause >= 0)
                    {
                        this._pause = this._pause + 1;
                        if(_pause == this._collector.PauseSync)
                        {
                            _doSync = true;
                        }
                    }

                    return;
                }

                // A position past a known duration stops the stream, and a duration of 0 counts as
                // unknown; the rest of this tick still runs.
                if(now > dur && dur != 0)
                {
                    this.Stop();
                }

                // Movement after at least PauseSync still ticks counts as a resume and opens a
                // state at once, without confirmation.
                if(_pause >= _collector.PauseSync)
                {
                    if (Env.DEBUG_MODE)
                        Debug.WriteLine("KM.Adapter: now - pause: " + now);
                    this.AddState(now);
                }
                else if(last < now -1)// forward
                {
                    if (Env.DEBUG_MODE)
                        Debug.WriteLine("KM.Adapter: now - forward: " + now);
                    this.AddTempState(now);
                    
                }
                else if(last > now) //backward
                {
                    if (Env.DEBUG_MODE)
                        Debug.WriteLine("KM.Adapter: now - backward: " + now);
                    this.AddTempState(now);
                }
                else
                {
                    // Only now == last + 1 reaches here. E.g. with syncRate 10, state start 0 and
                    // last sync 0, reaching 10 requests a sync and moves to the next rate.
                    this._state[1] = now;
                    if ((int) this._state[1] - (int)this._state[0] >= this._syncRate && now - this._lastSync >= this._syncRate)
                    {
                        if (Env.DEBUG_MODE)
                            Debug.WriteLine("KM.Adapter: now - sync - initiated by synchRate: " + now);
                        this._doSync = true;
                        this.SwitchSyncRate();
                    }
                    this._pause = 0;
                }

            } catch(Exception) { }
        }

        private void AddPlayState(object[] v)
        {
            // States beyond MaxStates (50 by default) are dropped, so the reported list stops
            // growing.
            if(_playStates.Count <_collector.MaxStates)
            {
                _playStates.Add(v);
            }
        }

        /// <summary>
        /// The new state has zero length at now, is stamped with the current epoch seconds in base
        /// 36, and requests a sync.
        /// </summary>
        private void AddState(int now) {
            // generate new state
            this._state = new object[] { now, now, (Math.Round(DateTime.Now.GetTime()/ 1000.0d)).ToArbitrarySystem(36) };
            this.AddPlayState(this._state);
            this._doSync = true;
            this._pause = 0;
        }

        /// <summary>
        /// Only the first call acts: _closed is set before the sync, so Update stops at its next
        /// tick, and the forced flag makes this final Sync send.
        /// </summary>
        public async void Stop()
        {
            if(!_closed)
            {
                this._doSync = true;
                this._closed = true;

                await this.Sync(null);
                if (Env.DEBUG_MODE)
                    Debug.WriteLine("KM.Adapter: stream stopped");
            }
        }

        internal async Task Sync(Object state)
        {
            if(this._doSync)
            {
                // vt is whole seconds since creation, with the fractional current time measured
                // against the floored start.
                this._attributes.AddorInsert("vt", Convert.ToInt64(Math.Round((DateTime.Now.GetTime() / 1000.0d - this._start))));

                Dictionary<string, object> data = null;
                try {
                    // If either adapter read fails, the remaining fields are still sent, and data
                    // may stay null.
                    data = await this._adapter.GetMeta(this._ns);

                    var additionalValues = await this._adapter.GetAdditional(this._ns);

                    foreach(var k in additionalValues)
                    {
                        this._attributes.AddorInsert(k.Key, k.Value);
                    }
                } catch { }

                this._attributes.AddorInsert("an", de.spring.mobile.streaming.uahelper.AppHelper.getApplicationName());
                this._attributes.AddorInsert("osv",de.spring.mobile.streaming.uahelper.OsHelper.getOsVersion());
                this._attributes.AddorInsert("uid", this._uid);
                // pst is the live list, so every sync reports all states kept so far, not just the
                // new ones.
                this._attributes.AddorInsert("pst", this._playStates);
                this._attributes.AddorInsert("v",Env.VERSION);
                this._attributes.AddorInsert("app", this._collector.GetApplication());
                this._attributes.AddorInsert("kid", de.spring.mobile.streaming.idhelper.KIDHelper.getKID());

                try 
                {
                    // Duration is fetched only while it is missing or 0; a dur that is not an int
                    // makes the cast throw, and that is ignored.
                    if(!this._attributes.ContainsKey("dur") || (int)this._attributes["dur"] == 0)
                    {
                        this._attributes.AddorInsert("dur", await this._adapter.GetDuration(this._ns));
                    }
                }catch {};

                // Send is not awaited, so _lastSync and the flag are updated at once, without
                // waiting for the request.
                this._collector.Send(data, this._attributes);

                this._lastSync = (int)this._state[1];

                this._doSync = false;
            }
        }
        private void SwitchSyncRate()
        {
            // Each call takes the next entry of Env.SYNC_RATES; when the list is used up or null,
            // the current rate stays.
            if (this._syncRates != null && this._syncRatesIndex < this._syncRates.Count)
            {
                this._syncRate = this._syncRates[this._syncRatesIndex++];
                if(Env.DEBUG_MODE)
                    Debug.WriteLine("KM.Adapter: now - sync - change syncRate " + this._syncRate);
            }
        }

        private Dictionary<string, object> GetAttributes(Dictionary<string, object> att)
        {
            // Copies the caller's entries so that the writes in Sync do not change the dictionary
            // passed to track.
            return new Dictionary<string, object>(att);
        }

        private static string generateUid()
        {
            // A random number below 10^10 in base 36 is appended to the epoch milliseconds in base
            // 36.
            string rnd = Math.Round(new Random().NextDouble() * 10000000000, 0).ToArbitrarySystem(36);
            return DateTime.Now.GetTime().ToArbitrarySystem(36) + rnd;
        }

        public string gentUid()
        {
            return this._uid;
        }

        internal Stream(KMStreamingSensor<IStreamAdapater> c, IStreamAdapater n, Dictionary<string, object> a, IAdapter<IStreamAdapater> ada)
        {
            this._collector = c;
            this._uid = c.nextUid;
            if(this._uid == "")
                this._uid = generateUid();
            this._ns = n;
            this._attributes = this.GetAttributes(a);
            this._adapter = ada;
            this._state = new object[] { 0, 0, _start.ToArbitrarySystem(36) };
            this._playStates.Add(_state);

            this._syncRate = this._collector.SyncRate;
            this._syncRates = Env.SYNC_RATES;

            // Called once here, so the first Env.SYNC_RATES entry, if any, replaces the
            // collector's SyncRate.
            this.SwitchSyncRate();

            // Closing or hiding the current window stops the stream; unit-test mode skips both
            // hooks.
            if (!Env.UNIT_TEST_MODE)
            {
                Windows.UI.Core.CoreWindow.GetForCurrentThread().Closed += (Windows.UI.Core.CoreWindow sender, Windows.UI.Core.CoreWindowEventArgs args) =>
                {
                    this.Stop();
                };
            }

            if (!Env.UNIT_TEST_MODE)
            {
                Windows.UI.Core.CoreWindow.GetForCurrentThread().VisibilityChanged += (Windows.UI.Core.CoreWindow sender, Windows.UI.Core.VisibilityChangedEventArgs args) =>
            {
                    if (!args.Visible)
                    {
                        this.Stop();
                    }
                };
            }
        }
    }

}
