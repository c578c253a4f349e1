/*
 * A mine terrain feature that starts improved, costs no movement, places a Mountain block and
 * shows the same Mine animation whether improved or not. Its draw order 999999990 is above the
 * 9999999 of the resources. Initialize ends with UpdateState, so the stone yield is already set
 * when it returns true.
 */
using CocosSharp;
using Microsoft.Xna.Framework;
using Fenvivel.ContentRuntime.Animations;
using Fenvivel.Utils;
using System;

namespace Fenvivel.Entities.GameEntities
{
    [Serializable]
    public class Mine : TerrainFeature
    { 
        public Mine()
        {
        }

        public override bool Initialize()
        {
            if (base.Initialize())
            {
                IsPlaceable = true;
                MovementCost = 0;
                Caption = "矿藏";
                PlacedBlockType = Blocks.Mountain;
                IsSolid = true;
                VisibilityBonus = 0;
                LoadAnimations("Content/Animations/entitiesanimations.achx");
                IsImproved = true;
                unimprovedAnimation = animations.Find(item => item.Name == "Mine");
                improvedAnimation = animations.Find(item => item.Name == "Mine");
                CurrentAnimation = improvedAnimation;
                Node.ZOrder = 999999990;
                
                Node.Scale = 1;
                UpdateState();
                return true;
            }
            return false;
        }

        public override void UpdateState()
        {
            base.UpdateState();
            // Runs after the base update, so a stone yield of 2 replaces any value the base wrote.
            // An unimproved mine keeps the base value.
            if (IsImproved)
                Yield.Stone.Count = 2;
        }
    }
}
