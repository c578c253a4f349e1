using System;
using System.Collections.Generic;
using System.Linq;
using CocosSharp;
using Fenvivel.Shared.Entities.GameEntities;
using Microsoft.Xna.Framework;

namespace Fenvivel.Entities
{
    /// <summary>
    /// Holds one template tile for each Blocks value, and builds and caches the sprite frames
    /// that tiles, borders, rivers and roads draw with.
    ///
    /// Every mask id is a 4-bit set of sides: 8 is the left neighbour (x-1), 4 the bottom one
    /// (y-1), 2 the right one (x+1) and 1 the top one (y+1). Generated frames are one tile,
    /// 32x32 pixels, and their pixel rows run from the top of the tile down.
    /// </summary>
    public sealed class Tiles
    {
        private static volatile Tiles instance;
        private static readonly object syncRoot = new object();

        /// <summary>
        /// Pixels from the edge over which a masked tile fades into its neighbour, and over which
        /// the fog fades towards a visible neighbour.
        /// </summary>
        private const int FadeWidth = 8;

        /// <summary>
        /// Opacity of the fog over explored tiles that are not currently in sight.
        /// </summary>
        private const int FogAlpha = 128;

        private const int BorderWidth = 3;
        private const float RiverHalfWidth = 5;
        private const float RoadHalfWidth = 3;
        private static readonly Color RiverColor = new Color(53, 103, 168);
        private static readonly Color RoadColor = new Color(120, 86, 48);

        private static readonly int[] Sides = { 8, 4, 2, 1 };

        private static readonly Dictionary<string, CCSpriteFrame> spriteFrames = new Dictionary<string, CCSpriteFrame>();
        private static readonly Dictionary<int, CCSprite> fowMaskFrames = new Dictionary<int, CCSprite>();
        private static readonly Dictionary<string, CCSprite> borderMaskFrames = new Dictionary<string, CCSprite>();
        private static readonly Dictionary<int, CCSprite> riverFrames = new Dictionary<int, CCSprite>();
        private static readonly Dictionary<int, CCSprite> roadFrames = new Dictionary<int, CCSprite>();
        private static readonly Dictionary<int, CCSprite> diagonalRoadFrames = new Dictionary<int, CCSprite>();
        private static readonly Dictionary<int, CCSprite> maskFrames = new Dictionary<int, CCSprite>();
        private static readonly Dictionary<string, CCSpriteFrame> maskedFrames = new Dictionary<string, CCSpriteFrame>();
        private static readonly Dictionary<CCTexture2D, Color[]> texturePixels = new Dictionary<CCTexture2D, Color[]>();

        /// <summary>
        /// Indexed by a Blocks value (the byte stored in a chunk map). The distinct Blocks values
        /// run from 0 without gaps, so the list index of each template is its value.
        /// </summary>
        public List<Tile> TempTiles;

        private Tiles()
        {
            TempTiles = new List<Tile>();
            foreach (Blocks block in Enum.GetValues(typeof(Blocks)).Cast<Blocks>().Distinct())
            {
                var tile = new Tile();
                tile.Initialize(GetTemplateBlock(block));
                tile.TileType = block;
                TempTiles.Add(tile);
            }
        }

