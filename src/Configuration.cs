namespace Fenvivel
{
	/// <summary>
	/// The chunk size in tiles under the names Chunk.cs uses; the values are GConst's.
	/// </summary>
	public static class Configuration
	{
		public const int MapWidth = GConst.ChunkWidth;
		public const int MapHeight = GConst.ChunkHeight;
	}

	/// <summary>
	/// The chunk and tile sizes under the names World.cs uses; the values are GConst's.
	/// </summary>
	public static class Consts
	{
		public const int MapW = GConst.ChunkWidth;
		public const int MapH = GConst.ChunkHeight;
		public const int TileSize = GConst.TileWidth;
	}
}
