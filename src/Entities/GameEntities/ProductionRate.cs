/*
 * Holds a production growth ratio and an estimated turn count to finish.
 */
namespace Fenvivel.Entities.GameEntities
{
    class ProductionRate
    {
        public float ProductionGrowthRatio;

        public int EstimatedTurnsToFinish;
    }
}
