//The biome of a battle: indexes the environment data of RandomEnvironmentGenerator
public enum TerrainType
{
    Plains,
    Desert,
    Forest,
    Conifer_Forest,
    Snow_Plains,
    Snow_Conifer_Forest,
    Ocean,
    IceOcean
}
