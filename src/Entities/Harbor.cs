/*
 * Defines a stationary coastal building costing 120 timber and 15 tools. Reading its Yield walks
 * the assigned city's claimed tiles and writes a food count of 1 onto every Coast tile. It then
 * returns a freshly created ResourceYield. Initialize marks it as needing a coast and loads its
 * single animation after base setup succeeds.
 */
using System;
using CocosSharp;
using Fenvivel.ContentRuntime.Animations;
using Fenvivel.Utils;
using Fenvivel.Shared.Entities.GameEntities;
using Fenvivel.Entities.GameEntities;

namespace Fenvivel.Entities
{
    [Serializable]
    public class Harbor : Building
    {
        public override Fenvivel.Shared.Entities.GameEntities.TerrainFeatures.ResourceYield Yield
        {
            get
            {
                // New yield created on each read and returned without further changes.
                Fenvivel.Shared.Entities.GameEntities.TerrainFeatures.ResourceYield yield = new Fenvivel.Shared.Entities.GameEntities.TerrainFeatures.ResourceYield();

                // AssignedCity is dereferenced, so the harbor must belong to a city before Yield
                // is read.
                foreach (Tile knownTile in AssignedCity.ClaimedTiles)
                {
                    // Sets, rather than adds to, the food count stored on each claimed Coast tile.
                    // Reading Yield repeatedly therefore leaves the tile at 1 each time.
                    if (knownTile.TileType == Blocks.Coast)
                        knownTile.yield.Food.Count = 1;
                }


                return yield;
            }
        }
        public Harbor()
            : base()
        {

        }

        public override bool Initialize()
        {
            if (base.Initialize())
            {
                Caption = "港口";
                MaxSpeed = 0;

                RequiredProduction.Timber.RequiredProduction = 120;
                RequiredProduction.Tools.RequiredProduction = 15;

                // Coast placement is required only once base initialization has succeeded.
                CoastRequired = true;

                Node.Scale = 0.5f;
                LoadAnimations("Content/Animations/entitiesanimations.achx");
                // All slots share the "Harbor" clip, so movement state never changes the picture.
                walkLeftAnimation = animations.Find(item => item.Name == "Harbor");
                walkRightAnimation = animations.Find(item => item.Name == "Harbor");
                idleLeftAnimation = animations.Find(item => item.Name == "Harbor");
                idleRightAnimation = animations.Find(item => item.Name == "Harbor");
                swimLeftAnimation = animations.Find(item => item.Name == "Harbor");
                swimRightAnimation = animations.Find(item => item.Name == "Harbor");

                CurrentAnimation = walkLeftAnimation;

                return true;
            }

            return false;
        }
    }
}
