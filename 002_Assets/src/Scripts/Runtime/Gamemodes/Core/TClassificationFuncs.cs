/*
 * Implements the TClassification tests as bit mask checks on the target's UClassification. Every
 * test has the same four-argument signature, but none reads the searcher's classification and only
 * TC_Units_On_Walkable_Surface reads the areas. None tests distance, so the follow range and far
 * range halves of an entry rest on one test.
 */
namespace AncientWarfare3.AW3AI
{
    // The tests behind TClassification: (target's classification, searcher's classification, target's node area, searcher's node area).
    public static class TClassificationFuncs
    {
        /// <summary>
        /// Any of these flags makes a target not a unit. For example, a building (8) fails
        /// TC_All_Units because 8 &amp; NotAUnit is not zero.
        /// </summary>
        private const UClassification NotAUnit = UClassification.Is_Building | UClassification.Is_Ladder_Attach_Point | UClassification.Is_Waypoint;
        private const UClassification Vehicle = UClassification.Is_Ground_Vehicle | UClassification.Is_Air_Vehicle;

        public static bool TC_All_Units(UClassification t, UClassification o, int ta, int oa) => (t & NotAUnit) == 0;
        /// <summary>
        /// This test also rejects vehicles: a ground vehicle on terrain (64 | 1 = 65) passes
        /// TC_All_Units but fails here.
        /// </summary>
        public static bool TC_Units(UClassification t, UClassification o, int ta, int oa) => (t & (NotAUnit | Vehicle)) == 0;
        public static bool TC_Buildings(UClassification t, UClassification o, int ta, int oa) => UClassificationHelper.HasFlag(t, UClassification.Is_Building);
        public static bool TC_Units_On_Ground(UClassification t, UClassification o, int ta, int oa) => TC_Units(t, o, ta, oa) && UClassificationHelper.HasFlag(t, UClassification.Is_On_Terrain);
        public static bool TC_Vehicles(UClassification t, UClassification o, int ta, int oa) => (t & NotAUnit) == 0 && (t & Vehicle) != 0;
        /// <summary>
        /// Unlike TC_Vehicles, this test and TC_Air_Vehicles check only the one vehicle flag,
        /// without the NotAUnit check.
        /// </summary>
        public static bool TC_Ground_Vehicles(UClassification t, UClassification o, int ta, int oa) => UClassificationHelper.HasFlag(t, UClassification.Is_Ground_Vehicle);
        public static bool TC_Air_Vehicles(UClassification t, UClassification o, int ta, int oa) => UClassificationHelper.HasFlag(t, UClassification.Is_Air_Vehicle);
        public static bool TC_Units_On_Ship(UClassification t, UClassification o, int ta, int oa) => TC_Units(t, o, ta, oa) && UClassificationHelper.HasFlag(t, UClassification.Is_On_Ship);
        public static bool TC_Units_On_Climbable_Objects(UClassification t, UClassification o, int ta, int oa) => TC_Units(t, o, ta, oa) && UClassificationHelper.HasFlag(t, UClassification.Is_On_Climbable_Object);
        public static bool TC_Ladder_Attach_Points(UClassification t, UClassification o, int ta, int oa) => UClassificationHelper.HasFlag(t, UClassification.Is_Ladder_Attach_Point);
        // Units the searcher can walk to: in the same connected area of the navigation grid.
        public static bool TC_Units_On_Walkable_Surface(UClassification t, UClassification o, int ta, int oa) => TC_Units(t, o, ta, oa) && ta != -1 && ta == oa;
    }
}
