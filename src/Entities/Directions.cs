/*
 * Bit flags: Up 1, Down 2, Left 4, Right 8; All sums them.
 */
namespace Fenvivel.Entities
{
	public enum Directions
	{
		None = 0,
		Stationary = None,
		Up = 1,
		Down = 2,
		Left = 4,
		Right = 8,
		All = 15
	}
}
