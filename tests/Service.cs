using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The stand-in service, started as the README starts it when port 8000 is free, and its request
/// log; and the host's frame stepping.
/// </summary>
static class Service {
    static readonly List<string> log = new List<string>();
    static readonly bool started = Start();

    static bool Listening() {
        try {
            new TcpClient("127.0.0.1", 8000).Dispose();
            return true;
        } catch (SocketException) {
            return false;
        }
    }

    static bool Start() {
        if (Listening()) return false;
        var dir = AppContext.BaseDirectory;
        while (!Directory.Exists(Path.Combine(dir, "stubs", "service"))) dir = Path.GetDirectoryName(dir);
        var server = Process.Start(new ProcessStartInfo("python3", "-m http.server 8000 --bind 127.0.0.1 --directory stubs/service") {
            WorkingDirectory = dir, RedirectStandardError = true
        });
        server.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (log) log.Add(e.Data); };
        server.BeginErrorReadLine();
        AppDomain.CurrentDomain.ProcessExit += (s, e) => server.Kill();
        Until(() => Listening() || server.HasExited);
        return true;
    }

    /// <summary>Clears the engine's state; returns the log's length so a test reads only its own requests.</summary>
    public static int Begin(int width = 1920, int height = 1080) {
        Assert.True(started, "port 8000 is taken: stop that server so the tests can read the service's log");
        EngineLoop.Reset();
        Screen.width = width;
        Screen.height = height;
        Screen.orientation = ScreenOrientation.Portrait;
        lock (log) return log.Count;
    }

    public static string[] Requests(string part, int from = 0) {
        lock (log) return log.Skip(from).Where(l => l.Contains(part)).ToArray();
    }

    /// <summary>Steps frames until the condition holds; fails after 20 seconds.</summary>
    public static void Until(Func<bool> condition) {
        var clock = Stopwatch.StartNew();
        while (!condition()) {
            Assert.True(clock.Elapsed < TimeSpan.FromSeconds(20), "timed out");
            EngineLoop.Step();
            Thread.Sleep(1);
        }
    }

    /// <summary>Holds the key down for one frame.</summary>
    public static void Press(KeyCode key) {
        Input.SetKey(key, true);
        EngineLoop.Step();
        Input.SetKey(key, false);
        EngineLoop.Step();
    }
}
