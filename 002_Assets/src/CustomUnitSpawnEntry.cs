/*
 * Plain data record pairing two integers and a unit side with one custom unit's data.
 */
using UnityEngine;

public class CustomUnitSpawnEntry
{
	public int item1;
	public Unit.UnitType item2;
	public int item3;
	public CustomUnitCreator.CustomUnitData item4;

    public CustomUnitSpawnEntry(int item1, Unit.UnitType item2, int item3, CustomUnitCreator.CustomUnitData item4)
    {
        this.item1 = item1;
        this.item2 = item2;
        this.item3 = item3;
        this.item4 = item4;
    }

    /// <summary>
    /// Leaves every field at its default: zero integers, the enum's zero value and null unit data.
    /// </summary>
    public CustomUnitSpawnEntry()
    {

    }
}
