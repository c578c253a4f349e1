/*
 * Defines a solid, placeable sand item that becomes a Blocks.Desert tile when placed. Its
 * properties and its "Sand" animation are applied only after base initialization succeeds.
 */
using System;
using ContentAnimation = Fenvivel.ContentRuntime.Animations.Animation;

namespace Fenvivel.Entities.GameEntities
{
    [Serializable]
    public class Sand : PhysicsEntity
    {
        public Sand()
        {
        }

        public override bool Initialize()
        {
            if (base.Initialize())
            {
                IsPlaceable = true;
                Caption = "沙";
                // Placing sand creates a Desert tile rather than a tile named after the item.
                PlacedBlockType = Blocks.Desert;
                IsSolid = true;
                LoadAnimations("Content/Animations/entitiesanimations.achx");
                ContentAnimation itemAnimation = animations.Find(item => item.Name == "Sand");
                Node.ZOrder = 9999999;
                CurrentAnimation = itemAnimation;

                Node.Scale = 0.8f;

                return true;
            }
            return false;
        }
    }
}
