/*
 * Diplomatic states between civilizations; None is zero, the value of an unset field.
 */
namespace Fenvivel.Shared.Entities.GameEntities.Civilizations
{
    public enum DiplomaticState
    {
        None,
        Peace,
        War,
        BorderTension,
        TradeAggrement
    }
}
