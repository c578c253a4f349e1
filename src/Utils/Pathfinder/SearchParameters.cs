using Microsoft.Xna.Framework;

namespace Fenvivel.Utils.Pathfinder
{
	/// <summary>
	/// What a path search needs: start and end as grid cells of the cost map, and the world column
	/// of the map's first cell, which is added back to every cell of the path found.
	/// </summary>
	public class SearchParameters
	{
		public Point StartLocation { get; set; }
		public Point EndLocation { get; set; }
		public float[,] Map { get; set; }
		public int ChunkMapStartX { get; set; }

		public SearchParameters(Point startLocation, Point endLocation, float[,] map, int chunkMapStartX = 0)
		{
			StartLocation = startLocation;
			EndLocation = endLocation;
			Map = map;
			ChunkMapStartX = chunkMapStartX;
		}
	}
}
