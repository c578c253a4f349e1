/*
 * Serializable reply record: the message type answered, the answer kind, and its text.
 */
using Fenvivel.Shared.Entities.GameEntities;
using System;

namespace Fenvivel.Shared.Entities.UI
{
    [Serializable]
    class DiplomacyAnswer
    {
        public DiplomaticMessageType AnswerToMessage;
        public DiplomacyAnswerType AnswerType;
        public string Text;
    }
}
