/*
 * Search status of a pathfinder node; Untested is zero, the default.
 */
namespace Fenvivel.Utils.Pathfinder
{
	public enum NodeState
	{
		Untested,
		Open,
		Closed
	}
}
