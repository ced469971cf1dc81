using System;
using System.Diagnostics;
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
        int[] values = { -1, 0, 7, int.MaxValue, int.MinValue, -123456789 };
        Assert.Equal(values, PlayerMovement.GetIntArrayFromByteArray(PlayerMovement.GetByteArrayFromIntArray(values)));
        Assert.Empty(PlayerMovement.GetIntArrayFromByteArray(PlayerMovement.GetByteArrayFromIntArray(new int[0])));
    }

    // Frames in real time until the condition holds.
    static void Until(Func<bool> condition)
    {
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
        start.Environment["PERSISTENT_DATA_PATH"] = folder + "-host";
        using Process host = Process.Start(start);
        host.OutputDataReceived += (sender, e) => { lock (log) log.AppendLine(e.Data); };
        host.BeginOutputReadLine();
        Func<string> hostLog = () => { lock (log) return log.ToString(); };
        try
        {
            host.StandardInput.Write("Host\nwait 4\nItem 1\nclick 640 360\nwait 0.5\nItem 3\nclick 800 300\n");
            host.StandardInput.Flush();
            Until(() => hostLog().Contains("free block"));
            Match put = Regex.Match(hostLog(), @"someone put the block at\((\S+), (\S+), (\S+)\)");
            Func<int, float> at = i => float.Parse(put.Groups[i].Value, System.Globalization.CultureInfo.InvariantCulture);
            Vector3 cell = new Vector3(at(1), at(2), at(3));

            EngineLoop.Enter("Client");
            Until(() => Chunk.chunks != null && Chunk.isInited() && EntityManager.entities.Exists(e => e.id == 0));
            Assert.True(Chunk.isClient);
            Assert.Equal(1, Game.Block(cell));

            EngineLoop.Step(60);
            Game.Click("Item 2", 1000, 360);
            Until(() => Regex.Matches(hostLog(), "someone put the block at").Count > 2);
        }
        finally
        {
            host.Kill();
        }
    }
}
