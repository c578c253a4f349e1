/*
 * Defines an invisible, light-emitting fire entity tied to a tile. Every frame it dies if it has
 * no tile or its tile is Void. Roughly every 4 seconds it spreads to flammable neighbouring tiles
 * and nearby entities, takes 2 HP from its tile, and may drop a leaf tile as a burning Leaf
 * entity. When the tile's HP runs out, the tile is cut (trunks) or removed and the fire stops. New
 * fires created while spreading run the same cycle on their own tiles.
 */
using CocosSharp;
using System;
using System.Linq;

namespace Fenvivel.Entities.GameEntities
{
    [Serializable]
    public class Fire : GameEntity
    {
        public Fire()
        {
            // Set in the constructor, so HP exists before Initialize and before any serialization.
            InitialHP = 100f;
            HP = InitialHP;
        }

        public override bool Initialize()
        {
            if (base.Initialize())
            {
                IsOnFire = true;

                // Energy that is already set and non-zero is kept. Only a zero in either value
                // resets both to 5.
                if (Energy == 0 || InitialEnergy == 0)
                {
                    InitialEnergy = 5f;
                    Energy = InitialEnergy;
                }
                IdleSoundProbability = 100;
                IdleSoundFrequency = 5f;
                IdleSoundTimer = IdleSoundFrequency;
                IdleSound.Add("fire");

                IsAttachable = true;
                Caption = "Fire";

                // The sprite is hidden, so the fire's presence here is its light and its idle
                // sound.
                Sprite.Visible = false;

                Node.ZOrder = 999999998;

                LightEmitting = new Light(new CCColor3B(255, 190, 0), 255);

                Node.Scale = 1;

                return true;
            }
            return false;
        }

        /// <summary>
        /// The timer is tested before it is incremented, so the first spread happens only once more
        /// than 4 seconds have accumulated.
        /// </summary>
        private float updateFireTimer = 0;
        public override void PerformActivity(float seconds)
        {
            base.PerformActivity(seconds);

            if (updateFireTimer > 4f)
            {
                updateFireTimer = 0;
                if (this.AttachedToTile != null)
                {
                    SetOnFireAdjacentTiles();
                    AttachedToTile.IsOnFire = true;
                    // For example, a tile with 10 HP reaches 0 after five ticks, which is a little
                    // over 20 seconds.
                    AttachedToTile.HP -= 2;

                    // GetRandomInt(0, 100) below 25 gives roughly a one-in-four chance per tick of
                    // turning a burning leaf tile into a falling burning Leaf.
                    if (AttachedToTile.TileType == Blocks.Leafes && CCRandom.GetRandomInt(0, 100) < 25)
                    {
                        Utils.MC.Curr.World.RemoveTile(AttachedToTile.CurrentChunk, AttachedToTile, false);
                        Leaf leaf = new Leaf();
                        leaf.IsOnFire = true;
                        Utils.MC.Curr.World.AddEntity(leaf, LocationX, LocationY, false, true);
                    }

                    if (AttachedToTile.HP <= 0)
                    {
                        Detatch(AttachedToTile);
                        // Trunk tiles go through CutTree, and any other tile is simply removed.
                        if (AttachedToTile.TileType == Blocks.Trunk)
                            Utils.MC.Curr.World.CutTree(AttachedToTile.CurrentChunk, AttachedToTile);
                        else
                            Utils.MC.Curr.World.RemoveTile(AttachedToTile.CurrentChunk, AttachedToTile, false);
                        HP = 0;
                        StopAllFire();
                    }
                }

                // Water is checked only inside the timed block, so a fire in water can last up to
                // one more interval.
                if (IsInWater)
                {
                    Detatch(AttachedToTile);
                    HP = 0;
                }
            }

            // Checked every frame, so a fire whose tile is removed or becomes Void ends at once.
            if (this.AttachedToTile == null || this.AttachedToTile.TileType == Blocks.Void)
            {
                HP = 0;
                StopAllFire();
            }

            updateFireTimer += seconds;
        }

        private void SetOnFireAdjacentTiles()
        {
            // With a radius of 1, the surrounding tiles are the neighbours of the fire's location.
            var adjacentTiles = Utils.MC.Curr.World.GetSurroundingTiles(LocationX, LocationY, 1);

            foreach (var tile in adjacentTiles)
            {
                if (tile.IsFlammable)
                {
                    // Skipping tiles that already carry a Fire keeps fires from stacking on the
                    // same tile.
                    if (!tile.Entities.Any(e => e is Fire))
                    {
                        tile.IsOnFire = true;
                        new Fire().Attach(tile, false);
                    }
                }
            }

            var entities = Utils.MC.Curr.World.CurrentEntities;
            foreach (var entity in entities)
            {
                float distanceX = System.Math.Abs(entity.Node.PositionX - Node.PositionX);
                float distanceY = System.Math.Abs(entity.Node.PositionY - Node.PositionY);

                // Entities within 64 on both axes of this node are set on fire, which again forms
                // a square area.
                if (distanceX < 64 && distanceY < 64)
                    entity.IsOnFire = true;
            }
        }
    }
}
