/*
 * Tabs of the civilization menu; None is zero, the enum's default value.
 */
namespace Fenvivel.Shared.Entities.UI
{
    public enum CivMenuTabs
    {
        None,
        Trade,
        Diplomacy,
        ContactLeader,
    }
}
