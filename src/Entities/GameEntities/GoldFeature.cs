/*
 * GoldFeature is a placeable, improvable mountain feature that yields gold and switches between an
 * unimproved animation and a mine animation. Initialize ends with UpdateState, which sets the gold
 * count from IsImproved.
 */
using System;
using Fenvivel.ContentRuntime.Animations;

namespace Fenvivel.Entities.GameEntities
{
    [Serializable]
    public  class GoldFeature : TerrainFeature
    {

        public GoldFeature()
            : base()
        {

        }

        public override bool Initialize()
        {
            if (base.Initialize())
            {
                IsPlaceable = true;

                // Overwritten by the UpdateState call at the end of Initialize, so a fresh
                // unimproved feature yields 2, not 1.
                Yield.Gold.Count = 1;

                MovementCost = 0;

                Improvable = true;

                Caption = "金币";

                PlacedBlockType = Blocks.Mountain;

                IsSolid = true;
                VisibilityBonus = 0;

                LoadAnimations("Content/Animations/entitiesanimations.achx");


                // Same z-order as the other mountain features, one below Deer.
                Node.ZOrder = (int)Tile.TileZIndex.Feature + (int)Tile.TileZIndex.Feature;


                unimprovedAnimation = this.animations.Find(item => item.Name == "GoldFeature");

                improvedAnimation = this.animations.Find(item => item.Name == "GoldMine");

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
            // Improving raises the gold from 2 to 6.
            if (this.IsImproved)
                this.Yield.Gold.Count = 6;
            else
                this.Yield.Gold.Count = 2;
        }

    }
}
