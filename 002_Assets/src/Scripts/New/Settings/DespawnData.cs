// How long dead units, dropped objects, blood and magazines stay before they are destroyed (the "DespawnSpeed" setting)
public static class DespawnData
{
    public enum DespawnSpeed
    {
        Fast,
        Normal,
        Slow
    }

    /// <summary>
    /// Pairs of seconds, written only by SetCurrentDespawnSpeed.
    /// </summary>
    public static float minUnitTime, maxUnitTime;
    public static float minBodyPartTime, maxBodyPartTime;
    public static float minObjectTime, maxObjectTime;
    public static float minBloodTime, maxBloodTime;
    public static float minMagazineTime, maxMagazineTime;

    /// <summary>
    /// Reads the saved setting when the class is first used, so the times are set before any read.
    /// </summary>
    static DespawnData()
    {
        SetCurrentDespawnSpeed(Settings.despawnSpeed);
    }

    public static void SetCurrentDespawnSpeed(DespawnSpeed speed)
    {
        // Fast gives a quarter and Normal half of the Slow times, so on Normal a unit stays
        // between 20 and 30 seconds.
        float f = speed == DespawnSpeed.Fast ? 0.25f : speed == DespawnSpeed.Normal ? 0.5f : 1f;
        minUnitTime = 40f * f;
        maxUnitTime = 60f * f;
        minBodyPartTime = 40f * f;
        maxBodyPartTime = 60f * f;
        minObjectTime = 30f * f;
        maxObjectTime = 45f * f;
        minBloodTime = 20f * f;
        maxBloodTime = 30f * f;
        minMagazineTime = 10f * f;
        maxMagazineTime = 15f * f;
    }
}
