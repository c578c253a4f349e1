/*
 * Holds a population growth ratio and a count of remaining turns.
 */
namespace Fenvivel.Entities.GameEntities
{
    public class PopulationGrowthRate
    {
        public float PopulationGrowthRatio;

        public int TurnsLeftTopPopulationGrowth;
    }
}
