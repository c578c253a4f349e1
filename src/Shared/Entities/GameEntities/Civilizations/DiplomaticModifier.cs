/*
 * Serializable record pairing a float diplomatic modifier amount with its type and text.
 */
using System;

namespace Fenvivel.Shared.Entities.GameEntities.Civilizations
{
    [Serializable]
    public class DiplomaticModifier
    {
        public float Modifier;

        public DiplomaticModifierType Type;

        public string Text;
    }
}
