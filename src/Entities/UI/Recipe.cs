using System;
using System.Collections.Generic;
using System.Linq;
namespace Fenvivel.Entities.UI
{
    public class Recipe
    {
        public List<Ingridient> Ingridients;
        public Type ProductType;
        public float ProductScale;
        public int ProductCount;
        public Recipe()
        {
            Ingridients = new List<Ingridient>();
            // Defaults to 1 so a recipe that never sets a scale does not produce a zero-scaled
            // product.
            ProductScale = 1;
        }
        /// <summary>
        /// Counts slot-ingredient matches and succeeds only when every ingredient has matched. An
        /// empty ingredient list is met by any slots. Each matched ingredient is marked Checked, so
        /// it can match only one slot; the marks of an earlier call are cleared first.
        /// </summary>
        public bool IsConditionMet(List<CraftingSlot> slots)
        {
            int conditionsMet = 0;
            foreach (var ingridient in Ingridients)
                ingridient.Checked = false;
            foreach (var slot in slots)
            {
                if (slot.InventoryItem != null && slot.InventoryItem.Entity != null)
                {
                    // A slot matches the first unchecked ingredient of the same type whose Count
                    // the slot's stack meets or exceeds. Example: a stack of 3 satisfies an
                    // ingredient needing 2.
                    var ingridient = Ingridients.FirstOrDefault(i
                        => i.EntityType == slot.InventoryItem.Entity.GetType() && slot.InventoryItem.Count >= i.Count && !i.Checked);
                    if (ingridient != null)
                    {
                        ingridient.Checked = true;
                        conditionsMet++;
                    }
                }
            }
            return conditionsMet == Ingridients.Count;
        }
    }
}
