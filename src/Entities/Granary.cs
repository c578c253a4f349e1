/*
 * Defines a stationary city building whose food yield is recomputed on every read: a base of 2
 * plus one for each qualifying wheat tile the assigned city claims. Initialize sets its caption,
 * 100 timber and 10 tools cost, half scale and single animation once base setup succeeds.
 */
using System;
using CocosSharp;
using Fenvivel.ContentRuntime.Animations;
using Fenvivel.Utils;
using Fenvivel.Entities.GameEntities;
using Fenvivel.Shared.Entities.GameEntities;

namespace Fenvivel.Entities
{
    [Serializable]
    public class Granary : Building
    {
        /// <summary>
        /// Reads AssignedCity, so the building must be assigned to a city before the yield is
        /// queried.
        /// </summary>
        public override Fenvivel.Shared.Entities.GameEntities.TerrainFeatures.ResourceYield Yield
        {
            get
            {
                Fenvivel.Shared.Entities.GameEntities.TerrainFeatures.ResourceYield yield = new Fenvivel.Shared.Entities.GameEntities.TerrainFeatures.ResourceYield();
                // Base food of 2 before any wheat bonus.
                yield.Food.Count = 2;

                //Check for any wheat

                foreach (Tile knownTile in AssignedCity.ClaimedTiles)
                {
                    // Looks up a Wheat feature on each claimed tile.
                    Fenvivel.Entities.GameEntities.TerrainFeature wheat = knownTile.GetFeature(typeof(Fenvivel.Entities.GameEntities.Wheat));

                    // Counts only wheat that is both improved and on a worked tile. Three such
                    // tiles give 2 + 3 = 5 food.
                    if (wheat != null && wheat.IsImproved && knownTile.IsWorked)
                        yield.Food.Count++;

                }

                return yield;
            }
        }


        public Granary()
            : base()
        {

        }

        public override bool Initialize()
        {
            if (base.Initialize())
            {
                Caption = "粮仓";
                // MaxSpeed 0 keeps the building from moving.
                MaxSpeed = 0;

                RequiredProduction.Timber.RequiredProduction = 100;
                RequiredProduction.Tools.RequiredProduction = 10;

                Node.Scale = 0.5f;
                LoadAnimations("Content/Animations/entitiesanimations.achx");
                // Every animation slot uses the "Granary" clip, so the building shows one image
                // regardless of state.
                walkLeftAnimation = animations.Find(item => item.Name == "Granary");
                walkRightAnimation = animations.Find(item => item.Name == "Granary");
                idleLeftAnimation = animations.Find(item => item.Name == "Granary");
                idleRightAnimation = animations.Find(item => item.Name == "Granary");
                swimLeftAnimation = animations.Find(item => item.Name == "Granary");
                swimRightAnimation = animations.Find(item => item.Name == "Granary");

                CurrentAnimation = walkLeftAnimation;

                return true;
            }

            return false;
        }
    }
}
