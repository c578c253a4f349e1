/*
 * SilverFeature is a placeable, improvable mountain feature that yields silver and has an
 * unimproved animation and a mine animation. Initialize ends with UpdateState, so the silver count
 * follows IsImproved.
 */
using System;
using Fenvivel.ContentRuntime.Animations;

namespace Fenvivel.Entities.GameEntities
{
    [Serializable]
    public  class SilverFeature : TerrainFeature
    {

        public SilverFeature()
            : base()
        {

        }

        public override bool Initialize()
        {
            if (base.Initialize())
            {
                IsPlaceable = true;

                // Replaced by UpdateState at the end of Initialize; for an unimproved feature the
                // value is 1 either way.
                Yield.Silver.Count = 1;

                MovementCost = 0;

                Improvable = true;

                Caption = "银";

                PlacedBlockType = Blocks.Mountain;

                IsSolid = true;
                VisibilityBonus = 0;

                LoadAnimations("Content/Animations/entitiesanimations.achx");

                // Same z-order as GoldFeature, one below Deer.
                Node.ZOrder = (int)Tile.TileZIndex.Feature + (int)Tile.TileZIndex.Feature;


                unimprovedAnimation = this.animations.Find(item => item.Name == "SilverFeature");

                improvedAnimation = this.animations.Find(item => item.Name == "SilverMine");

                CurrentAnimation = unimprovedAnimation;

                this.Node.Scale = 1;

                this.UpdateState();
                return true;
            }
            return false;
        }


        public override void UpdateState()
        {
            base.UpdateState();
            // Improving raises silver from 1 to 5; base.UpdateState runs first, so these counts
            // win.
            if (this.IsImproved)
                this.Yield.Silver.Count = 5;
            else
                this.Yield.Silver.Count = 1;
        }

    }
}
