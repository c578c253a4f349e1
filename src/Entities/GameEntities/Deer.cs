/*
 * Deer is a placeable, improvable terrain feature on mountain blocks whose food yield depends on
 * its improvement state. Initialize fills in the fixed settings and picks the two animations. It
 * calls UpdateState last, so the yield already matches IsImproved when it returns.
 */
using System;
using Fenvivel.Utils;
using Fenvivel.ContentRuntime.Animations;

namespace Fenvivel.Entities.GameEntities
{
    [Serializable]
    public class Deer : TerrainFeature
    {

        public Deer()
            : base()
        {

        }

        public override bool Initialize()
        {
            if (base.Initialize())
            {
                IsPlaceable = true;

                MovementCost = 0;

                Caption = "鹿";

                PlacedBlockType = Blocks.Mountain;

                IsSolid = true;
                VisibilityBonus = 0;

                LoadAnimations("Content/Animations/entitiesanimations.achx");

                Improvable = true;
                // Twice the Feature z-index plus one, which draws it just above features such as
                // Forest or GoldFeature that use twice the Feature z-index.
                Node.ZOrder = (int)Tile.TileZIndex.Feature + (int)Tile.TileZIndex.Feature + 1;

                unimprovedAnimation = this.animations.Find(item => item.Name == "Deer");

                improvedAnimation = this.animations.Find(item => item.Name == "DeerImproved");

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
            if (this.IsImproved)
                this.Yield.Food.Count = 1;
            else
                this.Yield.Food.Count = 0;
        }

    }
}
