using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using UnityEngine;
using Xunit;

public class NetworkTests
{
    [Fact]
    public void IntArraysCrossAsBytesWithTheirSigns()
    {
        // The extremes and negatives check that all four bytes and the sign bit survive, and an
        // empty array must come back empty.
        int[] values = { -1, 0, 7, int.MaxValue, int.MinValue, -123456789 };
        Assert.Equal(values, PlayerMovement.GetIntArrayFromByteArray(PlayerMovement.GetByteArrayFromIntArray(values)));
        Assert.Empty(PlayerMovement.GetIntArrayFromByteArray(PlayerMovement.GetByteArrayFromIntArray(new int[0])));
    }

    // Frames in real time until the condition holds.
    static void Until(Func<bool> condition)
    {
        // Steps one frame every 10 ms of wall time and fails after 90 seconds, because the host
        // process runs on its own clock.
        for (var clock = Stopwatch.StartNew(); !condition(); Thread.Sleep(10))
        {
            Assert.True(clock.Elapsed.TotalSeconds < 90, "timed out");
            EngineLoop.Step(1);
        }
    }

    [Fact]
    public void ClientJoinsAHostInAnotherProcessAndEditsCrossBothWays()
    {
        string folder = Game.Load();
        var log = new StringBuilder();
        var start = new ProcessStartInfo("dotnet", "\"" + typeof(MainScene).Assembly.Location + "\"")
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            WorkingDirectory = System.IO.Path.GetTempPath(),
        };
        // The host gets its own save folder, apart from this process's, so the two worlds share no
        // files.
        start.Environment["PERSISTENT_DATA_PATH"] = folder + "-host";
        using Process host = Process.Start(start);
        host.OutputDataReceived += (sender, e) => { lock (log) log.AppendLine(e.Data); };
        host.BeginOutputReadLine();
        Func<string> hostLog = () => { lock (log) return log.ToString(); };
        TextWriter output = Console.Out;
        var console = new StringWriter();
        try
        {
            // Script for the host: start hosting, wait, put block type 1 at two pixels, then a
            // free block. The free block's line in the host's output marks the end of the script.
            host.StandardInput.Write("Host\nwait 8\nItem 1\nclick 640 360\nwait 0.5\nclick 500 300\nwait 0.5\nItem 3\nclick 800 300\n");
            host.StandardInput.Flush();
            Until(() => hostLog().Contains("free block"));
            // Regex.Match takes the first put the host printed, which is the click at the screen
            // centre.
            Match put = Regex.Match(hostLog(), @"someone put the block at\((\S+), (\S+), (\S+)\)");
            Func<int, float> at = i => float.Parse(put.Groups[i].Value, System.Globalization.CultureInfo.InvariantCulture);
            Vector3 cell = new Vector3(at(1), at(2), at(3));

            // From here on, this process's console is captured so the maps the client receives can
            // be counted.
            Console.SetOut(console);
            EngineLoop.Enter("Client");
            Until(() => Chunk.chunks != null && Chunk.isInited() && EntityManager.entities.Exists(e => e.id == 0));
            Assert.True(Chunk.isClient);
            Assert.Equal(1, Game.Block(cell));

            // The host edited two chunks, so two maps come, a second or so apart.
            Func<int> maps = () => Regex.Matches(console.ToString(), @"\(1\.0, 8\.0, 3\.0\)").Count;
            Until(() => maps() > 0);
            var gap = Stopwatch.StartNew();
            Until(() => maps() > 1);
            Assert.True(gap.Elapsed.TotalSeconds < 5, "the second map came after " + gap.Elapsed.TotalSeconds + " s");

            EngineLoop.Step(60);
            Game.Click("Item 2", 1000, 360);
            Until(() => Regex.Matches(hostLog(), "someone put the block at").Count > 4);
        }
        finally
        {
            Console.SetOut(output);
            // The host process is killed even when an assertion fails.
            host.Kill();
        }
    }

    [Fact]
    public void ClientJoinsTheHostAddressSetForTheSceneNotItsOwn()
    {
        var remote = new TcpListener(IPAddress.Parse("127.0.0.2"), 7777);
        remote.Start();
        Environment.SetEnvironmentVariable("HOST_ADDRESS", "127.0.0.2");
        try
        {
            Game.Load();
            EngineLoop.Enter("Client");
            EngineLoop.Step(2);
            // Pending is true once a connection attempt has reached the listener within the two
            // frames.
            Assert.True(remote.Pending());
        }
        finally
        {
            // Cleared so the address does not carry into later tests in this process.
            Environment.SetEnvironmentVariable("HOST_ADDRESS", null);
            remote.Stop();
        }
    }
}
