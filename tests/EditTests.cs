/*
 * Drives the main scene through Game's helpers with item picks and clicks, then checks edits to
 * chunk cells, free-block entities and the save that Stop writes. Each test starts from a fresh
 * scene and save folder through Game.Host or Game.Load. The first three aim with the main camera
 * and compare the result with where its raycast lands. The last two build chunks directly and call
 * Chunk.putBlock without any click.
 */
using UnityEngine;
using Xunit;

public class EditTests
{
    [Fact]
    public void ClickPlacesABlockWhereItAimsAndRemovesItAgain()
    {
        Game.Host();
        RaycastHit hit = Game.Aim(640, 360);
        Assert.Equal("Terrain", hit.transform.tag);
        // The cell a new block should fill: half a unit out from the hit face along its normal,
        // rounded to whole coordinates.
        Vector3 cell = Game.Round(hit.point + hit.normal * 0.5f);
        Game.Click("Item 2", 640, 360);
        Assert.Equal(2, Game.Block(cell));

        // This click aims at a different spot, so the block at cell must survive it.
        Game.Click("Item 0", 100, 50);
        Assert.Equal(2, Game.Block(cell));
        Game.Click("Item 0", 640, 360);
        Assert.Equal(0, Game.Block(cell));
    }

    [Fact]
    public void FreeBlockIsPutRemovedAndTakesABlock()
    {
        Game.Host();
        int before = EntityManager.entities.Count;
        RaycastHit hit = Game.Aim(800, 300);
        Game.Click("Item 3", 800, 300);
        Assert.Equal(before + 1, EntityManager.entities.Count);
        Entity free = EntityManager.entities[before];
        Assert.Equal(0, free.id);
        // The free block sits exactly half a unit off the hit surface, not rounded to a cell.
        Assert.Equal(hit.point + hit.normal * 0.5f, free.transform.position);

        Assert.Equal("Block", Game.Aim(800, 300).transform.tag);
        Game.Click("Item 0", 800, 300);
        Assert.Equal(before, EntityManager.entities.Count);
        Assert.True(free.gameObject.destroyed);

        Game.Click("Item 3", 800, 300);
        RaycastHit onFree = Game.Aim(800, 300);
        // A chunk's origin is its id times 8, so truncating the hit point's offset from that
        // origin gives the cell the Item 1 click should fill.
        Vector3 origin = Chunk.getChunkId(onFree.point) * 8, inside = onFree.point - origin;
        Game.Click("Item 1", 800, 300);
        Assert.Equal(1, Game.Block(origin + new Vector3((int)inside.x, (int)inside.y, (int)inside.z)));
    }

    [Fact]
    public void StopSavesTheWorldAndHostBringsItBack()
    {
        Game.Host();
        RaycastHit hit = Game.Aim(640, 360);
        Vector3 cell = Game.Round(hit.point + hit.normal * 0.5f);
        Game.Click("Item 1", 640, 360);
        Game.Click("Item 3", 800, 300);
        Vector3 free = EntityManager.entities[EntityManager.entities.Count - 1].transform.position;
        EngineLoop.Enter("Stop");
        // Stop is given three frames to shut the server down before that is checked.
        EngineLoop.Step(3);
        Assert.False(UnityEngine.Networking.NetworkServer.active);

        EngineLoop.Enter("Host");
        EngineLoop.Step(30);
        Assert.Equal(1, Game.Block(cell));
        // The free block is matched within 0.02 of its old position rather than exactly, so a
        // small drift through saving and loading still passes.
        Assert.Contains(EntityManager.entities, e => e.id == 0 && (e.transform.position - free).magnitude < 0.02f);
    }

    [Fact]
    public void PutBlockAcrossAChunkEdgeEditsTheNeighbourCell()
    {
        Game.Load();
        Chunk.Init();
        Chunk a = Game.NewChunk(Vector3.zero), b = Game.NewChunk(new Vector3(8, 0, 0));
        EngineLoop.Step(2);
        Mesh meshA = a.mf.sharedMesh, meshB = b.mf.sharedMesh;
        // A put at x 7.5 lands at world x 8, which is cell 0 of chunk b because chunks are 8 wide.
        // The Differ records the world cell, and both chunks get new meshes after two more frames.
        Vector3 cell = a.putBlock(new Vector3(7.5f, 100.2f, 3.3f), Vector3.right, 1, Vector3.right);
        Assert.Equal(new Vector3(8, 100, 3), cell);
        Assert.Equal(1, b.blocks[0, 100, 3]);
        Assert.Equal(0, a.blocks[7, 100, 3]);
        Differ d = Chunk.differs[Chunk.differs.Count - 1];
        Assert.Equal(new Vector3(8, 100, 3), new Vector3(d.x, d.y, d.z));
        EngineLoop.Step(2);
        Assert.NotSame(meshA, a.mf.sharedMesh);
        Assert.NotSame(meshB, b.mf.sharedMesh);
    }

    [Fact]
    public void RemovalOnASlopeRemovesTheCellOneStepAlongTheRay()
    {
        Game.Load();
        Chunk.Init();
        Chunk c = Game.NewChunk(Vector3.zero);
        c.blocks[3, 50, 3] = 1;
        // The point (2.6, 50.6, 3) lies in cell (2, 50, 3), yet the expected result is its
        // neighbour (3, 50, 3), which held block 1 and must end empty.
        Assert.Equal(new Vector3(3, 50, 3), c.putBlock(new Vector3(2.6f, 50.6f, 3), new Vector3(-1, 1, 0).normalized, 0, new Vector3(1, -1, 0).normalized));
        Assert.Equal(0, c.blocks[3, 50, 3]);
    }
}
