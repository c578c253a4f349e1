/*
 * Fishes is a placeable, improvable terrain feature on water blocks that yields food. Initialize
 * sets its fixed properties and animations, then calls UpdateState so the food count already
 * matches IsImproved.
 */
using System;
using Fenvivel.Utils;
using Fenvivel.ContentRuntime.Animations;

namespace Fenvivel.Entities.GameEntities
{
    [Serializable]
    public class Fishes : TerrainFeature
    {

        public Fishes()
            : base()
        {

        }


        public override bool Initialize()
        {
            if (base.Initialize())
            {
                IsPlaceable = true;

                MovementCost = 0;

                Caption = "手谈鱼";

                PlacedBlockType = Blocks.Water;

                IsSolid = true;
                VisibilityBonus = 0;

                LoadAnimations("Content/Animations/entitiesanimations.achx");

                Improvable = true;

                unimprovedAnimation = this.animations.Find(item => item.Name == "Fishes");

                improvedAnimation = this.animations.Find(item => item.Name == "FishesImproved");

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
            // Improving triples the food, from 1 when unimproved to 3 when improved;
            // base.UpdateState runs first, so these counts are written after it.
            if (this.IsImproved)
                this.Yield.Food.Count = 3;
            else
                this.Yield.Food.Count = 1;
        }

    }
}
