/*
 * Defines a solid gold nugget item that places no tile, emits gold-coloured light, and names
 * GoldResource as its transformed type at energy level 25. The properties and the "GoldenNugget"
 * animation are applied only after base initialization succeeds.
 */
using System;
using ContentAnimation = Fenvivel.ContentRuntime.Animations.Animation;

namespace Fenvivel.Entities.GameEntities
{
    [Serializable]
    public class GoldenNugget : PhysicsEntity
    {
        public GoldenNugget()
        {
        }

        public override bool Initialize()
        {
            if (base.Initialize())
            {
                Caption = "金块";
                // The target type is stored as its full type-name string, so renaming or moving
                // GoldResource changes the stored value.
                TransformedEntityType = typeof(GoldResource).ToString();
                TransformEnergyLevel = 25.0f;
                PlacedBlockType = Blocks.Void;
                IsSolid = true;
                LightEmitting = new Light(new CocosSharp.CCColor3B(255, 216, 0), 255);
                LoadAnimations("Content/Animations/entitiesanimations.achx");
                ContentAnimation itemAnimation = animations.Find(item => item.Name == "GoldenNugget");
                CurrentAnimation = itemAnimation;

                Node.ZOrder = 9999999;

                Node.Scale = 0.8f;

                return true;
            }
            return false;
        }
    }
}
