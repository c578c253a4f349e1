/*
 * Kinds of diplomatic modifier; War is zero, the enum's default value.
 */
namespace Fenvivel.Shared.Entities.GameEntities.Civilizations
{
    public enum DiplomaticModifierType
    {
        War,
        Peace,
        BorderTensions,
        TradeAggrement
    }
}
