/*
 * Serializable pairing of a diplomatic message type with its text.
 */
using System;

namespace Fenvivel.Shared.Entities.GameEntities
{
    [Serializable]
    public class DiploMessage
    {
        public DiplomaticMessageType Type;
        public string Text;
    }
}
