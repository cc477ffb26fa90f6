// The navigation data sets: units and vehicles. Default is the unit layer, the one that takes in the surface objects.
public enum LandMovementSystemLayer
{
    Default = 0,
    Unit = Default,
    Vehicle = 1
}
