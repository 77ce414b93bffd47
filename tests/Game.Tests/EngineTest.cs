using System;
using System.Diagnostics;
using System.Threading;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Each test starts on an empty engine: no objects, time zero, no cached resources.</summary>
public abstract class EngineTest
{
    protected EngineTest()
    {
        Engine.Reset();
        Engine.PersistentDataPath = System.IO.Directory.CreateTempSubdirectory("game-tests").FullName;
    }

    /// <summary>Runs frames (game time 1/30 s each, a little real time for network replies) until the condition holds.</summary>
    protected static void RunUntil(Func<bool> done, float realSeconds = 30)
    {
        var clock = Stopwatch.StartNew();
        while (!done())
        {
            Assert.True(clock.Elapsed.TotalSeconds < realSeconds, "timed out");
            Engine.Tick(1 / 30f);
            Thread.Sleep(2);
        }
    }
}
