/*
 * Drives whole ads and the player against the local HTTP service and checks which requests reach
 * its log after the index that Service.Begin returns, so each test reads only its own requests.
 * LoadAd is the shared entry point: it records every AdState change and shows the ad as soon as it
 * is ready. Each test then steps frames with Service.Until until a condition holds, and only after
 * that asserts on states and request counts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BellaVan;
using UnityEngine;
using Xunit;

public class AdTests {
    /// <summary>
    /// Appends the state seen at each change to the caller's list and calls Show once IsReady
    /// holds, so tests never show an ad themselves; the handler is attached before LoadAd so that
    /// the first change, Loading, is recorded too.
    /// </summary>
    static VRAd LoadAd(int adSpaceId, List<AdState> states) {
        var ad = new VRAd(adSpaceId);
        ad.AdStatusChanged += () => {
            states.Add(ad.adState);
            if (ad.IsReady()) ad.Show();
        };
        ad.LoadAd();
        return ad;
    }

    [Fact]
    public void AVastAdIsTrackedOnceAtEachPointThenTheContentPlays() {
        int from = Service.Begin();
        var player = new VRPlayer();
        bool ended = false;
        player.OnVideoEnd += () => ended = true;

        // Content 2 with ad space 2: the impression carries adSpaceId=2, and the content file
        // fetched is c2_480.
        player.LoadAndPlay(2, 2);
        Service.Until(() => ended);
        // Matching the bare prefix "vast_" once proves that only the 1280 rendition was fetched,
        // and no other size.
        Assert.Single(Service.Requests("GET /media/vast_", from));
        Assert.Single(Service.Requests("GET /media/vast_1280.mp4", from));
        Assert.Single(Service.Requests("GET /media/c2_480.mp4", from));
        foreach (var request in new[] { "impression?adSpaceId=2&type=Bellavan&source=stub-network", "event=vastImpression",
            "event=firstQuartile", "event=midpoint", "event=thirdQuartile", "event=complete" }) {
            // Tracking calls can trail the video end, so each one is waited for first and then
            // required exactly once.
            Service.Until(() => Service.Requests(request, from).Any());
            Assert.Single(Service.Requests(request, from));
        }

        ended = false;
        player.LoadAndPlay(2, 2);
        Service.Until(() => ended);
        // Counts run from the same start index, so 2 means the second run fetched the content once
        // more.
        Assert.Equal(2, Service.Requests("GET /media/c2_480.mp4", from).Length);
    }

    [Fact]
    public void ADirectAdGoesThroughItsStatesAndLoadsSendTheSameDeviceIds() {
        int from = Service.Begin();
        // Set so the bundleId in the ad request has a known value to match.
        Application.identifier = "com.example.test";
        var states = new List<AdState>();
        var ad = LoadAd(1, states);
        Service.Until(() => ad.IsCompleted());
        Assert.Equal(new[] { AdState.Loading, AdState.Ready, AdState.Showing, AdState.Completed }, states);
        Assert.Single(Service.Requests("GET /media/c3_720.mp4", from));

        ad.LoadAd();
        // Reuses the same ad object, so the two /ad/1 requests can be compared directly.
        Service.Until(() => Service.Requests("GET /ad/1?", from).Length == 2);
        // Cutting each log line at "GET" drops the client and time prefix, so equal strings mean
        // the same request line.
        var requests = Service.Requests("GET /ad/1?", from).Select(r => r.Substring(r.IndexOf("GET"))).ToArray();
        Assert.Equal(requests[0], requests[1]);
        // The ifa must have a UUID's 36 hex-and-dash shape; the trailing space ends the query,
        // which makes bundleId its last parameter.
        Assert.Matches("ifa=[0-9a-f-]{36}&bundleId=com.example.test ", requests[0]);
    }

    [Theory]
    [InlineData(4)]
    [InlineData(6)] // its VAST URL answers with an empty document
    public void ABackupAdPlaysTheBackupContent(int adSpaceId) {
        int from = Service.Begin();
        var ad = LoadAd(adSpaceId, new List<AdState>());
        Service.Until(() => ad.IsCompleted());
        // Both ad spaces fall back to content 3 and play its 720 file once.
        Assert.Single(Service.Requests("GET /content/3", from));
        Assert.Single(Service.Requests("GET /media/c3_720.mp4", from));
    }

    [Fact]
    public void AnUnknownAdSpaceEndsInFailedAndUnloadedAndThePlayerPlaysTheContentWithoutIt() {
        int from = Service.Begin();
        var states = new List<AdState>();
        var ad = LoadAd(99, states);
        int unloaded = 0;
        // Until steps frames before the unload is counted, so a handler attached after LoadAd
        // still catches it; the count must be exactly 1.
        ad.OnUnloaded += () => unloaded++;
        Service.Until(() => unloaded > 0);
        Assert.Equal(new[] { AdState.Loading, AdState.Failed }, states);
        Assert.Equal(1, unloaded);

        var player = new VRPlayer();
        bool ended = false;
        player.OnVideoEnd += () => ended = true;
        // Ad space 99 fails, yet content 2 still plays once.
        player.LoadAndPlay(2, 99);
        Service.Until(() => ended);
        Assert.Single(Service.Requests("GET /media/c2_480.mp4", from));
    }

    [Fact]
    public void ASkippableAdSkipsOnAPressAfterItsSkipTimeAndItsEndCardOpensItsAction() {
        int from = Service.Begin();
        var ad = LoadAd(5, new List<AdState>());
        int unloaded = 0;
        ad.OnUnloaded += () => unloaded++;
        Service.Until(() => ad.IsShowing());
        // The controller is a private field, read by reflection to watch the playback position.
        var controller = (BellaVanVRPlayerController)typeof(VRAd).GetField("bellavanVRPlayerController", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(ad);
        float position = 0;
        controller.OnVideoPositionUpdated += (current, duration) => position = current;

        Service.Until(() => position > 0);
        // Playback has started but the position is still under 1000, so the press must not skip.
        Service.Press(KeyCode.Mouse0);
        Assert.True(ad.IsShowing());
        Service.Until(() => position >= 1000);
        // Past 1000 the press completes the ad without unloading it, which leaves the end card up.
        Service.Press(KeyCode.Mouse0);
        Assert.True(ad.IsCompleted());
        Assert.Equal(0, unloaded);

        // The host writes OpenURL calls to the console, so output is captured; the finally
        // restores it even if the press throws.
        var output = new StringWriter();
        var console = Console.Out;
        Console.SetOut(output);
        try {
            Service.Press(KeyCode.Mouse0);
        } finally {
            Console.SetOut(console);
        }
        Assert.Contains("OpenURL: https://www.example.com/offer", output.ToString());
        Assert.Equal(1, unloaded);
        // Midpoint was tracked before the skip, while complete never is for a skipped ad.
        Service.Until(() => Service.Requests("event=midpoint", from).Any());
        Assert.Empty(Service.Requests("event=complete", from));
    }
}
