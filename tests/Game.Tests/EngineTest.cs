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
}
