using Microsoft.Xna.Framework;

namespace Fenvivel.Utils.Pathfinder
{
	/// <summary>
	/// One cell of the search grid.
	/// </summary>
	public class PathNode
	{
		public Point Location;
		/// <summary>
		/// The cost of stepping onto this cell.
		/// </summary>
		public float Cost;
		public bool IsWalkable;
		/// <summary>
		/// The cost of the best route found so far from the start to this cell.
		/// </summary>
		public float G;
		/// <summary>
		/// The estimated cost from this cell to the end.
		/// </summary>
		public float H;
		public NodeState State;
		public PathNode ParentNode;

		public float F
		{
			get { return G + H; }
		}
	}
}
