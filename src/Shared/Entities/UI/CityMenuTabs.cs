/*
 * Tabs of the city menu; Stats is zero, the enum's default value.
 */
namespace Fenvivel.Shared.Entities.UI
{
    public enum CityMenuTabs
    {
        Stats,
        Production,
        Buildings
    }
}
