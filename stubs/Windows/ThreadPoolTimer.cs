// A stand-in for the Windows Runtime: ThreadPoolTimer on System.Threading.Timer.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Windows.System.Threading
{
    public delegate void TimerElapsedHandler(ThreadPoolTimer timer);

    public sealed class ThreadPoolTimer
    {
        // An unreferenced System.Threading.Timer is collected and stops, so each timer stays here
        // while it can still fire.
        private static readonly ConcurrentDictionary<ThreadPoolTimer, Timer> live = new ConcurrentDictionary<ThreadPoolTimer, Timer>();

        private ThreadPoolTimer(TimerElapsedHandler handler, TimeSpan delay, TimeSpan period)
        {
            live[this] = new Timer(state =>
            {
                if (period == Timeout.InfiniteTimeSpan)
                    live.TryRemove(this, out _);
                handler(this);
            }, null, delay, period);
        }

        public static ThreadPoolTimer CreateTimer(TimerElapsedHandler handler, TimeSpan delay)
        {
            return new ThreadPoolTimer(handler, delay, Timeout.InfiniteTimeSpan);
        }

        public static ThreadPoolTimer CreatePeriodicTimer(TimerElapsedHandler handler, TimeSpan period)
        {
            return new ThreadPoolTimer(handler, period, period);
        }
    }
}
