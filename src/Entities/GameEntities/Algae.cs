/*
 * Algae entity that attaches to a tile, showing one animation while attached and another after
 * detaching. Each frame it acts only when the game is playing, the world is not being populated
 * and its chunk is loaded. It then checks the tile at its location and detaches when that tile is
 * missing, is neither water nor desert, or is water less than half filled. Both attach overloads
 * restore the attached animation before delegating to the base class.
 */
using System;
using CocosSharp;
using Fenvivel.ContentRuntime.Animations;
using Fenvivel.Utils;

namespace Fenvivel.Entities.GameEntities
{
    /// <summary>
    /// Represents a Algae Game Entity class. 藻类
    /// </summary>
    [Serializable()]
    public class Algae : PhysicsEntity
    {
        private Animation algaeAnimation;
        private Animation algaeDetachtedAnimation;

        public Algae()
        {
            InitialHP = 1;
            HP = InitialHP;
        }

        public override bool Initialize()
        {
            if (base.Initialize())
            {
                IsAttachable = true;
                Caption = "藻类";
                PlacedBlockType = Blocks.Void;
                IsSolid = false;

                LoadAnimations("Content/Animations/entitiesanimations.achx");
                algaeAnimation = animations.Find(item => item.Name == "Algae");
                algaeDetachtedAnimation = animations.Find(item => item.Name == "AlgaeDetatched");

                CurrentAnimation = algaeAnimation;
                // A very large Z order sorts this node after siblings with smaller values, so it
                // is drawn over them.
                Node.ZOrder = 9999999;

                Node.Scale = 1;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Perform any required activity for the entity.
        /// </summary>
        /// <param name="seconds">How long has passed since this method was last called.</param>
        public override void PerformActivity(float seconds)
        {
            if (GameController.Scene.GamePlaying && !GameController.Scene.PopulatingWorld && CurrentChunk != null && CurrentChunk.ChunkLoaded)
            {
                // Base activity runs only inside this guard, so outside it the entity does nothing
                // this frame.
                base.PerformActivity(seconds);
                var tile = MC.Curr.World.GetTileAt(LocationX, LocationY);
                // For example, a water tile with FilledState 0.4 causes detachment and one at 0.5
                // does not; a desert tile never does, whatever its fill.
                if (tile == null || ((tile.TileType != Blocks.Water && tile.TileType != Blocks.Desert) || (tile.TileType == Blocks.Water && tile.FilledState < .5)))
                {
                    Detatch(AttachedToTile);
                }
            }
        }

        /// <summary>
        /// Detatch the Algae.
        /// </summary>
        /// <param name="tileToDetatch"></param>
        public override void Detatch(Tile tileToDetatch)
        {
            base.Detatch(tileToDetatch);

            CurrentAnimation = algaeDetachtedAnimation;
            SingleAnimationPerformed = false;
        }

        internal override bool Attach(Tile tile, bool playSound = true)
        {
            CurrentAnimation = algaeAnimation;
            return base.Attach(tile, playSound);
        }

        internal override bool Attach(Tile tile, Direction direction, bool playSound = true)
        {
            CurrentAnimation = algaeAnimation;
            return base.Attach(tile, direction, playSound);
        }
    }
}
