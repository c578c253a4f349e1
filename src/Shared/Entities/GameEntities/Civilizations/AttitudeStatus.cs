/*
 * Attitudes ranked from Hostile, 0, up to Ally, 4, in rising order.
 */
namespace Fenvivel.Shared.Entities.GameEntities.Civilizations
{
    public enum AttitudeStatus
    {
        Hostile,
        Cautious,
        Neutral,
        Friendly,
        Ally
    }
}