        public static Tiles Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                            instance = new Tiles();
                    }
                }
                return instance;
            }
        }

        /// <summary>
        /// Tile.Initialize only knows the original blocks, so the blocks added for the side-view
        /// entities are set up as the nearest of those: Air and ProceduralGrass are open space
        /// like Void, Cave is the dug-out backdrop.
        /// </summary>
        private static Blocks GetTemplateBlock(Blocks block)
        {
            switch (block)
            {
                case Blocks.Air:
                case Blocks.ProceduralGrass:
                    return Blocks.Void;
                case Blocks.Cave:
                    return Blocks.Background;
                default:
                    return block;
            }
        }

        /// <summary>
        /// The sprite sheet frame with this file name, or null if the sheet has none.
        /// </summary>
        public static CCSpriteFrame CreateOrGetSpriteFrame(string fileName)
        {
            CCSpriteFrame frame;
            if (!spriteFrames.TryGetValue(fileName, out frame))
            {
                frame = GameController.SpriteSheet.Frames.Find(f => f.TextureFilename == fileName);
                spriteFrames[fileName] = frame;
            }
            return frame;
        }

        /// <summary>
        /// Fog over an explored tile that is out of sight: translucent black, fading out over
        /// FadeWidth pixels towards each side whose bit is 0 (a neighbour in sight).
        /// </summary>
        public static CCSprite CreateOrGetFowMaskFrame(int maskId)
        {
            return CreateOrGetFadeFrame(fowMaskFrames, maskId, 0, FogAlpha, "fowMask");
        }

        /// <summary>
        /// A tile owned by a civilization: its faint CivColor over the whole tile, and a line of
        /// its BorderColor along each side whose bit is 0 (a neighbour with another owner).
        /// Cached per mask and colours, since each civilization has its own.
        /// </summary>
        public static CCSprite CreateOrGetBorderMaskFrame(int maskId, Civilization civilization)
        {
            var fill = civilization.CivColor;
            var line = civilization.BorderColor;
            var key = maskId + "_" + fill.R + "," + fill.G + "," + fill.B + "," + fill.A + "_" + line.R + "," + line.G + "," + line.B + "," + line.A;

            CCSprite sprite;
            if (!borderMaskFrames.TryGetValue(key, out sprite))
            {
                var fillColor = new Color(fill.R, fill.G, fill.B, fill.A);
                var lineColor = new Color(line.R, line.G, line.B, line.A);
                var pixels = new Color[GConst.TileWidth * GConst.TileHeight];
                for (int y = 0; y < GConst.TileHeight; y++)
                {
                    for (int x = 0; x < GConst.TileWidth; x++)
                    {
                        float distance;
                        GetNearestOpenSide(maskId, x, y, GConst.TileWidth, GConst.TileHeight, out distance);
                        pixels[y * GConst.TileWidth + x] = distance < BorderWidth ? lineColor : fillColor;
                    }
                }
                sprite = new CCSprite(CreateFrame(pixels, GConst.TileWidth, GConst.TileHeight, "borderMask" + maskId));
                borderMaskFrames[key] = sprite;
            }
            return sprite;
        }

        /// <summary>
        /// A river: a pool in the middle of the tile with a channel to each side whose bit is 1.
        /// </summary>
        public static CCSprite CreateOrGetRiverFrame(int maskId)
        {
            return CreateOrGetPathFrame(riverFrames, maskId, false, RiverHalfWidth, RiverColor, "river");
        }

        /// <summary>
        /// A road: a patch in the middle of the tile with a road to each side whose bit is 1.
        /// </summary>
        public static CCSprite CreateOrGetRoadFrame(int id)
        {
            return CreateOrGetPathFrame(roadFrames, id, false, RoadHalfWidth, RoadColor, "road");
        }

        /// <summary>
        /// The diagonal part of a road: a road from the middle to each corner whose bit is 1 (8
        /// bottom-left, 4 bottom-right, 2 top-right, 1 top-left). A negative id, which
        /// Road.GetDiagonalMaskId returns on failure, has no corners and gives an empty frame.
        /// </summary>
        public static CCSprite CreateOrGetDiagonalRoadFrame(int id)
        {
            return CreateOrGetPathFrame(diagonalRoadFrames, id, true, RoadHalfWidth, RoadColor, "diagonalRoad");
        }

        /// <summary>
        /// The river or road frame of this id from its cache, painted on first use.
        /// </summary>
        private static CCSprite CreateOrGetPathFrame(Dictionary<int, CCSprite> cache, int id, bool diagonal, float halfWidth, Color color, string name)
        {
            CCSprite sprite;
            if (!cache.TryGetValue(id, out sprite))
            {
                sprite = new CCSprite(CreateFrame(PaintPaths(id, diagonal, halfWidth, color), GConst.TileWidth, GConst.TileHeight, name + id));
                cache[id] = sprite;
            }
            return sprite;
        }

        /// <summary>
        /// The transparency mask of a terrain tile: opaque white, fading out over FadeWidth
        /// pixels towards each side whose bit is 0 (a neighbour of another kind that draws over
        /// this tile). CreateOrGetMaskedSprite applies the same fade.
        /// </summary>
        public static CCSprite CreateOrGetMaskFrame(int maskId)
        {
            return CreateOrGetFadeFrame(maskFrames, maskId, 255, 255, "mask");
        }

        /// <summary>
        /// The fog or mask frame of this id from its cache, painted on first use: grey of the
        /// given shade, of the given opacity inside the tile, fading out towards each side whose
        /// bit is 0.
        /// </summary>
        private static CCSprite CreateOrGetFadeFrame(Dictionary<int, CCSprite> cache, int maskId, int shade, int alpha, string name)
        {
            CCSprite sprite;
            if (!cache.TryGetValue(maskId, out sprite))
            {
                var pixels = new Color[GConst.TileWidth * GConst.TileHeight];
                for (int y = 0; y < GConst.TileHeight; y++)
                    for (int x = 0; x < GConst.TileWidth; x++)
                        pixels[y * GConst.TileWidth + x] = new Color(shade, shade, shade, (int)(alpha * GetMaskWeight(maskId, x, y, GConst.TileWidth, GConst.TileHeight)));
                sprite = new CCSprite(CreateFrame(pixels, GConst.TileWidth, GConst.TileHeight, name + maskId));
                cache[maskId] = sprite;
            }
            return sprite;
        }

        /// <summary>
        /// Gives a terrain tile's sprite a frame in which, near each side whose bit is 0, the
        /// tile fades into the picture of the neighbour on that side (or into transparency if
        /// there is none), and returns that sprite for the tile to add. The frames are cached
        /// per sprite file, mask and neighbour types (adjacentKey).
        /// </summary>
        public static CCNode CreateOrGetMaskedSprite(CCSprite sprite, string spriteFileName, int maskId, Dictionary<Direction, Tile> adjacentTiles, string adjacentKey, Tile tile)
        {
            var key = spriteFileName + "_" + maskId + "_" + adjacentKey;

            CCSpriteFrame frame;
            if (!maskedFrames.TryGetValue(key, out frame))
            {
                var source = sprite.SpriteFrame;
                int width = (int)source.TextureRectInPixels.Size.Width;
                int height = (int)source.TextureRectInPixels.Size.Height;
                var own = GetFramePixels(source, width, height);

                // The picture of the neighbour on each open side, where it has one.
                var neighbours = new Dictionary<int, Color[]>();
                foreach (var side in Sides)
                {
                    Tile neighbour;
                    if ((maskId & side) == 0 && adjacentTiles.TryGetValue(GetSideDirection(side), out neighbour)
                        && neighbour != null && !string.IsNullOrEmpty(neighbour.SpriteFileName))
                    {
                        var neighbourFrame = CreateOrGetSpriteFrame(neighbour.SpriteFileName);
                        if (neighbourFrame != null)
                            neighbours[side] = GetFramePixels(neighbourFrame, width, height);
                    }
                }

                var pixels = new Color[width * height];
                for (int y = 0; y < height; y++)
                {
                    for (int x = 0; x < width; x++)
                    {
                        int index = y * width + x;
                        float distance;
                        int side = GetNearestOpenSide(maskId, x, y, width, height, out distance);
                        float weight = Math.Min(1, distance / FadeWidth);

                        Color[] under;
                        if (side == 0 || weight >= 1)
                            pixels[index] = own[index];
                        else if (neighbours.TryGetValue(side, out under))
                            pixels[index] = Color.Lerp(under[index], own[index], weight);
                        else
                            pixels[index] = Color.Lerp(new Color(own[index].R, own[index].G, own[index].B, 0), own[index], weight);
                    }
                }

                frame = CreateFrame(pixels, width, height, spriteFileName);
                maskedFrames[key] = frame;
            }

            sprite.SpriteFrame = frame;
            return sprite;
        }

        /// <summary>
        /// A frame over a new texture holding the pixels. The name is what the frame shows (a
        /// masked tile keeps the name of its sheet frame).
        /// </summary>
        private static CCSpriteFrame CreateFrame(Color[] pixels, int width, int height, string name)
        {
            var texture = new CCTexture2D(width, height);
            texture.XNATexture.SetData(pixels);
            return new CCSpriteFrame(texture, new CCRect(0, 0, width, height)) { TextureFilename = name };
        }

        /// <summary>
        /// The pixels of a frame's rectangle, width by height from its origin; pixels that fall
        /// outside the texture stay transparent. A texture's pixels are read once and kept.
        /// </summary>
        private static Color[] GetFramePixels(CCSpriteFrame frame, int width, int height)
        {
            var texture = frame.Texture.XNATexture;
            Color[] data;
            if (!texturePixels.TryGetValue(frame.Texture, out data))
            {
                data = new Color[texture.Width * texture.Height];
                texture.GetData(data);
                texturePixels[frame.Texture] = data;
            }

            int originX = (int)frame.TextureRectInPixels.MinX;
            int originY = (int)frame.TextureRectInPixels.MinY;
            var pixels = new Color[width * height];
            for (int y = 0; y < height && originY + y < texture.Height; y++)
                for (int x = 0; x < width && originX + x < texture.Width; x++)
                    pixels[y * width + x] = data[(originY + y) * texture.Width + originX + x];
            return pixels;
        }

        /// <summary>
        /// Of the sides whose bit is 0, the one nearest to pixel (x, y), with the distance from
        /// that side's edge to the pixel centre. Returns 0 and an endless distance when every
        /// bit is set.
        /// </summary>
        private static int GetNearestOpenSide(int maskId, int x, int y, int width, int height, out float distance)
        {
            int nearest = 0;
            distance = float.MaxValue;
            foreach (var side in Sides)
            {
                if ((maskId & side) != 0)
                    continue;

                float d;
                if (side == 8)
                    d = x;
                else if (side == 4)
                    d = height - 1 - y;
                else if (side == 2)
                    d = width - 1 - x;
                else
                    d = y;
                d += 0.5f;

                if (d < distance)
                {
                    distance = d;
                    nearest = side;
                }
            }
            return nearest;
        }

        /// <summary>
        /// 1 inside the tile, falling to 0 at the edge of each side whose bit is 0.
        /// </summary>
        private static float GetMaskWeight(int maskId, int x, int y, int width, int height)
        {
            float distance;
            GetNearestOpenSide(maskId, x, y, width, height, out distance);
            return Math.Min(1, distance / FadeWidth);
        }

        private static Direction GetSideDirection(int side)
        {
            switch (side)
            {
                case 8:
                    return Direction.Left;
                case 4:
                    return Direction.Bottom;
                case 2:
                    return Direction.Right;
                default:
                    return Direction.Top;
            }
        }

        /// <summary>
        /// Paints a band of the given half width from the middle of the tile towards each side
        /// (or, when diagonal, each corner) whose bit is 1. Side paths also get a round patch in
        /// the middle, so a tile with no neighbours still shows a spot.
        /// </summary>
        private static Color[] PaintPaths(int maskId, bool diagonal, float halfWidth, Color color)
        {
            var pixels = new Color[GConst.TileWidth * GConst.TileHeight];
            float centreX = GConst.TileWidth / 2f;
            float centreY = GConst.TileHeight / 2f;
            float diagonalStep = (float)Math.Sqrt(0.5);

            for (int y = 0; y < GConst.TileHeight; y++)
            {
                for (int x = 0; x < GConst.TileWidth; x++)
                {
                    // Offset of the pixel centre from the middle of the tile, with y pointing up.
                    float dx = x + 0.5f - centreX;
                    float dy = centreY - (y + 0.5f);

                    bool painted = !diagonal && dx * dx + dy * dy <= halfWidth * halfWidth;
                    foreach (var side in Sides)
                    {
                        if (maskId < 0 || (maskId & side) == 0)
                            continue;

                        float ux, uy;
                        if (diagonal)
                        {
                            ux = (side == 8 || side == 1 ? -1 : 1) * diagonalStep;
                            uy = (side == 8 || side == 4 ? -1 : 1) * diagonalStep;
                        }
                        else
                        {
                            ux = side == 8 ? -1 : side == 2 ? 1 : 0;
                            uy = side == 4 ? -1 : side == 1 ? 1 : 0;
                        }

                        float along = dx * ux + dy * uy;
                        float across = Math.Abs(dx * uy - dy * ux);
                        if (along >= 0 && across <= halfWidth)
                            painted = true;
                    }

                    if (painted)
                        pixels[y * GConst.TileWidth + x] = color;
                }
            }
            return pixels;
        }
    }
}
