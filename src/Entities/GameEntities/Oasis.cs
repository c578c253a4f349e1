/*
 * Oasis is a placeable feature on forest blocks that gives food and a culture modifier and plays
 * one looping animation. Unlike the other features here, it sets no z-order or scale, so whatever
 * the base class left stands.
 */
using System;
using Fenvivel.ContentRuntime.Animations;

namespace Fenvivel.Entities.GameEntities
{
    [Serializable]
    public class Oasis : TerrainFeature
    {

        public Oasis()
            : base()
        {

        }

        public override bool Initialize()
        {
            if (base.Initialize())
            {
                IsPlaceable = true;

                MovementCost = 0;

                // Fixed once here; with no UpdateState override, the yield does not change with
                // improvement.
                Yield.Food.Count = 1;

                TerrainCultureModifier = .5f;

                Caption = "绿洲";

                PlacedBlockType = Blocks.Forest;

                IsSolid = true;
                VisibilityBonus = -1;

                LoadAnimations("Content/Animations/entitiesanimations.achx");

                var animation = this.animations.Find(item => item.Name == "Oasis");

                CurrentAnimation = animation;
                // Clears the played-once flag of the first chain, so the feature's own is drawn.
                SingleAnimationPerformed = false;
                PerformSpriteAnimation(0, true);

                return true;
            }
            return false;
        }
    }
}
