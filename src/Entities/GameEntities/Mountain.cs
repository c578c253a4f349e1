/*
 * Configures a mountain terrain feature with a movement cost of 999, one stone and one timber of
 * yield, and the DirtBlock animation, which is played once right away.
 */
using CocosSharp;
using Fenvivel.ContentRuntime.Animations;
using System;

namespace Fenvivel.Entities.GameEntities
{
    [Serializable]
    public class Mountain : TerrainFeature
    {
        public Mountain() : base() { }

        public override bool Initialize()
        {
            if (base.Initialize())
            {
                IsPlaceable = true;
                MovementCost = 999;
                Yield.Stone.Count = 1;
                Yield.Timber.Count = 1;
                TerrainCultureModifier = 1f;
                // Higher than the road's 999999990, so a mountain node draws above road nodes that
                // share its parent.
                Node.ZOrder = 999999998;
                Caption = "山";
                PlacedBlockType = Blocks.Mountain;
                IsSolid = true;
                LoadAnimations("Content/Animations/entitiesanimations.achx");
                var anim = animations.Find(item => item.Name == "DirtBlock");
                CurrentAnimation = anim;
                // Clears the played-once flag of the first chain, so the feature's own is drawn.
                SingleAnimationPerformed = false;
                PerformSpriteAnimation(0, true);
                Node.Scale = 1f;
                return true;
            }
            return false;
        }
    }
}
