/*
 * Tutorial steps by name; values follow declaration order, so End is numbered below Build and
 * Finish.
 */
namespace Fenvivel.Entities.UI
{
    public enum TutorialStepName
    {
        Start,
        Moving,
        Jumping,
        Chopping,
        Digging,
        Crafting,
        Sticks,
        PickAxe,
        End,
        Build,
        Finish,
        Zooming,
        Inventory,
        BuildInBackground,
        Attach
    }
}
