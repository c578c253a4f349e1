/*
 * Jungle is a placeable feature on forest blocks that costs more to cross than a Forest and yields
 * food but no timber. Its settings are fixed in Initialize, and there is no UpdateState override.
 */
using System;
using Fenvivel.ContentRuntime.Animations;

namespace Fenvivel.Entities.GameEntities
{
    [Serializable]
    public  class Jungle : TerrainFeature
    {

        public Jungle()
            : base()
        {

        }


        public override bool Initialize()
        {
            if (base.Initialize())
            {
                IsPlaceable = true;

                // Cost 2, against 1 for Forest and 0 for the resource features.
                MovementCost = 2;
                Yield.Food.Count = 1;
                // Set to 0 explicitly, unlike Forest's 3, so the jungle yields no timber.
                Yield.Timber.Count = 0;
                DefenseBonus = .25f;


                Caption = "丛林";

                PlacedBlockType = Blocks.Forest;

                IsSolid = true;
                VisibilityBonus = -1;

                LoadAnimations("Content/Animations/entitiesanimations.achx");

                var animation = this.animations.Find(item => item.Name == "Jungle");

                CurrentAnimation = animation;
                // Clears the played-once flag of the first chain, so the feature's own is drawn.
                SingleAnimationPerformed = false;
                PerformSpriteAnimation(0, true);


                Node.ZOrder = (int)Tile.TileZIndex.Feature + (int)Tile.TileZIndex.Feature;
                Node.Scale = 1;
                return true;
            }
            return false;
        }
    }
}
