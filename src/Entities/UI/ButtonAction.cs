/*
 * Actions a UI button can carry; FoundCity is zero, the default.
 */
namespace Fenvivel.Entities.UI
{
    public enum ButtonAction
    {
        FoundCity,
        BuildFarm,
        BuildMine,
        BuildCattleFarm,
        BuildCamp,
        BuildFish,
        BuildHorsePasture,
    }
}
