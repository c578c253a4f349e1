/*
 * Defines a solid, placeable dirt item that becomes a Blocks.Mountain tile when placed. Initialize
 * sets these properties and the "DirtBlock" animation only if base initialization succeeds, and
 * otherwise returns false.
 */
using System;
using ContentAnimation = Fenvivel.ContentRuntime.Animations.Animation;

namespace Fenvivel.Entities.GameEntities
{
    [Serializable]
    public class DirtBlock : PhysicsEntity
    {
        public DirtBlock()
        {
        }

        public override bool Initialize()
        {
            if (base.Initialize())
            {
                IsPlaceable = true;
                Caption = "泥土";
                PlacedBlockType = Blocks.Mountain;
                IsSolid = true;
                LoadAnimations("Content/Animations/entitiesanimations.achx");
                ContentAnimation itemAnimation = animations.Find(item => item.Name == "DirtBlock");
                CurrentAnimation = itemAnimation;

                // Shares 9999999 with the other item entities, which draws them below enemies and
                // fire.
                Node.ZOrder = 9999999;

                Node.Scale = 0.8f;

                return true;
            }
            return false;
        }
    }
}
