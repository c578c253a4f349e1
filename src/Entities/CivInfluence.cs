/*
 * Serializable record of a civilization, its numeric ID and its float influence value.
 */
namespace Fenvivel.Entities
{
    using Shared.Entities.GameEntities;
    using System;

    [Serializable]
    public class CivInfluence
    {
        public Civilization Civ;
        public int CivID;
        public float Influence;
    }
}
