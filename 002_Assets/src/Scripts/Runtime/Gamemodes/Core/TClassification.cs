namespace AncientWarfare3.AW3AI
{
    // One entry of a priority queue: which targets to look for, within the follow distance or anywhere (far range).
    public enum TClassification
    {
        Units_In_Follow_Range,
        Units_In_Far_Range,
        Buildings_In_Follow_Range,
        Buildings_In_Far_Range,
        Units_On_Ground_In_Follow_Range,
        Units_On_Ground_In_Far_Range,
        Vehicles_In_Follow_Range,
        Vehicles_In_Far_Range,
        Ground_Vehicles_In_Follow_Range,
        Ground_Vehicles_In_Far_Range,
        Air_Vehicles_In_Follow_Range,
        Air_Vehicles_In_Far_Range,
        Units_On_Ship_In_Follow_Range,
        Units_On_Ship_In_Far_Range,
        All_Units_In_Follow_Range,
        All_Units_In_Far_Range,
        Units_On_Climbable_Objects_In_Follow_Range,
        Units_On_Climbable_Objects_In_Far_Range,
        Ladder_Attach_Points_In_Follow_Range,
        Ladder_Attach_Points_In_Far_Range,
        Units_On_Walkable_Surface_In_Follow_Range,
        Units_On_Walkable_Surface_In_Far_Range
    }
}
