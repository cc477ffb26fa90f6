/// <summary>
/// Static class whose parameterless Validate method has an empty body.
/// </summary>
public static class SteamDRM
{
    public static void Validate()
    {
    }
}
