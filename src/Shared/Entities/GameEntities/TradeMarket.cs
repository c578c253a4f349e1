/*
 * Sets market prices for this unit's storage resources from their world-wide supply. Each resource
 * gets the summed counts and city yields from every civilization, and its price is the largest
 * supply divided by its own supply, rounded to the nearest half.
 */
using Fenvivel.Entities;
using Fenvivel.Entities.GameEntities;
using System;
using System.Linq;
using Fenvivel.Utils;

namespace Fenvivel.Shared.Entities.GameEntities {
    [Serializable]
    public class TradeMarket : MunicipalUnit {
        public void CalculateResourcesMarketPrices() {
            foreach (StorageResource resource in StorageResources) {
                // commondity makes price lower
                resource.Count = 1;
                foreach (Civilization c in MC.Curr.World.Civilizations) {
                    c.CalculateStorageResources();
                    resource.Count += c.GetStorageResource(resource.GetType()).Count;
                    foreach (City x in c.Cities) resource.Count += x.GetStorageResource(resource.GetType()).Yield;
                }
            }

            // Sorting in descending order and taking the first element yields the largest supply;
            // an empty list throws here.
            float max = StorageResources.OrderBy(sr => sr.Count).Reverse().ToList()[0].Count;
            foreach (StorageResource resource in StorageResources) {
                // For example, a max of 40 and a count of 15 give 2.67, doubled 5.33, rounded to 5
                // and halved to 2.5; the most plentiful resource always gets 1.
                float resourcePrice = (float)Math.Round(max/resource.Count * 2, MidpointRounding.AwayFromZero)/2;
                resource.MarketPrice = resourcePrice;
            }
        }
    }
}
