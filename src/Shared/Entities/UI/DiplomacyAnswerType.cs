/*
 * Answer options in diplomacy; DeclareWar is zero, the enum's default value.
 */
namespace Fenvivel.Shared.Entities.UI
{
    public enum DiplomacyAnswerType
    {
        DeclareWar,
        MakePeace,
        GoodBye,
        AskForTradeAgreement,
        SignTradeAggrement
    }
}
