/*
 * Defines the base for resource stockpiles. It tracks yield, prices, trading amount, and progress
 * toward a production target. UseResource moves units from a resource of the same runtime type
 * into CurrentlyProduced until RequiredProduction is reached, and leaves any surplus on the
 * source. The label fields and ShowYieldsInitialized are marked non-serialized.
 */
using Fenvivel.Utils;
using System;
using System.Xml.Serialization;

namespace Fenvivel.Entities.GameEntities
{
    [Serializable]
    public class StorageResource : GameEntity
    {
        public float Yield;
        public float MarketPrice { get; internal set; }
        public float TradingPrice { get; internal set; }
        public int TradingAmount { get; internal set; }

        public float CurrentlyProduced;
        public float RequiredProduction { get; set; }
        [NonSerialized]
        public CocosSharp.CCLabel LblCount;
        [NonSerialized]
        public CocosSharp.CCLabel LblSurplus;
        [NonSerialized]
        public bool ShowYieldsInitialized;


        public StorageResource()
        {
            
        }


        public override bool Initialize()
        { 
            if (base.Initialize())
            {
                
                IsSelected = false;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Types are matched by full type name, so a subclass does not match its parent. Nothing
        /// happens on a mismatch or once CurrentlyProduced has reached RequiredProduction.
        /// </summary>
        internal void UseResource(StorageResource resource, bool addAccumulatedResources = false)
        {
            if (resource.GetType().ToString() == GetType().ToString() && CurrentlyProduced<RequiredProduction)
            {
                if (addAccumulatedResources)
                {
                    // Takes from Count when addAccumulatedResources is true, otherwise from Yield.
                    // Example: required 5, produced 3, Count 4 gives produced 7 > 5, so Count
                    // becomes 2 and produced is capped at 5. If produced stays at or below the
                    // target, the source drops to 0.
                    CurrentlyProduced += resource.Count;
                    if (CurrentlyProduced > RequiredProduction)
                    {
                        resource.Count = CurrentlyProduced - RequiredProduction;
                        CurrentlyProduced = RequiredProduction;
                    }
                    else
                    {
                        resource.Count = 0;
                    }
                }
                else
                {
                    CurrentlyProduced += resource.Yield;
                    if (CurrentlyProduced > RequiredProduction)
                    {
                        resource.Yield = CurrentlyProduced - RequiredProduction;
                        CurrentlyProduced = RequiredProduction;
                    }
                    else
                    {
                        resource.Yield = 0;
                    }
                }
            }
        }
    }
}
