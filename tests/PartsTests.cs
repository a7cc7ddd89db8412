/*
 * Tests single parts in isolation: the seek bar's percentages, EMTEngine's events and seeking, the
 * gun movement's pivot turn and controller ray, and how AdContent parses JSON. Service.Begin
 * resets the engine and the screen size, and EngineLoop.Step advances one frame after Input is
 * set, so every check reads state after a frame.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using BellaVan;
using CurvedUI;
using UnityEngine;
using Xunit;

public class PartsTests {
    /// <summary>
    /// Base URL of the media folder served by the local service.
    /// </summary>
    const string Media = "http://127.0.0.1:8000/media/";

    [Fact]
    public void SeekBarGivesClampedPercentsForAPressOnTheBarOnly() {
        Service.Begin(1000, 500);
        var bar = new GameObject();
        var rect = bar.AddComponent<RectTransform>();
        // Centred at x 300 with width 400, the bar spans x 100 to 500, so a press at x 300 reads
        // as 50%.
        rect.position = new Vector3(300, 50, 0);
        rect.sizeDelta = new Vector2(400, 20);
        var seekBar = bar.AddComponent<SeekBar>();
        var dragged = new List<float>();
        var seeked = new List<float>();
        seekBar.OnDragged += dragged.Add;
        seekBar.OnSeeked += seeked.Add;

        // Sets the mouse position and button, then runs one frame so the seek bar sees them.
        void Mouse(float x, float y, bool down) {
            Input.mousePosition = new Vector3(x, y, 0);
            Input.SetKey(KeyCode.Mouse0, down);
            EngineLoop.Step();
        }
        // While held, drags report percents clamped to 0 to 100: x 900 gives 100 rather than 150.
        // The release at x -50 clamps to 0 and is the only seek.
        Mouse(300, 62, true);
        Mouse(900, 62, true);
        Mouse(-50, 62, false);
        Assert.Equal(new[] { 50f, 100f }, dragged);
        Assert.Equal(new[] { 0f }, seeked);

        // A press at y 200 is off the bar, and once Seekable is false a press on the bar is
        // ignored as well; neither adds a drag or a seek.
        Mouse(300, 200, true);
        Mouse(300, 200, false);
        seekBar.Seekable = false;
        Mouse(300, 50, true);
        Mouse(300, 50, false);
        Assert.Equal(2, dragged.Count);
        Assert.Single(seeked);
    }

    [Fact]
    public void EMTEngineRaisesTheVideoPlayersEventsAndSeeksByPercent() {
        Service.Begin();
        var obj = new GameObject();
        var engine = obj.AddComponent<EMTEngine>();
        // The engine works through this controller, so it must be assigned before Load.
        engine.mediaPlayerCtrl = obj.AddComponent<EMTMediaPlayerCtrl>();
        bool ready = false, ended = false;
        var errors = new List<IMovieTextureEngineError>();
        engine.OnReady = () => ready = true;
        engine.OnEnd = () => ended = true;
        engine.OnVideoError = (code, extra) => errors.Add(code);

        engine.Load(Media + "c2_480.mp4");
        Service.Until(() => ready);
        // Seeking is by percent of the duration: 25% of 3000 gives 750.
        Assert.Equal(3000, engine.GetDuration());
        engine.SeekToPercent(25);
        Assert.Equal(750, engine.GetSeekPosition());
        engine.Play();
        Service.Until(() => ended);
        Assert.Equal(IMovieTextureEngineState.END, engine.GetCurrentState());

        // A file the service lacks surfaces as MEDIA_ERROR_IO.
        engine.Load(Media + "missing.mp4");
        Service.Until(() => errors.Count > 0);
        Assert.Equal(IMovieTextureEngineError.MEDIA_ERROR_IO, errors[0]);
        // An unrecognised code maps to MEDIA_ERROR_UNKNOWN; only the first argument is mapped, and
        // the second is the extra value.
        engine.mediaPlayerCtrl.OnVideoError((EMTMediaPlayerCtrl.MEDIAPLAYER_ERROR)12345, EMTMediaPlayerCtrl.MEDIAPLAYER_ERROR.MEDIA_ERROR_IO);
        Assert.Equal(IMovieTextureEngineError.MEDIA_ERROR_UNKNOWN, errors[1]);
    }

    [Fact]
    public void GunMovementTurnsThePivotAndAimsTheControllerRay() {
        Service.Begin();
        var gun = new GameObject().AddComponent<CUI_GunMovement>();
        // The pivot field is private, so it is pointed at the gun's own transform to make its
        // rotation readable.
        typeof(CUI_GunMovement).GetField("pivot", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(gun, gun.transform);
        gun.transform.position = new Vector3(1, 2, 3);
        Input.mousePosition = new Vector3(100, 100, 0);
        // The first frame records the start position; the second, with the button held, moves the
        // mouse by 100 right and 50 up. That turns the pivot 10° in yaw and -5° in pitch, 0.1° per
        // pixel.
        EngineLoop.Step();
        Input.mousePosition = new Vector3(200, 150, 0);
        Input.SetKey(KeyCode.Mouse0, true);
        EngineLoop.Step();

        Assert.Equal(-5f, gun.transform.localEulerAngles.x, 3);
        Assert.Equal(10f, gun.transform.localEulerAngles.y, 3);
        // The ray starts at the pivot, y 2, and follows the turned forward axis: y is sin 5°, x is
        // cos 5° times sin 10°.
        var ray = CurvedUIInputModule.CustomControllerRay;
        Assert.Equal(2f, ray.origin.y);
        Assert.Equal(Math.Sin(5 * Math.PI / 180), ray.direction.y, 4);
        Assert.Equal(Math.Cos(5 * Math.PI / 180) * Math.Sin(10 * Math.PI / 180), ray.direction.x, 4);
        Assert.True(CurvedUIInputModule.CustomControllerButtonDown);
    }

    [Fact]
    public void AdContentReadsAFullDescription() {
        var ad = new AdContent(@"{""type"": ""bellavan"", ""media"": {""url"": ""u"", ""contentId"": 7, ""source"": ""s""},
            ""backupAdId"": 3, ""skippable"": true, ""skipTime"": 5, ""backupAdSkippable"": true, ""backupAdSkipTime"": 2,
            ""endCard"": {""img"": ""i"", ""notificationText"": ""n"", ""cta"": {""text"": ""t"", ""action"": ""a""}},
            ""backupAdEndCard"": {""img"": ""bi""}}");
        // The type string "bellavan" maps to BellavanAdNetwork.
        Assert.Equal(AdImpressionType.BellavanAdNetwork, ad.type);
        Assert.Equal(("u", 7, "s"), (ad.media.url, ad.media.contentId, ad.media.source));
        Assert.Equal((3, true, 5, true, 2), (ad.backupAdId, ad.skippable, ad.skipTime, ad.backupAdSkippable, ad.backupAdSkipTime));
        Assert.Equal(("i", "n", "t", "a"), (ad.endCard.img, ad.endCard.notificationText, ad.endCard.cta.text, ad.endCard.cta.action));
        // A backup end card with no cta key still gets a cta, with empty text and action.
        Assert.Equal(("bi", "", ""), (ad.backupAdEndCard.img, ad.backupAdEndCard.cta.text, ad.backupAdEndCard.cta.action));
    }

    [Fact]
    public void AdContentReadsMissingKeysAsEmptyZeroAndFalse() {
        // An unknown type gives Unsupported. Absent keys give empty strings, zeros and false, and
        // the media object is still created, while absent end cards stay null.
        var ad = new AdContent(@"{""type"": ""other""}");
        Assert.Equal(AdImpressionType.Unsupported, ad.type);
        Assert.Equal(("", 0, ""), (ad.media.url, ad.media.contentId, ad.media.source));
        Assert.Equal((0, false, 0, false, 0), (ad.backupAdId, ad.skippable, ad.skipTime, ad.backupAdSkippable, ad.backupAdSkipTime));
        Assert.Null(ad.endCard);
        Assert.Null(ad.backupAdEndCard);
    }
}
