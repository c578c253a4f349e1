/*
 * StoneFeautre is a placeable, improvable mountain feature that yields stone, plus tools once it
 * becomes a quarry. Initialize sets fixed properties and both animations, then calls UpdateState
 * so the yields follow IsImproved.
 */
using System;
using Fenvivel.ContentRuntime.Animations;
using Fenvivel.Entities.GameEntities;
using Fenvivel.Utils;
using Fenvivel.Scenes;

namespace Fenvivel.Entities.GameEntities
{
    [Serializable]
    public class StoneFeautre : TerrainFeature
    {

        public StoneFeautre()
            : base()
        {
        }


        public override bool Initialize()
        {
            if (base.Initialize())
            {
                IsPlaceable = true;

                MovementCost = 0;

                Caption = "石头";

                PlacedBlockType = Blocks.Mountain;

                IsSolid = true;
                VisibilityBonus = 0;

                LoadAnimations("Content/Animations/entitiesanimations.achx");

                Improvable = true;

                Node.ZOrder = (int)Tile.TileZIndex.Feature + (int)Tile.TileZIndex.Feature;

                unimprovedAnimation = this.animations.Find(item => item.Name == "StoneFeature");

                improvedAnimation = this.animations.Find(item => item.Name == "StoneQuarry");

                CurrentAnimation = unimprovedAnimation;

                this.Node.Scale = 1;

                // Runs after the animations are assigned, as the last step before returning true.
                this.UpdateState();
                return true;
            }
            return false;
        }

        public override void UpdateState()
        {
            base.UpdateState();
            // Improved gives 5 stone and 1 tool, half of IronFeautre's 2; unimproved gives 1 stone
            // and leaves Tools.Count as base.UpdateState or an earlier call set it.
            if (this.IsImproved)
            {
                this.Yield.Stone.Count = 5;
                this.Yield.Tools.Count = 1f;
            }
            else
                this.Yield.Stone.Count = 1;
        }
    }
}
