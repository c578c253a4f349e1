/*
 * Forest is a placeable forest-block feature with fixed food, timber, culture, defense and
 * visibility values. It is drawn with one of two animation variants, chosen at random. It has no
 * UpdateState override, so its yields are set once in Initialize.
 */
using System;
using CocosSharp;
using Fenvivel.ContentRuntime.Animations;

namespace Fenvivel.Entities.GameEntities
{
    [Serializable]
    public class Forest : TerrainFeature
    {
        Animation forest1;

        Animation forest2;

        int forestVariation = 0;

        public Forest()
            : base()
        {

        }


        public override bool Initialize()
        {
            if (base.Initialize())
            {
                IsPlaceable = true;

                MovementCost = 1;

                Yield.Food.Count = 1;
                Yield.Timber.Count = 3;

                TerrainCultureModifier = .5f;

                Caption = "森林";

                PlacedBlockType = Blocks.Forest;

                IsSolid = true;
                VisibilityBonus = -1;


                // A result of 0 selects Forest1 below; any other result selects Forest2.
                this.forestVariation = CCRandom.GetRandomInt(0, 1);

                LoadAnimations("Content/Animations/entitiesanimations.achx");

                var forest1 = this.animations.Find(item => item.Name == "Forest1");

                var forest2 = this.animations.Find(item => item.Name == "Forest2");

                if (forestVariation == 0)
                    CurrentAnimation = forest1;
                else
                    CurrentAnimation = forest2;

                // Reset before starting the chosen animation at index 0, the same way Jungle and
                // Oasis start theirs.
                SingleAnimationPerformed = false;
                PerformSpriteAnimation(0, true);

                DefenseBonus = .25f;


                Node.ZOrder = (int)Tile.TileZIndex.Feature + (int)Tile.TileZIndex.Feature;

                return true;
            }
            return false;
        }
    }
}
