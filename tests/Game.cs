using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the example's main scene afresh, with its own empty save folder, and finds its objects.
/// </summary>
static class Game
{
    public static string Load()
    {
        string folder = Path.Combine(Path.GetTempPath(), "blocks-test-" + Guid.NewGuid().ToString("N"));
        Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", folder);
        Chunk.differs = null;
        EngineLoop.Load(MainScene.Build);
        EngineLoop.Step(1);
        return folder;
    }

    // Hosts, waits until every chunk around the player has its mesh, then lets the player land.
    public static PlayerMovement Host()
    {
        Load();
        EngineLoop.Enter("Host");
        for (int i = 0; i < 300 && (Chunk.chunks == null || !Chunk.isInited()); i++) EngineLoop.Step(1);
        EngineLoop.Step(60);
        return Find<PlayerMovement>();
    }

    public static T Find<T>() where T : class
    {
        return GameObject.all.Where(g => g.live).Select(g => g.GetComponent<T>()).First(c => c != null);
    }

    public static Chunk NewChunk(Vector3 position)
    {
        return ((GameObject)UnityEngine.Object.Instantiate(Find<WorldGenerator>().one_chunk, position, Quaternion.identity)).GetComponent<Chunk>();
    }
}
