//The water generator of the terrain
public enum WaterAmount
{
    None,
    River,
    Swamp,
    Ocean,
    Beach,
    Island
}
