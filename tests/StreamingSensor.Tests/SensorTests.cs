using System.Collections.Generic;
using System.Collections.Specialized;
using com.evralin.sensor.xbox;
using Xunit;

namespace StreamingSensor.Tests
{
    public class SensorTests : System.IDisposable
    {
        private readonly TestCounter counter = new TestCounter();
        private readonly TestPlayer player = new TestPlayer();
        private readonly KMStreamingSensor<IStreamAdapater> sensor = new KMStreamingSensor<IStreamAdapater>("test", "TestApp");

        public SensorTests()
        {
            this.sensor.Url = this.counter.Url;
        }

        public void Dispose()
        {
            this.counter.Dispose();
        }

        [Fact]
        public void Track_SendsFirstHitWithPlayerStateAndDevice()
        {
            Stream<IStreamAdapater> stream = this.sensor.track(this.player, new Dictionary<string, object> { { "cat", "news" } });
            System.Net.HttpListenerRequest hit = this.counter.Next();
            stream.Stop();
            NameValueCollection q = hit.QueryString;

            Assert.Equal("TestPlayer", q["pl"]);
            Assert.Equal("2.1", q["plv"]);
            Assert.Equal(new[] { "1920", "1280" }, q.GetValues("sx"));
            Assert.Equal(new[] { "1080", "720" }, q.GetValues("sy"));
            Assert.Equal("600", q["dur"]);
            Assert.Equal("news", q["cat"]);
            Assert.Equal(stream.gentUid(), q["uid"]);
            Assert.Matches("^0,0,[0-9a-z]+$", q["pst"]);
            Assert.Matches("^[0-9a-f]{16}$", q["kid"]);
            Assert.False(string.IsNullOrEmpty(q["an"]));
            Assert.Matches(@"^\d+\.\d+\.\d+\.\d+$", q["osv"]);
            Assert.Equal(Env.VERSION, q["v"]);
            Assert.Equal("TestApp", q["app"]);
            Assert.StartsWith("Mozilla/5.0 (", hit.UserAgent);
            Assert.DoesNotContain("WebView/3.0", hit.UserAgent);
        }
    }
}
