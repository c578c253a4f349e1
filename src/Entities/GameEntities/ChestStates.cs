/*
 * Chest states; Closed is zero, the value of an unset field.
 */
namespace Fenvivel.Entities.GameEntities
{
    public enum ChestStates
    {
        Closed,
        Opened,
        Locked
    }
}
