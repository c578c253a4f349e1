/*
 * Serializable municipal unit linked to an assigned city and drawn at unit scale; its default
 * yield is an empty resource yield that subclasses can override.
 */
using Fenvivel.Shared.Entities.GameEntities.TerrainFeatures;
using System;

namespace Fenvivel.Entities
{
    [Serializable()]
    public class Building : MunicipalUnit
    {
        public GameEntities.City AssignedCity;
        
        public virtual ResourceYield Yield
        {
            get
            {
                return new ResourceYield();
            }
        }

        public Building()
        {
            Node.Scale = 1;
        }

        /// <summary>
        /// Returns true only when the base initialization succeeds, adding no setup of its own.
        /// </summary>
        public override bool Initialize()
        {
            if (base.Initialize())
            {
                return true;
            }

            return false;
        }
    }
}
