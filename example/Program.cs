// The engine host's part, and no more: plays a content by id (after an ad space's ad, when a second
// id is given) on the stand-in engine, printing the player's events, and presses Escape after the end.
// Usage: dotnet run --project example -- <contentId> [adSpaceId]
using System;
using System.Diagnostics;
using System.Threading;
using BellaVan;
using UnityEngine;

Screen.width = 1920;
Screen.height = 1080;
Application.identifier = "com.example.vrplayer";

var player = new VRPlayer();
bool ended = false, unloaded = false;
player.OnVideoReady += () => Console.WriteLine("OnVideoReady");
player.OnVideoEnd += () => { Console.WriteLine("OnVideoEnd"); ended = true; };
player.OnUnloaded += () => { Console.WriteLine("OnUnloaded"); unloaded = true; };

int contentId = int.Parse(args[0]);
if (args.Length > 1) {
    player.LoadAndPlay(contentId, int.Parse(args[1]));
} else {
    player.LoadAndPlay(contentId);
}

var clock = Stopwatch.StartNew();
while (!unloaded && clock.Elapsed < TimeSpan.FromSeconds(60)) {
    Input.SetKey(KeyCode.Escape, ended);
    EngineLoop.Step();
    Thread.Sleep((int)(Time.deltaTime * 1000));
}
return unloaded ? 0 : 1;
