/// <summary>
/// How Chunk generates terrain: noise mountains, or flat ground.
/// </summary>
public static class GenerationType
{
    public const int MOUNTAIN = 0;
    public const int FLAT = 1;
}
