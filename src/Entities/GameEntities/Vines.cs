using System;
using CocosSharp;
using Fenvivel.ContentRuntime.Animations;

namespace Fenvivel.Entities.GameEntities
{
    /// <summary>
    /// Represents a Vine Game Entity class.
    /// </summary>
    [Serializable()]
    public class Vines : Ladder
    {
        private Animation vinesSide;

        public Vines()
        {
            InitialHP = 1;
            HP = InitialHP;
        }

        public override bool Initialize()
        {
            if (base.Initialize())
            {
                //Change the Entity properties
                IsAttachable = true;
                AttachingSound = "";

                Caption = "葡萄树";
                PlacedBlockType = Blocks.Void;
                IsSolid = false;

                LoadAnimations("Content/Animations/entitiesanimations.achx");
                var vinesAnimation = animations.Find(item => item.Name == "Vines");
                // The side frames are kept so UpdatePosition can switch to them when the vine
                // hangs on the left or right of a tile.
                vinesSide = animations.Find(item => item.Name == "VinesSide");

                CurrentAnimation = vinesAnimation;
                //Set the Z Order, so they are drawn behind tiles.
                Node.ZOrder = 999999999;

                Node.Scale = 1;

                return true;
            }

            return false;
        }

        /// <summary>
        /// Only attaches to an existing attachable tile that holds no entities. Background tiles
        /// get a centred vine, and passable tiles need a side direction. Anything else returns
        /// false.
        /// </summary>
        internal override bool Attach(Tile tile, Direction direction, bool playSound = true)
        {
            if (tile != null && tile.Entities.Count == 0 && tile.IsAttachable)
            {
                //Attach to the front of background tiles, or to the side of passable tiles.
                if (tile.IsBackground)
                {
                    Direction = Direction.Center;
                    return base.Attach(tile, playSound);
                }
                else if (tile.IsPassable && direction != Direction.Center)
                {
                    return base.Attach(tile, direction, playSound);
                }
            }
            return false;
        }

        public override void UpdatePosition()
        {
            // Inventory items and entities without a sprite keep their position unchanged.
            if (IsInventoryItem || Sprite == null) return;

            //Animate differently so the vine looks OK on the edges of a solid Tile.
            if (Direction == Direction.Left)
            {
                CurrentAnimation = vinesSide;
                // Offsets of -22 and 22 move the side sprite to the left or right edge. A Center
                // direction keeps the current SpritePositionX and animation.
                SpritePositionX = -22;
            }
            else if (Direction == Direction.Right)
            {
                CurrentAnimation = vinesSide;
                SpritePositionX = 22;
            }

            Sprite.PositionX = SpritePositionX;
        }
    }
}
