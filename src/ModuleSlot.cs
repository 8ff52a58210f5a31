/// <summary>
/// The two places a module can be worn: arm or leg.
/// </summary>
public enum ModuleSlot
{
    Arm,
    Leg
}
