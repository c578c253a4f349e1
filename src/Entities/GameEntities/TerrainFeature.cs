/*
 * Defines a terrain entity that shows an improved or an unimproved animation. Its state is
 * refreshed whenever it is attached to a tile.
 */
using CocosSharp;
using Microsoft.Xna.Framework;
using Fenvivel.Shared.Entities.GameEntities.TerrainFeatures;
using Fenvivel.Utils;
using System;
using System.Xml.Serialization;

namespace Fenvivel.Entities.GameEntities
{
    [Serializable]
    public class TerrainFeature:GameEntity
    {
        protected Fenvivel.ContentRuntime.Animations.Animation unimprovedAnimation;
        protected Fenvivel.ContentRuntime.Animations.Animation improvedAnimation;
        public bool IsImproved;
        public ResourceYield Yield;
        public bool Improvable = false;
        public float DefenseBonus = 0;

        public TerrainFeature()
        {
         
        }

        public override bool Initialize()
        {
            if (base.Initialize())
            {
                // Initialize always replaces Yield with a new ResourceYield, so values set before
                // this call are lost.
                Node.ZOrder = 999999987;
               
                Yield = new ResourceYield();
             
                return true;
            }
            return false;
        }

      
        /// <summary>
        /// Returns early when not attached. Otherwise it picks the animation from IsImproved,
        /// clears SingleAnimationPerformed, makes the node visible and restarts the sprite
        /// animation at time 0.
        /// </summary>
        public virtual void UpdateState()
        {
            if (AttachedToTile == null)
                return;

            if (IsImproved)
                CurrentAnimation = improvedAnimation;
            else
                CurrentAnimation = unimprovedAnimation;
            SingleAnimationPerformed = false;
            Node.Visible = true;
            PerformSpriteAnimation(0, true);
        }

        internal override bool Attach(Tile tile, bool playSound = true)
        {
            // UpdateState runs even when the base attach fails; its null check on AttachedToTile
            // then decides whether anything changes.
            var success = base.Attach(tile, playSound);
            UpdateState();
            return success;
        }
        
    }
}
