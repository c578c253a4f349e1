/*
 * Door entity that fits into a tile column and switches between an open, passable state and a
 * closed, solid state. Attach checks the surrounding tiles, attaches through the base class and
 * then opens the door. Open and Close each set IsSolid, rebuild the collisions of the chunk at the
 * door's X location, swap the animation, reposition the sprite and play a sound. Toggle limits
 * these switches to one per second. UpdatePosition takes the sprite offset from the current
 * animation and the facing.
 */
namespace Fenvivel.Entities.GameEntities
{
    using CocosSharp;
    using ContentRuntime.Animations;
    using Microsoft.Xna.Framework;
    using System;
    using Utils;

    [Serializable]
    public class Door : PhysicsEntity
    {
        private Animation doorOpened;
        private Animation doorClosed;

        /// <summary>
        /// Starting at construction time means a Toggle within the first second of the door's life
        /// does nothing.
        /// </summary>
        private DateTime lastTimeToggled = DateTime.Now;

        /// <summary>
        /// Animations are looked up here rather than in Initialize, so both state animations exist
        /// before any Open or Close call; a new door starts with 1 HP and the opened animation.
        /// </summary>
        public Door() : base()
        {
            InitialHP = 1;
            HP = InitialHP;
            LoadAnimations(@"Content/Animations/entitiesanimations.achx");
            doorOpened = animations.Find(item => item.Name == "DoorOpened");
            doorClosed = animations.Find(item => item.Name == "DoorClosed");
            CurrentAnimation = doorOpened;
        }

        /// <summary>
        /// Door settings are applied only when base initialization succeeds; otherwise false is
        /// returned and none of them are set.
        /// </summary>
        public override bool Initialize()
        {
            if (base.Initialize())
            {
                IsAttachable = true;
                TransformedEntityType = typeof(CoalIngot).ToString();
                TransformEnergyLevel = 10;

                Caption = "Door";
                Node.ZOrder = 9999999;
                Node.Scale = 1;

                return true;

            }

            return false;
        }

        /// <summary>
        /// Succeeds only on an empty tile where the tiles at worldY - 1 and worldY + 2 exist and
        /// are passable, while the tile itself and the one at worldY + 1 are impassable or missing.
        /// For example, at worldY 10, tiles 9 and 12 must be passable and tiles 10 and 11 must not
        /// be. Any other layout returns false and attaches nothing.
        /// </summary>
        internal override bool Attach(Tile tile, Direction direction, bool playSound = true)
        {
            if (tile != null && tile.Entities.Count == 0)
            {
                var tileX = tile.worldX;
                var tileY = tile.worldY;

                var tileBottom = Fenvivel.Utils.MC.Curr.World.GetTile(tileX, tileY - 1);
                if (tileBottom != null && tileBottom.IsPassable)
                {
                    var tileTop = Fenvivel.Utils.MC.Curr.World.GetTile(tileX, tileY + 2);
                    var tileMiddle = Fenvivel.Utils.MC.Curr.World.GetTile(tileX, tileY + 1);
                    var tileCurrent = Fenvivel.Utils.MC.Curr.World.GetTile(tileX, tileY);

                    if (tileMiddle == null || !tileMiddle.IsPassable)
                        if (tileCurrent == null || !tileCurrent.IsPassable)
                            if (tileTop != null && tileTop.IsPassable)
                            {
                                new Door();
                                
                                base.Attach(tile, direction, playSound);
                                // Direction is set after the base attach so the UpdatePosition
                                // call below uses the new facing.
                                Direction = direction;
                                UpdatePosition();
                                Open();

                                return true;
                            }
                }
            }

            return false;
        }

        /// <summary>
        /// The X offset is ±12 when closed and ±32 when opened, positive for a right-facing door;
        /// any other animation keeps the previous X. Y is always 16.
        /// </summary>
        public override void UpdatePosition()
        {
            if (IsInventoryItem || Sprite == null)
                return;

            if (CurrentAnimation == doorClosed)
            {
                if (Direction == Direction.Right)
                    SpritePositionX = 12;
                else
                    SpritePositionX = -12;
            }
            else if (CurrentAnimation == doorOpened)
            {
                if (Direction == Direction.Right)
                    SpritePositionX = 32;
                else
                    SpritePositionX = -32;
            }

            // A left-facing door is drawn mirrored, however often its position is updated.
            if (Direction == Direction.Left)
                Sprite.ScaleX = -Math.Abs(Sprite.ScaleX);

            SpritePositionY = 16;

            base.UpdatePosition();
        }

        /// <summary>
        /// The door is reopened after detaching so it no longer counts as solid.
        /// </summary>
        public override void Detatch(Tile tileToDetatch)
        {
            base.Detatch(tileToDetatch);
            Open();
        }

        /// <summary>
        /// Does nothing when no world exists. IsSolid is changed before the chunk's collisions are
        /// rebuilt so the rebuild sees the new value.
        /// </summary>
        public void Open()
        {
            if (Fenvivel.Utils.MC.Curr.World != null)
            {
                var chunk = Fenvivel.Utils.MC.Curr.World.GetChunkAt(LocationX);
                IsSolid = false;

                if (chunk != null)
                    chunk.UpdateCollisions();

                CurrentAnimation = doorOpened;
                UpdatePosition();
                Fenvivel.Utils.MC.Curr.PlaySound("door-open", 0.7f);
                SingleAnimationPerformed = false;
            }
        }

        /// <summary>
        /// Mirrors Open: without a world nothing changes; otherwise the door becomes solid before
        /// the chunk's collisions are rebuilt.
        /// </summary>
        public void Close()
        {
            if (Fenvivel.Utils.MC.Curr.World != null)
            {
                var chunk = Fenvivel.Utils.MC.Curr.World.GetChunkAt(LocationX);
                IsSolid = true;

                if (chunk != null)
                    chunk.UpdateCollisions();

                CurrentAnimation = doorClosed;
                UpdatePosition();
                Fenvivel.Utils.MC.Curr.PlaySound("door-close", 0.7f);
                SingleAnimationPerformed = false;
            }
        }

        /// <summary>
        /// The gap must be strictly more than one second: toggles at 0.0 s and 0.8 s leave only the
        /// first effective, and a third at 1.2 s works. The timestamp advances even when the
        /// animation is neither open nor closed, and then nothing else happens.
        /// </summary>
        internal void Toggle()
        {
            if ((DateTime.Now - lastTimeToggled).TotalSeconds > 1)
            {
                lastTimeToggled = DateTime.Now;

                if (CurrentAnimation == doorClosed)
                {
                    Open();
                }
                else if (CurrentAnimation == doorOpened)
                {
                    Close();
                }
            }
        }
    }
}
