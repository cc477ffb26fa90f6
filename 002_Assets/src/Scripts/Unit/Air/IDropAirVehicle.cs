// An air vehicle that carries units and drops them over a position (the editor fills it with units).
public interface IDropAirVehicle
{
    int UnitTransportSpace { get; }
    Unit.UnitType CurrentUnitType { get; }
    CustomBattleEditorUnit CurrentCustomBattleEditorUnit { get; }
    CustomBattleData.CustomBattleObject.DropPlaneData CurrentDropPlaneData { set; }
    EquipmentPanel.EquipmentPanelData CurrentPlayerEquipmentData { set; }
}
