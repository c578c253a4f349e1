/*
 * Defines a unit that owns a list of storage resources. Initialize builds that list only when it
 * is null, so a list that already exists is kept, such as one restored by deserialization.
 * InitializeStorageResources fills the list with eight initialized resource kinds in a fixed
 * order. GetStorageResource looks one up by exact type.
 */
using CocosSharp;
using Fenvivel.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Fenvivel.Entities
{
    [Serializable]
    public class MunicipalUnit : UnitEntity
    {
        public List<GameEntity> StorageResources;

        public MunicipalUnit()
        {
            Node.Scale = 1.5f;
        }

        /// <summary>
        /// StorageResources must already be non-null; entries are appended, so calling this twice
        /// gives duplicates, and GetStorageResource then returns the first.
        /// </summary>
        protected void InitializeStorageResources()
        {
            Entities.GameEntities.StorageResource storageRes = new Fenvivel.Entities.GameEntities.GoldResource();
            storageRes.Initialize();
            StorageResources.Add(storageRes);
            
            storageRes = new Fenvivel.Entities.GameEntities.FoodResource();
            storageRes.Initialize();
            StorageResources.Add(storageRes);
            
            storageRes = new Fenvivel.Entities.GameEntities.ToolsResource();
            storageRes.Initialize();
            StorageResources.Add(storageRes);
            
            storageRes = new Fenvivel.Entities.GameEntities.TimberResource();
            storageRes.Initialize();
            StorageResources.Add(storageRes);
            
            storageRes = new Fenvivel.Entities.GameEntities.IronResource();
            storageRes.Initialize();
            StorageResources.Add(storageRes);
            
            storageRes = new Fenvivel.Entities.GameEntities.StoneResource();
            storageRes.Initialize();
            StorageResources.Add(storageRes);

            storageRes = new Fenvivel.Entities.GameEntities.SilverResource();
            storageRes.Initialize();
            StorageResources.Add(storageRes);

            storageRes = new Fenvivel.Entities.GameEntities.HorseResource();
            storageRes.Initialize();
            StorageResources.Add(storageRes);
        }

        public override bool Initialize()
        {
            if (base.Initialize())
            {
                // The null check keeps an existing list untouched and only seeds a new one.
                if (StorageResources == null)
                {
                    StorageResources = new List<GameEntity>();
                    InitializeStorageResources();
                }
                return true;
            }
            return false;
        }
      
        /// <summary>
        /// The base implementation does nothing.
        /// </summary>
        public virtual void CalculateStorageResources()
        {
           
        }

        /// <summary>
        /// Compares full type names, so only the exact runtime type matches, and it returns null
        /// when none is found. A type that matches an entry which is not a StorageResource would
        /// make the cast throw.
        /// </summary>
        public virtual Entities.GameEntities.StorageResource GetStorageResource(Type resourceType)
        {
            return (Entities.GameEntities.StorageResource)StorageResources.FirstOrDefault(sr => sr.GetType().ToString() == resourceType.ToString());
        }


    }
}
