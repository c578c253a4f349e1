/*
 * Chicken color variants; White is zero, the enum's default value.
 */
namespace Fenvivel.Entities.GameEntities
{
    public enum ChickenType
    {
        White,
        Black
    }
}
