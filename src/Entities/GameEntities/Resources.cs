/*
 * Two storage resource kinds that, once base initialization succeeds, set their caption, placed
 * block type, solidity and animation from the shared entity animation file. FoodResource also sets
 * a transformation target type and energy level and uses the sapling animation. ToolsResource
 * places the void block type and gives itself a light source.
 */
namespace Fenvivel.Entities.GameEntities
{
    using CocosSharp;
    using ContentRuntime.Animations;
    using Microsoft.Xna.Framework;
    using Shared.Utils;
    using System;
    using Utils;

    [Serializable]
    public class FoodResource : StorageResource
    {
        public FoodResource() : base()
        {
        }

        /// <summary>
        /// Returns false and sets nothing when base initialization fails.
        /// </summary>
        public override bool Initialize()
        {
            if (base.Initialize())
            {
                TransformedEntityType = typeof(CoalIngot).ToString();
                TransformEnergyLevel = 15;

                Caption = "食物";
                PlacedBlockType = Blocks.Trunk;
                IsSolid = true;
                LoadAnimations(@"Content/Animations/entitiesanimations.achx");

                Animation currentAnimation = animations.Find(item => item.Name == "TreeSapling");
                CurrentAnimation = currentAnimation;
                Node.ZOrder = 9999999;
                Node.Scale = 1f;

                return true;
            }

            return false;
        }
    }

    [Serializable]
    public class ToolsResource : StorageResource
    {
        public ToolsResource() : base()
        {
        }

        public override bool Initialize()
        {
            if (base.Initialize())
            {
                Caption = "工具";
                PlacedBlockType = Blocks.Void;
                IsSolid = true;

                LoadAnimations(@"Content/Animations/entitiesanimations.achx");

                var currentAnimation = animations.Find(item => item.Name == "Crafting");
                CurrentAnimation = currentAnimation;

                // A new Light object is assigned on every successful Initialize, replacing any
                // earlier one.
                LightEmitting = new Light(new CCColor3B(255, 216, 0), 255);

                Node.ZOrder = 9999999;
                Node.Scale = 1;

                return true;
            }

            return false;
        }
    }
}
