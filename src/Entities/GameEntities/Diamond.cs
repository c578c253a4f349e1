/*
 * Diamond is a solid physics entity with a light and a stone hit sound, and it can attach to one
 * side of a tile. Attach runs the base attach, then UpdatePosition to offset the sprite toward the
 * attached side. Only after that does it set the z-order, because UpdatePosition always resets it.
 */
using System;
using CocosSharp;
using Fenvivel.ContentRuntime.Animations;
using Fenvivel.Utils;
using Microsoft.Xna.Framework;
using Fenvivel.Scenes;

namespace Fenvivel.Entities.GameEntities
{
    [Serializable]
    public class Diamond : PhysicsEntity
    {

        public Diamond()
            : base()
        {

        }

        public override bool Initialize()
        {
            if (base.Initialize())
            {

                Caption = "钻石";

                PlacedBlockType = Blocks.Void;

                IsSolid = true;
                hitSound = "stone";

                LoadAnimations("Content/Animations/entitiesanimations.achx");

                var animation = this.animations.Find(item => item.Name == "Diamond");

                CurrentAnimation = animation;

                LightEmitting = new Light(new CCColor3B(5, 186, 246), 255);

                if (IsAttached)
                    Node.ZOrder =  999999;
                else
                  Node.ZOrder =  999999999;
                this.Node.Scale = 1;
                return true;
            }
            return false;
        }

        internal override bool Attach(Tile tile, Direction direction, bool playSound = true)
        {
            if (base.Attach(tile, direction, playSound))
            {
                this.UpdatePosition();

                // Set after UpdatePosition, which ends by writing 999999999; any later
                // UpdatePosition call raises it again.
                Node.ZOrder =  -49;
                return true;
            }
            return false;
        }

        public override void UpdatePosition()
        {
            base.UpdatePosition();

            // The sprite sits 16 units out toward the attached side; for example, Left gives an x
            // offset of -16. Left and Right leave the y offset untouched, and any other direction
            // changes neither offset.
            if (this.Direction == Entities.Direction.Left)
                this.SpritePositionX = -16;

            else if (this.Direction == Entities.Direction.Right)
                this.SpritePositionX = 16;

            else if (this.Direction == Entities.Direction.Top)
            {
                this.SpritePositionX = 0;
                this.SpritePositionY = 16;
            }
            else if (this.Direction == Entities.Direction.Bottom)
            {
                this.SpritePositionX = 0;
                this.SpritePositionY = -16;
            }


            Node.ZOrder =  999999999;
        }
    }
}
