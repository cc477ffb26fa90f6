//The height function of RandomEnvironmentNoise
public enum TerrainHeightType
{
    Flat,
    Plains,
    Hills,
    DesertFlat,
    MoonSurfaceFlat,
    Mountains,
    DesertHills
}
