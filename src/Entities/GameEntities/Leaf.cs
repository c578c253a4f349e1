/*
 * Defines a solid leaf item that places no tile. It uses the "Leaf" animation and a falling
 * acceleration of -50, the same value TreeSapling uses. Fire creates burning instances of it when
 * leaf tiles burn away.
 */
using System;
using ContentAnimation = Fenvivel.ContentRuntime.Animations.Animation;

namespace Fenvivel.Entities.GameEntities
{
    [Serializable]
    public class Leaf : PhysicsEntity
    {
        public Leaf()
        {
        }

        public override bool Initialize()
        {
            if (base.Initialize())
            {
                Caption = "叶子";
                PlacedBlockType = Blocks.Void;
                IsSolid = true;
                // Overrides the base falling acceleration with -50.
                FallingAcceleration = -50f;
                LoadAnimations("Content/Animations/entitiesanimations.achx");
                ContentAnimation itemAnimation = animations.Find(item => item.Name == "Leaf");
                CurrentAnimation = itemAnimation;

                Node.ZOrder = 9999999;

                Node.Scale = 0.8f;

                return true;
            }
            return false;
        }
    }
}
