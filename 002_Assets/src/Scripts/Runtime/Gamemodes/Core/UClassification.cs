using System;

namespace AncientWarfare3.AW3AI
{
    // What a target is and where it stands; a unit may have several flags.
    [Flags]
    public enum UClassification
    {
        None = 0,
        Is_On_Terrain = 1,
        Is_On_Ship = 2,
        Is_Ancient_AI = 4,
        Is_Building = 8,
        Is_Player = 16,
        Is_Waypoint = 32,
        Is_Ground_Vehicle = 64,
        Is_Air_Vehicle = 128,
        Is_On_Climbable_Object = 256,
        Is_Ladder_Attach_Point = 512
    }
}
