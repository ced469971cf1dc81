/*
 * Tests drive a hosted game by feeding input strings to EngineLoop.Enter and advancing frames with
 * EngineLoop.Step, then check the player's pose, the camera's local placement, chunk streaming and
 * chunk-id rounding. Each movement test starts from Game.Host and reads state only after stepping,
 * so results depend on how many frames each input stays active.
 */
using UnityEngine;
using Xunit;

public class PlayTests
{
    /// <summary>
    /// Scans the column from the top layer down to the first nonzero block and returns that block's
    /// centre height; it relies on the column holding some solid block.
    /// </summary>
    static float Ground(Vector3 p)
    {
        int k = Chunk.MAX_HEIGHT - 1;
        while (Game.Block(Game.Round(new Vector3(p.x, k, p.z))) == 0) k--;
        return k + 0.5f;
    }

    [Fact]
    public void HostBuildsTheWorldAroundThePlayerWhoLandsOnIt()
    {
        PlayerMovement p = Game.Host();
        for (int i = -10; i <= 10; i++)
        {
            for (int j = -10; j <= 10; j++)
            {
                Assert.NotNull(Chunk.chunks[new Vector3(i, 0, j)].mf.sharedMesh);
            }
        }
        Assert.True(p.GetComponent<CharacterController>().isGrounded);
        // Feet sit one unit below the transform, so they must lie within one unit above the top
        // block's centre.
        float feet = p.transform.position.y - 1;
        Assert.InRange(feet, Ground(p.transform.position), Ground(p.transform.position) + 1);
    }

    [Fact]
    public void PlayerTurnsWalksAlongItsHeadingAndJumps()
    {
        PlayerMovement p = Game.Host();
        EngineLoop.Enter("axis Horizontal 1");
        EngineLoop.Step(30);
        EngineLoop.Enter("axis Horizontal 0");
        EngineLoop.Step(1);
        // Thirty frames of full right input turn the heading to 90 degrees, checked to one decimal
        // place.
        Assert.Equal(90, p.transform.eulerAngles.y, 1);
        Vector3 start = p.transform.position;
        EngineLoop.Enter("axis Vertical 1");
        EngineLoop.Step(10);
        EngineLoop.Enter("axis Vertical 0");
        EngineLoop.Step(10);
        // At heading 90 degrees, ten frames of forward input and ten idle frames move 5 units
        // along +x with no drift in z.
        Assert.Equal(5, p.transform.position.x - start.x, 1);
        Assert.Equal(start.z, p.transform.position.z, 1);

        float ground = p.transform.position.y;
        EngineLoop.Enter("press Jump");
        EngineLoop.Step(10);
        Assert.True(p.transform.position.y > ground + 2);
        // Forty more frames bring the player back to the take-off height.
        EngineLoop.Step(40);
        Assert.Equal(ground, p.transform.position.y, 2);
        Assert.True(p.GetComponent<CharacterController>().isGrounded);
    }

    [Fact]
    public void ViewButtonMovesTheCameraThroughItsThreePlaces()
    {
        PlayerMovement p = Game.Host();
        Assert.Equal(new Vector3(0, 5, -5), Camera.main.transform.localPosition);
        EngineLoop.Enter("View");
        EngineLoop.Step(2);
        Assert.Equal(new Vector3(0, 3, -6), Camera.main.transform.localPosition);
        EngineLoop.Enter("View");
        EngineLoop.Step(2);
        // The third press gives a view at head height that shares the player's rotation.
        Assert.Equal(new Vector3(0, 0.7f, 0), Camera.main.transform.localPosition);
        Assert.Equal(p.transform.rotation, Camera.main.transform.rotation);
    }

    [Fact]
    public void ChunksStreamInAroundAPlayerFarFromTheStart()
    {
        PlayerMovement p = Game.Host();
        p.transform.position = new Vector3(120, 60, -40);
        // Position (120, -40) falls in chunk (15, -5) since each chunk spans 8 units, so a 9 by 9
        // ring around it must be finished after 150 frames.
        EngineLoop.Step(150);
        for (int i = -4; i <= 4; i++)
        {
            for (int j = -4; j <= 4; j++)
            {
                Assert.True(Chunk.chunks[new Vector3(15 + i, 0, -5 + j)].done);
            }
        }
    }

    [Fact]
    public void ChunkIdsFloorNegativePositions()
    {
        // Ids floor the position divided by 8: -0.5 gives -1 and -8.5 gives -2, while the height
        // is dropped to 0.
        Assert.Equal(new Vector3(-1, 0, -2), Chunk.getChunkId(new Vector3(-0.5f, 30, -8.5f)));
        Assert.Equal(new Vector3(-1, 0, 0), Chunk.getChunkId(new Vector3(-8, 0, 7.9f)));
        Assert.Equal(new Vector3(1, 0, -1), Chunk.getChunkId(new Vector3(8, 0, -1)));
    }
}
