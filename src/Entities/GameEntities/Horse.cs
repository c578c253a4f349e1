/*
 * Sets up a solid, placeable horse terrain feature with separate animations for the unimproved and
 * improved states, and ties its yields to IsImproved. Initialize calls UpdateState last, so the
 * food and horse counts match the starting state. Food stays 1 either way; the horse count is 2
 * only while the feature is improved.
 */
using CocosSharp;
using Fenvivel.ContentRuntime.Animations;
using System;

namespace Fenvivel.Entities.GameEntities
{
    [Serializable]
    public class Horse : TerrainFeature
    {
        public Horse() : base() { }

        public override bool Initialize()
        {
            if (base.Initialize())
            {
                IsPlaceable = true;
                MovementCost = 0;
                Caption = "马";
                PlacedBlockType = Blocks.Mountain;
                IsSolid = true;
                VisibilityBonus = 0;
                LoadAnimations("Content/Animations/entitiesanimations.achx");
                Improvable = true;
                unimprovedAnimation = animations.Find(item => item.Name == "HorseFeature");
                improvedAnimation = animations.Find(item => item.Name == "HorseImproved");
                CurrentAnimation = unimprovedAnimation;
                Node.Scale = 1f;
                UpdateState();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Improving the tile adds 2 horses, which go again when IsImproved goes back to false.
        /// </summary>
        public override void UpdateState()
        {
            // The base update runs first, so the counts below are the final values.
            base.UpdateState();
            
            if(IsImproved)
            {
                Yield.Food.Count = 1;
                Yield.Horse.Count = 2;
            }
            else
            {
                Yield.Food.Count = 1;
                Yield.Horse.Count = 0;
            }
        }
    }
}
