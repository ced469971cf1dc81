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
        Chunk.isClient = EntityManager.isClient = false;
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

    // The block type at a world cell.
    public static int Block(Vector3 cell)
    {
        Chunk c = Chunk.chunks[Chunk.getChunkId(cell)];
        Vector3 p = cell - c.transform.position;
        return c.blocks[(int)p.x, (int)p.y, (int)p.z];
    }

    // Where a click at that pixel hits, as Put casts it.
    public static RaycastHit Aim(float x, float y)
    {
        Physics.Raycast(Camera.main.ScreenPointToRay(new Vector3(x, y, 0)), out RaycastHit hit, 100);
        return hit;
    }

    public static Vector3 Round(Vector3 p)
    {
        return new Vector3(Mathf.Round(p.x), Mathf.Round(p.y), Mathf.Round(p.z));
    }

    public static void Click(string item, float x, float y)
    {
        EngineLoop.Enter(item);
        EngineLoop.Enter("click " + x + " " + y);
        EngineLoop.Step(3);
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
