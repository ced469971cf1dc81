/*
 * Tests check that generated terrain matches a Perlin-noise height formula, that flat generation
 * builds its layers and places creatures on top, and that chunks, their edits and entities come
 * back unchanged after saving and loading. Each test starts with Game.Load, and chunk tests also
 * call Chunk.Init before making chunks.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class SaveTests
{
    [Fact]
    public void ChunkGeneratesMountainColumns()
    {
        Game.Load();
        Chunk.Init();
        Chunk c = Game.NewChunk(new Vector3(-16, 0, 24));
        for (int i = 0; i < 8; i++)
        {
            for (int j = 0; j < 8; j++)
            {
                // The chunk's argument is its world origin, so local column (i, j) sits at world
                // (i - 16, j + 24).
                float x = i - 16, z = j + 24;
                float baseV = Mathf.PerlinNoise(x * 0.01f, z * 0.01f);
                float mountain = Mathf.PerlinNoise(x * 0.001f, z * 0.001f);
                float landSize = Mathf.PerlinNoise(x * 0.1f, z * 0.1f);
                float d = System.Math.Max(mountain - 0.5f, 0);
                // d is zero wherever the mountain noise is at most 0.5, which leaves only mountain
                // * 7 + baseV * 5 + 10.
                int height = (int)(baseV * d * 400 + landSize * d * 25 + mountain * 7 + baseV * 5) + 10;
                for (int k = 0; k < Chunk.MAX_HEIGHT; k++)
                {
                    // Below the top block every layer is 2, the top layer is 1 and everything
                    // above is 0.
                    Assert.Equal(k < height - 1 ? 2 : k == height - 1 ? 1 : 0, c.blocks[i, k, j]);
                }
            }
        }
    }

    [Fact]
    public void FlatChunkSpawnsItsCreaturesOnTheGround()
    {
        Game.Load();
        Chunk.Init();
        float x = 0;
        while (Mathf.PerlinNoise((x + 300) * 0.0183f, 300 * 0.0183f) >= 0.3f) x += 8;
        Chunk.terrainGenerationType = GenerationType.FLAT;
        try
        {
            Chunk c = Game.NewChunk(new Vector3(x, 0, 0));
            Assert.Equal(new byte[] { 2, 1, 0 }, new[] { c.blocks[5, 19, 2], c.blocks[5, 20, 2], c.blocks[5, 21, 2] });
        }
        finally
        {
            // Restoring the generation type in finally keeps later tests on mountain terrain even
            // if the assertion fails.
            Chunk.terrainGenerationType = GenerationType.MOUNTAIN;
        }
        Assert.Equal(2, EntityManager.entities.Count);
        // The two creatures stand at height 21, just above the top block at layer 20.
        Assert.All(EntityManager.entities, e => Assert.Equal(21, e.transform.position.y));
    }

    [Fact]
    public void ChunkSaveThenLoadGivesBackBlocksAndEdits()
    {
        Game.Load();
        Chunk.Init();
        Chunk c = Game.NewChunk(new Vector3(8, 0, -8));
        c.blocks[3, 100, 4] = 2;
        // Listing the chunk as updated makes SaveData write its edited block.
        Chunk.updatedchunks.Add(c);
        Chunk.differs.Add(new Differ(11, 100, -4, 2));
        Chunk.differs.Add(new Differ(-3, 20, 5, 0));
        Chunk.SaveData();

        // Clearing the list makes Init read it back from the saved data, in the order it was
        // added.
        Chunk.differs = null;
        Chunk.Init();
        Assert.Equal(new[] { "11,100,-4,2", "-3,20,5,0" }, Chunk.differs.ConvertAll(e => e.x + "," + e.y + "," + e.z + "," + e.type));
        Chunk again = Game.NewChunk(new Vector3(8, 0, -8));
        Assert.Equal(c.blocks, again.blocks);
        Assert.Contains(again, Chunk.updatedchunks);
    }

    [Fact]
    public void EntitiesSaveThenLoadSkippingAnEntryWithoutPrefab()
    {
        Game.Load();
        EntityManager.Spawn(0, 0, new Vector3(1.237f, 20.5f, -3.001f), Quaternion.Euler(0, 90, 0));
        EntityManager.Spawn(0, 1, new Vector3(4, 5, 6), Quaternion.identity);
        EntityManager.Spawn(0, 1, new Vector3(-7.5f, 8, 9.25f), Quaternion.identity);
        Entity first = EntityManager.entities[0];
        first.hp = 7;
        first.age = 30;
        first.v1 = -1;
        first.v2 = 2;
        first.v3 = 300000;
        // The test treats id 9 as an entry with no prefab, so loading drops this entity.
        EntityManager.entities[1].id = 9;
        EntityManager.SaveData();

        EntityManager.LoadData();
        List<Entity> loaded = EntityManager.entities;
        Assert.Equal(2, loaded.Count);
        Assert.Equal(new[] { 0, 0, 7, 30, -1, 2, 300000 }, new[] { loaded[0].type, loaded[0].id, loaded[0].hp, loaded[0].age, loaded[0].v1, loaded[0].v2, loaded[0].v3 });
        // Coordinates are floored to hundredths: 1.237 becomes 1.23 and -3.001 becomes -3.01.
        Assert.Equal(new Vector3(1.23f, 20.5f, -3.01f), loaded[0].transform.position);
        Assert.Equal(90, loaded[0].transform.eulerAngles.y, 2);
        Assert.Equal(1, loaded[1].id);
        Assert.Equal(new Vector3(-7.5f, 8, 9.25f), loaded[1].transform.position);
    }
}
