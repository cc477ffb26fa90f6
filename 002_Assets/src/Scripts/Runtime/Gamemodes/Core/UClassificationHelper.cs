namespace AncientWarfare3.AW3AI
{
    public static class UClassificationHelper
    {
        // True when all the given flags are set (without Enum.HasFlag's boxing: it runs in the manager's loop).
        public static bool HasFlag(UClassification value, UClassification flag) => (value & flag) == flag;
    }
}
