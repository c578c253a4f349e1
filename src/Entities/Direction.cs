/*
 * Values follow a numeric keypad: 7 8 9 top, 4 5 6 middle, 1 2 3 bottom.
 */
using CocosSharp;
using Fenvivel.Entities.GameEntities;
using Fenvivel.Utils;
using Fenvivel.Utils.Pathfinder;

namespace Fenvivel.Entities
{
	public enum Direction
	{
		BottomLeft = 1,
		Bottom = 2,
		BottomRight = 3,
		Left = 4,
		Center = 5,
		Right = 6,
		TopLeft = 7,
		Top = 8,
		TopRight = 9
	}
}
