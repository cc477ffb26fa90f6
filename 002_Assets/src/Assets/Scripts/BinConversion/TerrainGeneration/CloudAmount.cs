//The number of clouds placed (three times as many on a large terrain)
public enum CloudAmount
{
    None = 0,
    Middle = 25
}
