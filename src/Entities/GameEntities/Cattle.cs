/*
 * Configures a placeable, solid cattle terrain feature with its unimproved and improved
 * animations, and derives its food yield from IsImproved. Initialize ends by calling UpdateState,
 * so the yield matches the starting state: food is 1 when unimproved and 3 when improved.
 */
using CocosSharp;
using Fenvivel.ContentRuntime.Animations;
using System;

namespace Fenvivel.Entities.GameEntities
{
    [Serializable]
    public class Cattle : TerrainFeature
    {
        public Cattle() : base() { }

        public override bool Initialize()
        {
            if (base.Initialize())
            {
                IsPlaceable = true;
                MovementCost = 0;

                Improvable = true;
                Caption = "牛";
                PlacedBlockType = Blocks.Mountain;
                IsSolid = true;
                VisibilityBonus = 0;
                LoadAnimations("Content/Animations/entitiesanimations.achx");
                unimprovedAnimation = animations.Find(item => item.Name == "Cattle");
                improvedAnimation = animations.Find(item => item.Name == "CattleImproved");
                CurrentAnimation = unimprovedAnimation;
                Node.Scale = 1f;
                UpdateState();
                return true;
            }
            return false;
        }

        public override void UpdateState()
        {
            base.UpdateState();
            
            // Written after base.UpdateState, so these food counts are the last values set.
            if(IsImproved)
            {
                Yield.Food.Count = 3;
            }
            else
            {
                Yield.Food.Count = 1;
            }
        }
    }
}
