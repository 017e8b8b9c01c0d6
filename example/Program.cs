// Does the host app's part: plays, seeks and pauses a player of its own while the sensor tracks it.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using com.evralin.sensor.xbox;
using Windows.UI.Core;

/// <summary>
/// A player whose position is the stopwatch's whole seconds plus an offset, with fixed metadata:
/// 600 s long, 1280x720 video on a 1920x1080 screen.
/// </summary>
class ClockPlayer : IStreamAdapater, IMeta
{
    private readonly Stopwatch clock = new Stopwatch();
    private int from;

    public void Play() => this.clock.Start();
    public void Pause() => this.clock.Stop();
    /// <summary>
    /// Sets the offset so that the position reads the target at once. For example, at 12.5 s
    /// elapsed, Seek(120) gives from = 120 - 12 = 108, and getPosition returns 108 + 12 = 120.
    /// </summary>
    public void Seek(int position) => this.from = position - (int)this.clock.Elapsed.TotalSeconds;

    public IMeta getMeta() => this;
    /// <summary>
    /// The cast truncates to whole seconds. While paused, the stopwatch holds its elapsed time, so
    /// the position holds too.
    /// </summary>
    public int getPosition() => this.from + (int)this.clock.Elapsed.TotalSeconds;
    public int getDuration() => 600;
    public int getWidth() => 1280;
    public int getHeight() => 720;
    public string getPlayerName() => "ClockPlayer";
    public string getPlayerVersion() => "1.0";
    public int getScreenWidth() => 1920;
    public int getScreenHeight() => 1080;
}

static class Program
{
    static void Step(string what, int seconds)
    {
        Console.WriteLine(what);
        Thread.Sleep(TimeSpan.FromSeconds(seconds));
    }

    static void Main(string[] args)
    {
        KMStreamingSensor<IStreamAdapater> sensor = new KMStreamingSensor<IStreamAdapater>("example", "ExampleApp");
        sensor.Url = args.Length > 0 ? args[0] : "http://127.0.0.1:8088/";
        ClockPlayer player = new ClockPlayer();

        // Starting half a second ahead keeps the once-a-second samples clear of the whole seconds,
        // as seeks keep the clock's fraction.
        player.Play();
        Thread.Sleep(500);
        Stream<IStreamAdapater> stream = sensor.track(player, new Dictionary<string, object> { { "cat", "example" } });
        Step("play 12 s", 12);
        player.Seek(120);
        Step("seek to 120, play 8 s", 8);
        player.Pause();
        Step("pause 8 s", 8);
        player.Play();
        Step("play 4 s", 4);
        player.Seek(60);
        Step("seek back to 60, play 8 s", 8);
        Console.WriteLine("hide the window");
        // As the tests check, hiding the window ends the stream with a final hit. The second's
        // sleep leaves that hit time to go out before Main returns.
        CoreWindow.GetForCurrentThread().SetVisibility(false);
        Thread.Sleep(1000);
        Console.WriteLine("uid " + stream.gentUid());
    }
}
