/*
 * Lumberjack task states, declared in order FindAxe, FindTree, ChopTree.
 */
namespace Fenvivel.Entities.GameEntities
{
    public enum LumberjackState
    {
        FindAxe,
        FindTree,
        ChopTree,
    }
}
