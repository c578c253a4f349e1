/*
 * Kinds of on-screen controller; DPad is zero, the enum's default value.
 */
namespace Fenvivel.Entities.UI
{
    public enum ControllerType
    {
        DPad,
        Standard,
        NoPlannedExpansion
    }
}
