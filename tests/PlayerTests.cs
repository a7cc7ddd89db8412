using System.Collections.Generic;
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

        Service.Press(KeyCode.Escape);
        Assert.Equal("unloaded", events[2]);
        Assert.Equal(ScreenOrientation.Portrait, Screen.orientation);
    }

    [Fact]
    public void AnUnknownContentEndsInUnloaded() {
        Service.Begin();
        var player = new VRPlayer();
        bool unloaded = false;
        player.OnUnloaded += () => unloaded = true;

        player.LoadAndPlay(99);
        Service.Until(() => unloaded);
        Assert.Equal(ScreenOrientation.Portrait, Screen.orientation);
    }
}
