/*
 * Serializable notification data naming a civilization-menu tab, a diplomatic relation and message
 * type, and whether to show it instantly; setters are internal to this assembly.
 */
using Microsoft.Xna.Framework;
using Fenvivel.Shared.Entities.GameEntities.Civilizations;
using Fenvivel.Shared.Entities.GameEntities;
using System;

namespace Fenvivel.Shared.Entities.UI
{
    [Serializable]
    public class Notification
    {
        public CivMenuTabs CivTab { get; internal set; }
        public DiplomaticRelation DiplomaticRelation { get; internal set; }
        public DiplomaticMessageType DiploMessage { get; internal set; }
        public bool InstantShow { get; internal set; }
    }
}
