using System;
using CocosSharp;
using Fenvivel.Utils;

namespace Fenvivel.Entities
{
    /// <summary>
    /// A tile coordinate. Tiles are 32 world units wide and tile (x, y) is centred on
    /// (x * 32, y * 32), as GameEntity.SetLoc places nodes, so a tile spans from 16 units before
    /// its centre to 16 units after it on each axis.
    /// </summary>
    [Serializable]
    public class Location
    {
        public int X { get; set; }

        public int Y { get; set; }

        public Location()
        {
        }

        public Location(int x, int y)
        {
            X = x;
            Y = y;
        }

        /// <summary>
        /// The tile that holds a world position, for example a node position or a touch.
        /// </summary>
        public Location(CCPoint worldPosition)
        {
            X = GetLocX(worldPosition.X);
            Y = GetLocY(worldPosition.Y);
        }

        /// <summary>
        /// Half a tile is added before flooring because tiles are centred on multiples of 32:
        /// 15 gives 0, 16 gives 1 and -17 gives -1.
        /// </summary>
        public static int GetLocX(float x)
        {
            return (int)Math.Floor((x + GConst.TileWidth / 2) * MC.Curr.DivisionByTileWidth);
        }

        /// <summary>
        /// Same conversion as GetLocX, on the vertical axis.
        /// </summary>
        public static int GetLocY(float y)
        {
            return (int)Math.Floor((y + GConst.TileHeight / 2) * MC.Curr.DivisionByTileWidth);
        }

        /// <summary>
        /// The world position of the centre of tile (x, y).
        /// </summary>
        public static CCPoint GetLoc(int x, int y)
        {
            return new CCPoint(x * GConst.TileWidth, y * GConst.TileHeight);
        }
    }
}
