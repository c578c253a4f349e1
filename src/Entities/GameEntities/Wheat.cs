/*
 * Sets up a solid, placeable wheat feature with unimproved and improved animations and a food
 * yield tied to IsImproved: 2 when unimproved, 3 when improved. The food count set early in
 * Initialize is written again by the closing UpdateState call.
 */
using CocosSharp;
using Fenvivel.ContentRuntime.Animations;
using System;

namespace Fenvivel.Entities.GameEntities
{
    [Serializable]
    public class Wheat : TerrainFeature
    {
        public Wheat() : base() { }

        public override bool Initialize()
        {
            if (base.Initialize())
            {
                IsPlaceable = true;
                Yield.Food.Count = 2;
                MovementCost = 0;

                Improvable = true;
                Caption = "小麦";
                PlacedBlockType = Blocks.Mountain;
                IsSolid = true;
                VisibilityBonus = 0;
                LoadAnimations("Content/Animations/entitiesanimations.achx");
                unimprovedAnimation = animations.Find(item => item.Name == "Wheat");
                improvedAnimation = animations.Find(item => item.Name == "WheatImproved");
                CurrentAnimation = unimprovedAnimation;
                Node.Scale = 1f;
                // Calling UpdateState last makes the yield follow IsImproved as it stands after
                // setup.
                UpdateState();
                return true;
            }
            return false;
        }

        public override void UpdateState()
        {
            base.UpdateState();
            
            if(IsImproved)
            {
                Yield.Food.Count = 3;
            }
            else
            {
                Yield.Food.Count = 2;
            }
        }
    }
}
