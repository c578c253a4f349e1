/*
 * Base class for tools. Subclasses fill the per-block and per-entity strength tables after base
 * Initialize creates them. Strength lookups use those tables with separate fallbacks, and Use
 * plays sounds and counts down remaining uses, reporting when the tool breaks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fenvivel.Utils;

namespace Fenvivel.Entities.GameEntities.Tools
{
    [Serializable]
    public class Tool : PhysicsEntity
    {
        /// <summary>
        /// An empty break sound and a null use sound both mean no sound is played.
        /// </summary>
        protected string brokeSound = "";
        protected string useSound;

        [Serializable]
        protected class StrengthAgainst
        {
            public Blocks ItemType;
            public int Strength;
        }

        [Serializable]
        protected class StrengthAgainstEntity
        {
            public Type EntityType;
            public int Strength;
        }

        protected List<StrengthAgainst> strengthAgainst;
        protected List<StrengthAgainstEntity> strengthAgainstEntity;

        public int Strength { get; set; }
        public int CurrentNumberOfUses { get; set; }
        public int MaxNumberOfUses { get; set; }

        public override bool Initialize()
        {
            if (base.Initialize())
            {
                // The tables exist only after Initialize, so the strength lookups need Initialize
                // to have run first.
                strengthAgainst = new List<StrengthAgainst>();
                strengthAgainstEntity = new List<StrengthAgainstEntity>();
                return true;
            }
            return false;
        }

        internal int GetStengthAgainst(Tile tile)
        {
            // The first entry matching the tile type wins, and later duplicates are ignored. With
            // no match, the general Strength is used.
            StrengthAgainst sab = strengthAgainst.FirstOrDefault(x => x.ItemType == tile.TileType);
            if (sab != null)
                return sab.Strength;
            else
                return Strength;
        }

        internal int GetStengthAgainst(GameEntity entity)
        {
            // Matches on the exact type-name string, so a subclass does not match its base's
            // entry. Unlisted enemies get 1 and every other entity gets 0, not Strength.
            StrengthAgainstEntity strengthAgainst = strengthAgainstEntity.FirstOrDefault(e => e.EntityType.ToString() == entity.GetType().ToString());
            if (strengthAgainst != null)
                return strengthAgainst.Strength;
            else if (entity is Enemy)
            {
                return 1;
            }
            return 0;
        }

        internal bool Use()
        {
            if (!string.IsNullOrEmpty(useSound))
                MC.Curr.PlaySound(useSound, 0.7f);

            // For example, starting at 3 uses, the third call returns true. Starting at 0 or
            // below, the first call already reports broken.
            CurrentNumberOfUses--;
            if (CurrentNumberOfUses <= 0)
            {
                if (!string.IsNullOrEmpty(brokeSound))
                    MC.Curr.PlaySound(brokeSound, 0.7f);
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
