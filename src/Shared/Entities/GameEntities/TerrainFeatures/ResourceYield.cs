/*
 * Holds one amount for each of eight resource kinds and combines those amounts. The + operator
 * builds a new yield from the sums for each kind. GetYield finds the field matching a resource's
 * runtime type, GetAll lists the kinds with a positive count, and DefaultFocusYield adds those
 * counts. Produce hands a resource to every kind whose RequiredProduction is positive.
 */
namespace Fenvivel.Shared.Entities.GameEntities.TerrainFeatures
{
    using Fenvivel.Entities.GameEntities;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    [Serializable]
    public class ResourceYield
    {
        public TimberResource Timber = new TimberResource();
        public StoneResource Stone = new StoneResource();
        public FoodResource Food = new FoodResource();
        public GoldResource Gold = new GoldResource();
        public IronResource Iron = new IronResource();
        public ToolsResource Tools = new ToolsResource();
        public SilverResource Silver = new SilverResource();
        public HorseResource Horse = new HorseResource();

        /// <summary>
        /// Only positive counts enter the sum, since GetAll skips the others; Food 1 and Gold 1
        /// give 2.
        /// </summary>
        public float DefaultFocusYield => GetAll().Sum(sr => sr.Count);

        /// <summary>
        /// Both operands stay unchanged and the result holds fresh resource objects; only Count is
        /// combined. For example, Food 1 and Gold 1 plus Gold 2 gives Food 1 and Gold 3. A null
        /// operand throws when its fields are read.
        /// </summary>
        public static ResourceYield operator +(ResourceYield x, ResourceYield y)
        {
            var sum = new ResourceYield()
            {
                Food = { Count = x.Food.Count + y.Food.Count },
                Gold = { Count = x.Gold.Count + y.Gold.Count },
                Iron = { Count = x.Iron.Count + y.Iron.Count },
                Stone = { Count = x.Stone.Count + y.Stone.Count },
                Timber = { Count = x.Timber.Count + y.Timber.Count },
                Tools = { Count = x.Tools.Count + y.Tools.Count },
                Silver = { Count = x.Silver.Count + y.Silver.Count },
                Horse = { Count = x.Horse.Count + y.Horse.Count }
            };

            return sum;
        }

        /// <summary>
        /// Branch order matters because an is check also matches derived types, so the first
        /// matching branch wins. An unknown type or a null input returns null.
        /// </summary>
        internal StorageResource GetYield(StorageResource resource)
        {
            if (resource is GoldResource)
                return Gold;
            else if (resource is TimberResource)
                return Timber;
            else if (resource is StoneResource)
                return Stone;
            else if (resource is FoodResource)
                return Food;
            else if (resource is IronResource)
                return Iron;
            else if (resource is ToolsResource)
                return Tools;
            else if (resource is SilverResource)
                return Silver;
            else if (resource is HorseResource)
                return Horse;

            return null;
        }

        /// <summary>
        /// A new list is built on each call, in the fixed order Food, Gold, Timber, Iron, Stone,
        /// Tools, Silver, Horse.
        /// </summary>
        internal List<StorageResource> GetAll()
        {
            var retList = new List<StorageResource>();

            if (Food.Count > 0)
                retList.Add(Food);

            if (Gold.Count > 0)
                retList.Add(Gold);

            if (Timber.Count > 0)
                retList.Add(Timber);

            if (Iron.Count > 0)
                retList.Add(Iron);

            if (Stone.Count > 0)
                retList.Add(Stone);

            if (Tools.Count > 0)
                retList.Add(Tools);

            if (Silver.Count > 0)
                retList.Add(Silver);

            if (Horse.Count > 0)
                retList.Add(Horse);

            return retList;
        }

        /// <summary>
        /// Same order as GetAll, but selection is by RequiredProduction rather than Count.
        /// </summary>
        internal List<StorageResource> GetAllForProduction()
        {
            var retList = new List<StorageResource>();

            if (Food.RequiredProduction > 0)
                retList.Add(Food);

            if (Gold.RequiredProduction > 0)
                retList.Add(Gold);

            if (Timber.RequiredProduction > 0)
                retList.Add(Timber);

            if (Iron.RequiredProduction > 0)
                retList.Add(Iron);

            if (Stone.RequiredProduction > 0)
                retList.Add(Stone);

            if (Tools.RequiredProduction > 0)
                retList.Add(Tools);

            if (Silver.RequiredProduction > 0)
                retList.Add(Silver);

            if (Horse.RequiredProduction > 0)
                retList.Add(Horse);

            return retList;
        }

        /// <summary>
        /// Every selected kind receives the same resource and flag; when none qualify, nothing
        /// happens.
        /// </summary>
        public void Produce(StorageResource resource, bool addAccumulatedResources = false)
        {
            foreach (var sr in GetAllForProduction())
                sr.UseResource(resource, addAccumulatedResources);
        }
    }
}
