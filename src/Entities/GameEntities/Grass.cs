/*
 * Defines a non-solid grass decoration with 1 HP that may attach only to GrassLand or Mountain
 * tiles. While the game is playing, it checks about once a second whether the tile at its location
 * is still one of those types, and disposes itself if not.
 */
using System;
using CocosSharp;
using ContentAnimation = Fenvivel.ContentRuntime.Animations.Animation;

namespace Fenvivel.Entities.GameEntities
{
    [Serializable]
    public class Grass : PhysicsEntity
    {
        public Grass()
        {
            // With 1 HP, any damage of at least 1 removes it.
            InitialHP = 1f;
            HP = InitialHP;
        }

        public override bool Initialize()
        {
            if (base.Initialize())
            {
                IsAttachable = true;
                Caption = "草";

                PlacedBlockType = Blocks.Void;
                IsSolid = false;
                LoadAnimations("Content/Animations/entitiesanimations.achx");
                ContentAnimation grassAnimation = animations.Find(item => item.Name == "Grass");
                CurrentAnimation = grassAnimation;

                Node.ZOrder = 9999999;

                Node.Scale = 1f;

                return true;
            }
            return false;
        }

        /// <summary>
        /// Rejects a null tile or any other tile type without calling the base Attach, and returns
        /// false.
        /// </summary>
        internal override bool Attach(Tile tile, Direction direction, bool playSound = true)
        {
            if (tile != null)
                if (tile.TileType == Blocks.GrassLand || tile.TileType == Blocks.Mountain)
                    return base.Attach(tile, direction, playSound);
            return false;
        }

        private float checkLifeTimer = 0;
        public override void PerformActivity(float seconds)
        {
            // While paused, both the base activity and the life timer stop.
            if (GameController.Scene.GamePlaying)
            {
                base.PerformActivity(seconds);
                checkLifeTimer += seconds;
                // The timer resets to 0 rather than subtracting 1, so checks happen slightly more
                // than a second apart.
                if (checkLifeTimer > 1)
                {
                    checkLifeTimer = 0;
                    if (IsAttached)
                    {
                        // The tile is looked up by location instead of through a stored reference,
                        // so a tile that was removed or replaced is caught.
                        var attachedTile = Utils.MC.Curr.World.GetTileAt(LocationX, LocationY);
                        if (attachedTile == null || (attachedTile.TileType != Blocks.GrassLand && attachedTile.TileType != Blocks.Mountain))
                        {
                            Dispose();
                        }
                    }
                }
            }
        }
    }
}
