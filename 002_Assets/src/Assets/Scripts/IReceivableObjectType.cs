/// <summary>
/// Kinds of receivable objects; each IReceivableObject returns one from GetReceivableObjectType.
/// </summary>
public enum IReceivableObjectType
{
    AncientWeapon,
    ModernWeapon,
    Shield,
    SupportEquipment,
    Helmet,
    ChestPlate,
    ArmPlate,
    LegPlate,
    Hostage,
    InvokeInteract
}
