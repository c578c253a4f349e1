using System;

namespace Fenvivel.Utils
{
	/// <summary>
	/// A cost grid for path searches over one chunk, made by World.GetPathfindingmap. Map is
	/// indexed [x, y] from the chunk's first world column, MapStartWorldX.
	/// </summary>
	public class PathfindingMap
	{
		public int ChunkX;
		public float[,] Map;
		public int MapStartWorldX;
		public DateTime GeneratedTime;
	}
}
