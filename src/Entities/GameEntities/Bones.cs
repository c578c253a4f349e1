using System;
using CocosSharp;
using Fenvivel.ContentRuntime.Animations;

namespace Fenvivel.Entities.GameEntities
{
    /// <summary>
    /// Represents a Bones Game Entity class, which acts as a decoration in the world.
    /// </summary>
    [Serializable()]
    public class Bones : PhysicsEntity
    {
        public Bones()
        {
        }

        /// <summary>
        /// Returns false and changes nothing when base initialization fails; otherwise sets the
        /// bones up as a decoration with the "Bones" animation.
        /// </summary>
        public override bool Initialize()
        {
            if (base.Initialize())
            {
                //Change the Entity properties
                IsPlaceable = true;

                Caption = "骨头";
                // Placing leaves a Void block type, and the entity is non-solid.
                PlacedBlockType = Blocks.Void;
                IsSolid = false;

                LoadAnimations("Content/Animations/entitiesanimations.achx");
                // Find returns null when the animation file has no "Bones" entry, and
                // CurrentAnimation then gets null.
                var bonesAnimation = animations.Find(item => item.Name == "Bones");

                //Set the Z Order to be deeper in the background.
                Node.ZOrder = 9999999;

                CurrentAnimation = bonesAnimation;
                Node.Scale = 3;

                return true;
            }

            return false;
        }
    }
}
