/*
 * Display states of the turn button; Normal is zero, the default value.
 */
namespace Fenvivel.Shared.Entities.UI
{
    public enum TurnButtonStates
    {
        Normal,
        Glow,
        Disabled,
        Cycle
    }
}
