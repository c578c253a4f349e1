/*
 * Kinds of diplomatic message between civilizations; FirstContact is zero, the value any unset
 * field reads.
 */
namespace Fenvivel.Shared.Entities.GameEntities
{
	public enum DiplomaticMessageType
	{
		FirstContact,
		Greetings,
		DeclaredWarOn,
		DeclaresWar,
		Goodbye,
		EndConversation,
		MadePeace,
		GreetingsWar,
		TradeAggrementSigned,
		TradeAggrementRejected,
		TradeAggrement,
		NotContentWithAnswer,
		ContentWithAnswer
	}
}
