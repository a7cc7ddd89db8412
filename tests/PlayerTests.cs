/*
 * Checks the player's life cycle: the screen size picks which rendition plays, the orientation
 * switches to landscape while playing and back to portrait on unload, and Escape unloads it.
 * Failed or abandoned loads must reach unloaded without ever fetching media.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using BellaVan;
using UnityEngine;
using Xunit;

public class PlayerTests {
    [Theory]
    [InlineData(1920, 1080, "c1_1080.mp4")]
    [InlineData(1280, 720, "c1_720.mp4")]
    public void LoadAndPlayPlaysTheQualityTheScreenPicksThenEscapeUnloads(int width, int height, string played) {
        int from = Service.Begin(width, height);
        var player = new VRPlayer();
        var events = new List<string>();
        player.OnVideoReady += () => events.Add("ready");
        player.OnVideoEnd += () => events.Add("end");
        player.OnUnloaded += () => events.Add("unloaded");

        player.LoadAndPlay(1);
        Service.Until(() => events.Contains("end"));
        Assert.Equal(new[] { "ready", "end" }, events);
        Assert.Single(Service.Requests("GET /media/", from));
        Assert.Single(Service.Requests("GET /media/" + played, from));
        Assert.Equal(ScreenOrientation.LandscapeLeft, Screen.orientation);

        // Press steps two frames, which is enough for the unload to land before the next assert.
        Service.Press(KeyCode.Escape);
        Assert.Equal("unloaded", events[2]);
        Assert.Equal(ScreenOrientation.Portrait, Screen.orientation);
    }

    [Fact]
    public void AnUnknownContentOrABackBeforeTheContentResolvesEndsInUnloadedWithNothingPlayed() {
        int from = Service.Begin();
        var player = new VRPlayer();
        var events = new List<string>();
        player.OnVideoReady += () => events.Add("ready");
        player.OnUnloaded += () => events.Add("unloaded");

        player.LoadAndPlay(99);
        Service.Until(() => events.Contains("unloaded"));
        Assert.Equal(ScreenOrientation.Portrait, Screen.orientation);

        // Escape is held for the first frame after LoadAndPlay, which is before content 1
        // resolves.
        Input.SetKey(KeyCode.Escape, true);
        player.LoadAndPlay(1);
        EngineLoop.Step();
        Input.SetKey(KeyCode.Escape, false);
        // The content request still goes out; the 100 slow frames after it give a late reply time
        // to start playback, and the asserts check that none did.
        Service.Until(() => Service.Requests("GET /content/1", from).Any());
        for (int i = 0; i < 100; i++) {
            EngineLoop.Step();
            Thread.Sleep(2);
        }
        Assert.Equal(new[] { "unloaded", "unloaded" }, events);
        Assert.Empty(Service.Requests("GET /media/", from));
        Assert.Equal(ScreenOrientation.Portrait, Screen.orientation);
    }
}
