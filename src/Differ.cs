/// <summary>
/// One recorded block edit: the cell and the block type put there (0 removes).
/// </summary>
public class Differ
{
    public int x;
    public int y;
    public int z;
    public int type;

    public Differ(int x, int y, int z, int type)
    {
        this.x = x;
        this.y = y;
        this.z = z;
        this.type = type;
    }
}
