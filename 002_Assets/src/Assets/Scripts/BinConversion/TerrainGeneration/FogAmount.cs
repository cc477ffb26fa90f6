//Fog density steps
public enum FogAmount
{
    None,
    Light
}
