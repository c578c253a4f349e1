/*
 * Hill terrain feature whose sprite depends on the biome of the tile it sits on. Initialize sets
 * movement, visibility, defense and culture values and looks up four biome animations. Attach then
 * calls AssignAnimation, which picks the animation for the tile type and starts it. Initialize
 * must run before Attach, because the animation fields are filled only there.
 */
namespace Fenvivel.Entities.GameEntities
{
    using CocosSharp;
    using ContentRuntime.Animations;
    using Microsoft.Xna.Framework;
    using System;
    using Utils;

    [Serializable]
    public class Hills : TerrainFeature
    {
        private Animation grasslandAnimation;
        private Animation plainsAnimation;
        private Animation desertAnimation;
        private Animation tundraAnimation;

        public Hills() : base()
        {
        }

        public override bool Initialize()
        {
            if (base.Initialize())
            {
                IsPlaceable = true;
                MovementCost = 1;
                Improvable = true;
                Caption = "丘陵";
                PlacedBlockType = Blocks.Mountain;
                IsSolid = true;
                VisibilityBonus = 1;
                Node.ZOrder = 999999989;

                // Animations are loaded after base initialization so the four lookups below have
                // data to search.
                LoadAnimations("Content/Animations/entitiesanimations.achx");

                DefenseBonus = 0.25f;

                grasslandAnimation = animations.Find(item => item.Name == "GrasslandHill");
                plainsAnimation = animations.Find(item => item.Name == "PlainsHill");
                desertAnimation = animations.Find(item => item.Name == "DesertHill");
                tundraAnimation = animations.Find(item => item.Name == "TundraHill");

                TerrainCultureModifier = 0.5f;
                Node.Scale = 1;

                return true;
            }

            return false;
        }

        /// <summary>
        /// Does nothing while unattached. For a tile type other than plains, desert, tundra or
        /// grassland, the previous animation is kept, but the node is still made visible and the
        /// animation restarted.
        /// </summary>
        public void AssignAnimation()
        {
            if (AttachedToTile == null)
                return;

            if (AttachedToTile.TileType == Blocks.Plains)
                CurrentAnimation = plainsAnimation;
            else if (AttachedToTile.TileType == Blocks.Desert)
                CurrentAnimation = desertAnimation;
            else if (AttachedToTile.TileType == Blocks.Tundra)
                CurrentAnimation = tundraAnimation;
            else if (AttachedToTile.TileType == Blocks.GrassLand)
                CurrentAnimation = grasslandAnimation;

            SingleAnimationPerformed = false;
            Node.Visible = true;

            PerformSpriteAnimation(0, true);
        }

        internal override bool Attach(Tile tile, bool playSound = true)
        {
            // The base result is returned unchanged, but AssignAnimation runs even when the base
            // attach reports failure.
            var retVal = base.Attach(tile, playSound);
            AssignAnimation();
            return retVal;
        }
    }
}
