//The number of terrain grid cells along a side (one cell is 3 m)
public enum TerrainSize
{
    Default = 100,
    Large = 200
}
