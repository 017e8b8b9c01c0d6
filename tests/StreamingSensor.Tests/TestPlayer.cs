/*
 * Stands in for the sensor's surroundings in the tests: a player whose position, duration, failure
 * and metadata the tests set directly and whose position reads are counted, and a loopback HTTP
 * server that queues each request for the tests to take with a timeout. The assembly attribute
 * runs tests one at a time, since they share the window, the local settings and the counter's port
 * choice.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using com.evralin.sensor.xbox;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace StreamingSensor.Tests
{
    class TestPlayer : IStreamAdapater, IMeta
    {
        public int Position;
        public int Duration = 600;
        /// <summary>
        /// Counts every getPosition call, failing ones included, so a test can prove that no read
        /// happened.
        /// </summary>
        public int Reads;
        public bool Fails;
        public bool NoMeta;

        public IMeta getMeta() => this.NoMeta ? null : this;
        public int getPosition()
        {
            this.Reads++;
            if (this.Fails)
                throw new InvalidOperationException("player gone");
            return this.Position;
        }
        public int getDuration() => this.Duration;
        public int getWidth() => 1280;
        public int getHeight() => 720;
        public string getPlayerName() => "TestPlayer";
        public string getPlayerVersion() => "2.1";
        public int getScreenWidth() => 1920;
        public int getScreenHeight() => 1080;
    }

    /// <summary>
    /// A counting server on a free loopback port that keeps each request it gets.
    /// </summary>
    sealed class TestCounter : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly BlockingCollection<HttpListenerRequest> hits = new BlockingCollection<HttpListenerRequest>();
        public readonly string Url;

        public TestCounter()
        {
            // Port 0 lets the system pick a free port. The probe is stopped before HttpListener
            // binds that port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            this.Url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            this.listener.Prefixes.Add(this.Url);
            this.listener.Start();
            Task.Run(async () =>
            {
                while (this.listener.IsListening)
                {
                    HttpListenerContext context = await this.listener.GetContextAsync();
                    this.hits.Add(context.Request);
                    context.Response.Close();
                }
            });
        }

        // The waits run off the test's thread, so that the sensor's continuations can go on meanwhile.
        public async Task<HttpListenerRequest> Next()
        {
            HttpListenerRequest hit = null;
            // Next waits up to 3 s. None waits only 300 ms, so it proves only that nothing arrived
            // within that window.
            Assert.True(await Task.Run(() => this.hits.TryTake(out hit, 3000)), "no hit arrived");
            return hit;
        }

        public async Task None()
        {
            HttpListenerRequest hit = null;
            Assert.False(await Task.Run(() => this.hits.TryTake(out hit, 300)), "unexpected hit: " + hit?.Url);
        }

        public void Dispose()
        {
            this.listener.Close();
        }
    }
}
