using Fenvivel.ContentRuntime.Animations;
using System;
namespace Fenvivel.Entities.GameEntities
{
    /// <summary>
    /// An egg entity
    /// </summary>
    [Serializable]
    public class Egg : PhysicsEntity
    {
        /// <summary>
        /// Initializes a new instance of the Egg class
        /// </summary>
        public Egg()
        {

        }
        /// <summary>
        /// Initializes the egg
        /// </summary>
        /// <returns>True if operation is successful</returns>
        public override bool Initialize()
        {
            if (base.Initialize())
            {

                // Can be placed and used; each use restores 2 HP.
                IsPlaceable = true;
                CanUse = true;
                UsageRestoresHP = 2;
                Caption = "鸡蛋";
                PlacedBlockType = Blocks.Void;
                // Not solid, unlike the ingots and resources.
                IsSolid = false;
                LoadAnimations("Content/Animations/entitiesanimations.achx");
                Animation a = animations.Find(item => item.Name == "Egg");
                Node.ZOrder = 9999999;
                CurrentAnimation = a;
                // Scaled to 4, far larger than the 1 or 0.8 used by the other items here.
                Node.Scale = 4f;
                return true;
            }
            return false;
        }

    }
}
