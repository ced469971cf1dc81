using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Does what the engine's "main" scene file does: builds the prefabs and the scene's objects.
/// </summary>
public static class MainScene
{
    public static void Build()
    {
        GameObject chunk = EngineLoop.Prefab(new GameObject("Chunk") { tag = "Terrain" });
        Chunk c = chunk.AddComponent<Chunk>();
        c.mf = chunk.AddComponent<MeshFilter>();
        c.mc = chunk.AddComponent<MeshCollider>();

        GameObject freeBlock = EngineLoop.Prefab(new GameObject("FreeBlock") { tag = "Block" });
        freeBlock.AddComponent<Entity>();
        freeBlock.AddComponent<BoxCollider>();

        // A blank placeholder for the creature's art.
        GameObject creature = EngineLoop.Prefab(new GameObject("Creature"));
        creature.AddComponent<Entity>();

        GameObject player = EngineLoop.Prefab(new GameObject("Player"));
        player.transform.position = new Vector3(0, 40, 0);
        player.AddComponent<CharacterController>();
        player.AddComponent<NetworkIdentity>();
        PlayerMovement movement = player.AddComponent<PlayerMovement>();
        player.AddComponent<WorldSender>();
        movement.one_chunk = chunk;
        movement.cam = new GameObject("Camera") { tag = "MainCamera" };
        movement.cam.AddComponent<Camera>();
        movement.cam.transform.SetParent(player.transform, false);
        movement.canv = new GameObject("Canvas");
        movement.canv.AddComponent<CanvasButtons>().player = movement;
        movement.canv.transform.SetParent(player.transform, false);

        GameObject manager = new GameObject("NetworkManager");
        NetworkManager nm = manager.AddComponent<NetworkManager>();
        nm.playerPrefab = player;
        // The host that Client joins, as the scene sets it on the manager: this machine unless
        // HOST_ADDRESS names another.
        nm.networkAddress = System.Environment.GetEnvironmentVariable("HOST_ADDRESS") ?? nm.networkAddress;
        manager.AddComponent<TestGameGUI>().nm = nm;
        manager.AddComponent<EntityManager>().blockPrefabs1 = new[] { freeBlock, creature };
        manager.AddComponent<WorldGenerator>().one_chunk = chunk;
        manager.AddComponent<IpSetter>().nm = nm;
    }
}

/// <summary>
/// Stands in for the scene's UI canvas: its buttons call the player's public methods.
/// </summary>
public class CanvasButtons : MonoBehaviour
{
    public PlayerMovement player;

    void OnGUI()
    {
        if (GUI.Button(new Rect(0, 40, 100, 30), "View")) player.ChangeView();
        for (int i = 0; i < 5; i++)
        {
            if (GUI.Button(new Rect(100 * i, 680, 100, 40), "Item " + i)) player.SetInventory(i);
        }
        if (GUI.Button(new Rect(1180, 40, 100, 30), "Reload")) player.ReloadForDebug();
    }
}
