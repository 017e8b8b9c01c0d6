/*
 * Drives the sensor against a real loopback counter and asserts on the query strings of the hits
 * it receives. A test builds its stream either through track, which runs the sensor's timer, or
 * through Open, which has no timer and is stepped by hand with Update and Sync. Open takes the
 * first hit itself, so a test's later Next and None calls see only what follows it. Every stream a
 * test makes is listed so that Dispose can stop it. The one shared window and static local
 * settings would otherwise let an earlier test's stream send during a later test.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Net;
using System.Threading.Tasks;
using com.evralin.sensor.xbox;
using Windows.UI.Core;
using Xunit;

namespace StreamingSensor.Tests
{
    public class SensorTests : IDisposable
    {
        private readonly TestCounter counter = new TestCounter();
        private readonly TestPlayer player = new TestPlayer();
        /// <summary>
        /// xUnit builds a new instance for each test, so changes a test makes to this sensor's
        /// settings do not carry over.
        /// </summary>
        private readonly KMStreamingSensor<IStreamAdapater> sensor = new KMStreamingSensor<IStreamAdapater>("test", "TestApp");
        private readonly List<Stream<IStreamAdapater>> streams = new List<Stream<IStreamAdapater>>();
        /// <summary>
        /// Set by Open, for tests that check what the first hit carried.
        /// </summary>
        private HttpListenerRequest firstHit;

        public SensorTests()
        {
            this.sensor.Url = this.counter.Url;
        }

        public void Dispose()
        {
            // Stops this test's streams, so that no later window event or timer sends from them.
            this.streams.ForEach(stream => stream.Stop());
            this.counter.Dispose();
        }

        private Stream<IStreamAdapater> Track()
        {
            Stream<IStreamAdapater> stream = this.sensor.track(this.player, new Dictionary<string, object>());
            this.streams.Add(stream);
            return stream;
        }

        /// <summary>
        /// Builds the stream as track does, without its timer, and takes its first hit.
        /// </summary>
        private async Task<Stream<IStreamAdapater>> Open()
        {
            Stream<IStreamAdapater> stream = new Stream<IStreamAdapater>(this.sensor, this.player, new Dictionary<string, object>(), new InternalAdapter());
            this.streams.Add(stream);
            // Sync sends the opening hit. Taking it here keeps a test's later None checks from
            // seeing it.
            await stream.Sync(null);
            this.firstHit = await this.counter.Next();
            return stream;
        }

        /// <summary>
        /// One simulated second: a sample at the new position, then a sync that sends only if the
        /// stream decides it should.
        /// </summary>
        private async Task Step(Stream<IStreamAdapater> stream, int position)
        {
            this.player.Position = position;
            await stream.Update(null);
            await stream.Sync(null);
        }

        /// <summary>
        /// Five samples at the target, then one confirmation a second later at the given position.
        /// </summary>
        private async Task Jump(Stream<IStreamAdapater> stream, int target, int confirmed)
        {
            // Five samples at the target, 50 ms apart, then the position moves to the confirmed
            // value.
            this.player.Position = target;
            for (int i = 0; i < 5; i++)
            {
                await stream.Update(null);
                await Task.Delay(50);
            }
            this.player.Position = confirmed;
            // Waiting past one second lets the stream's delayed check of the jump run. The pst
            // strings show that this check reads the confirmed position, for example 41 rather
            // than 40.
            await Task.Delay(1100);
        }

        [Fact]
        public async Task Track_SendsFirstHitWithPlayerStateAndDevice()
        {
            Stream<IStreamAdapater> stream = this.sensor.track(this.player, new Dictionary<string, object> { { "cat", "news" } });
            this.streams.Add(stream);
            HttpListenerRequest hit = await this.counter.Next();
            NameValueCollection q = hit.QueryString;

            Assert.Equal("TestPlayer", q["pl"]);
            Assert.Equal("2.1", q["plv"]);
            // sx and sy each carry two values: the screen size first, then the video size.
            Assert.Equal(new[] { "1920", "1280" }, q.GetValues("sx"));
            Assert.Equal(new[] { "1080", "720" }, q.GetValues("sy"));
            Assert.Equal("600", q["dur"]);
            Assert.Equal("news", q["cat"]);
            Assert.Equal(stream.gentUid(), q["uid"]);
            // The first hit carries one state that starts and ends at 0.
            Assert.Matches("^0,0,[0-9a-z]+$", q["pst"]);
            Assert.Matches("^[0-9a-f]{16}$", q["kid"]);
            Assert.False(string.IsNullOrEmpty(q["an"]));
            Assert.Matches(@"^\d+\.\d+\.\d+\.\d+$", q["osv"]);
            Assert.Equal(Env.VERSION, q["v"]);
            Assert.Equal("TestApp", q["app"]);
            Assert.StartsWith("Mozilla/5.0 (", hit.UserAgent);
            Assert.DoesNotContain("WebView/3.0", hit.UserAgent);
        }

        [Fact]
        public async Task Stop_SendsOneFinalHitThenNothing()
        {
            Stream<IStreamAdapater> stream = await this.Open();
            // The first Stop sends one final hit. The second Stop and the later sample and sync
            // must send nothing.
            stream.Stop();
            await this.counter.Next();
            stream.Stop();
            await this.Step(stream, 5);
            await this.counter.None();
        }

        [Fact]
        public async Task ClosingOrHidingTheWindow_StopsTheStream()
        {
            CoreWindow window = CoreWindow.GetForCurrentThread();
            // Both rounds use the one shared window. Each round ends its stream with one hit, and
            // the explicit Stop that follows sends no second hit.
            foreach (Action stop in new Action[] { window.Close, () => window.SetVisibility(false) })
            {
                Stream<IStreamAdapater> stream = await this.Open();
                stop();
                await this.counter.Next();
                stream.Stop();
                await this.counter.None();
            }
        }

        [Fact]
        public async Task TrackingOff_ReadsNoPositionAndSyncsAfterPauseSync()
        {
            Stream<IStreamAdapater> stream = await this.Open();
            this.sensor.setTracking(false);
            this.player.Position = 30;
            for (int i = 0; i < this.sensor.PauseSync; i++)
                await stream.Update(null);
            await stream.Sync(null);
            Assert.Matches(@"^0,0,\w+$", (await this.counter.Next()).QueryString["pst"]);
            // With tracking off, the position is never read, so Reads stays at 0. Each Update
            // still counts as a still sample, so the sync after PauseSync of them sends a state
            // still at 0.
            Assert.Equal(0, this.player.Reads);
        }

        [Fact]
        public async Task NextUid_NamesTheNextStreamOnly()
        {
            this.sensor.nextUid = "chosen-uid";
            Stream<IStreamAdapater> first = this.Track();
            Stream<IStreamAdapater> second = this.Track();
            Assert.Equal("chosen-uid", first.gentUid());
            Assert.Matches("^[0-9a-z]{10,}$", second.gentUid());
            first.Stop();
            second.Stop();
            // The two final hits may arrive in either order, so the uids are checked by
            // membership.
            string[] sent = { (await this.counter.Next()).QueryString["uid"], (await this.counter.Next()).QueryString["uid"] };
            Assert.Contains("chosen-uid", sent);
            Assert.Contains(second.gentUid(), sent);
        }

        [Fact]
        public async Task Jumps_ConfirmedInFiveSamples_OpenStateAtTarget()
        {
            Stream<IStreamAdapater> stream = await this.Open();
            await this.Jump(stream, 40, 41);
            await this.Jump(stream, 10, 10);
            // A jump to 80 that the samples do not confirm, then a jump of one.
            this.player.Position = 80;
            await stream.Update(null);
            await this.Jump(stream, 9, 9);
            stream.Stop();
            // The first state closes at 0, and each confirmed jump opens a state at its confirmed
            // position. Neither the unconfirmed 80 nor the one-second step back to 9 adds a state.
            Assert.Matches(@"^0,0,\w+;41,41,\w+;10,10,\w+$", (await this.counter.Next()).QueryString["pst"]);
        }

        [Fact]
        public async Task Pause_SyncsOnceThenNextMovementOpensState()
        {
            Stream<IStreamAdapater> stream = await this.Open();
            // One still sample short of PauseSync, so the sync that follows sends nothing.
            for (int i = 1; i < this.sensor.PauseSync; i++)
                await stream.Update(null);
            await stream.Sync(null);
            await this.counter.None();
            // This still sample reaches PauseSync and the sync sends. The next still step sends
            // nothing, and the move to 1 then opens a new state and sends.
            await this.Step(stream, 0);
            await this.counter.Next();
            await this.Step(stream, 0);
            await this.counter.None();
            await this.Step(stream, 1);
            Assert.Matches(@"^0,0,\w+;1,1,\w+$", (await this.counter.Next()).QueryString["pst"]);
        }

        [Fact]
        public async Task SteadyPlay_SyncsAtTheSyncRateSteps()
        {
            Stream<IStreamAdapater> stream = await this.Open();
            for (int position = 1; position <= 10; position++)
                await this.Step(stream, position);
            string[] sent = { (await this.counter.Next()).QueryString["pst"], (await this.counter.Next()).QueryString["pst"] };
            // Ten one-second steps of steady play give exactly two hits, with the state ending at
            // 3 and at 10.
            Assert.Contains(sent, pst => pst.StartsWith("0,3,"));
            Assert.Contains(sent, pst => pst.StartsWith("0,10,"));
            await this.counter.None();
        }

        [Fact]
        public async Task PastKnownDuration_Stops_ButUnknownDurationNever()
        {
            // A duration of 0 counts as unknown, so a position past it sends nothing. With a
            // duration of 1, position 2 is past the end and ends the stream with a hit.
            this.player.Duration = 0;
            Stream<IStreamAdapater> stream = await this.Open();
            this.player.Position = 1;
            await stream.Update(null);
            await this.counter.None();
            this.player.Duration = 1;
            this.player.Position = 2;
            await stream.Update(null);
            await this.counter.Next();
        }

        [Fact]
        public async Task PlayerErrors_ThrowingClosesSilently_NullMetaStillSends()
        {
            Stream<IStreamAdapater> stream = await this.Open();
            this.player.Fails = true;
            // A throwing getPosition closes the stream without a hit, and the later Stop sends
            // nothing either.
            await stream.Update(null);
            stream.Stop();
            await this.counter.None();

            // The same when the player fails while a jump waits for its confirmation.
            this.player.Fails = false;
            stream = await this.Open();
            this.player.Position = 40;
            await stream.Update(null);
            this.player.Fails = true;
            await Task.Delay(1100);
            stream.Stop();
            await this.counter.None();

            this.player.Fails = false;
            this.player.NoMeta = true;
            stream = await this.Open();
            // Without metadata, the player fields are left out but the uid is still sent.
            Assert.Null(this.firstHit.QueryString["pl"]);
            Assert.Equal(stream.gentUid(), this.firstHit.QueryString["uid"]);
        }

        [Fact]
        public async Task MaxStates_CapsTheStatesSent()
        {
            this.sensor.MaxStates = 2;
            this.sensor.PauseSync = 1;
            Stream<IStreamAdapater> stream = await this.Open();
            // With PauseSync at 1, these samples pause and then move twice. By the pause test's
            // rule that is enough for three states, yet only two are sent.
            foreach (int position in new[] { 0, 1, 1, 2 })
            {
                this.player.Position = position;
                await stream.Update(null);
            }
            stream.Stop();
            Assert.Equal(2, (await this.counter.Next()).QueryString["pst"].Split(';').Length);
        }
    }
}
