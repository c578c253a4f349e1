/*
 * IronFeautre is a placeable, improvable mountain feature that yields iron, and tools as well once
 * improved. Initialize sets fixed properties and both animations, then calls UpdateState so the
 * yields follow IsImproved.
 */
using System;
using Fenvivel.ContentRuntime.Animations;
using Fenvivel.Entities.GameEntities;
using Fenvivel.Utils;

namespace Fenvivel.Entities.GameEntities
{
    [Serializable]
    public class IronFeautre : TerrainFeature
    {

        public IronFeautre()
            : base()
        {
        }


        public override bool Initialize()
        {
            if (base.Initialize())
            {
                IsPlaceable = true;

                MovementCost = 0;

                Caption = "铁";

                PlacedBlockType = Blocks.Mountain;

                IsSolid = true;
                VisibilityBonus = 0;

                LoadAnimations("Content/Animations/entitiesanimations.achx");

                Improvable = true;
                Node.ZOrder = (int)Tile.TileZIndex.Feature + (int)Tile.TileZIndex.Feature;

                unimprovedAnimation = this.animations.Find(item => item.Name == "IronFeature");

                improvedAnimation = this.animations.Find(item => item.Name == "IronMine");

                CurrentAnimation = unimprovedAnimation;

                this.Node.Scale = 1;

                // Called last, so the yield counts reflect IsImproved as soon as Initialize
                // returns.
                this.UpdateState();
                return true;
            }
            return false;
        }

        public override void UpdateState()
        {
            base.UpdateState();
            // Improved gives 5 iron and 2 tools; unimproved gives 1 iron and does not touch
            // Tools.Count, so the tools stay at whatever base.UpdateState or an earlier call left.
            if (this.IsImproved)
            {
                this.Yield.Iron.Count = 5;
                this.Yield.Tools.Count = 2f;
            }
            else
                this.Yield.Iron.Count = 1;
        }
    }
}
