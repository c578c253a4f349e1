/*
 * Draws the HUD minimap: one square per tile of the chunk area, coloured by ownership, entities
 * and fog of war, plus a white outline of the tiles currently on screen. UpdateMiniMap reuses one
 * draw node, clearing and redrawing it on each call, then reattaches it under the minimap node at
 * (12, -350).
 */
using System.Linq;
using CocosSharp;
using Fenvivel.Entities.GameEntities;
using Fenvivel.Utils;

namespace Fenvivel.Entities.UI
{
    public class PlayerUI
    {
        [System.NonSerialized]
        CCNode node;
        [System.NonSerialized]
        CCNode miniMap;
        [System.NonSerialized]
        public CCDrawNode MiniMapDraw;

        public CCNode Node
        {
            get
            {
                if (node == null)
                    node = new CCNode();
                return node;
            }
        }

        public PlayerUI()
        {
            node = new CCNode();
            miniMap = new CCNode();
            miniMap.PositionY = -350;
            miniMap.PositionX = 12;
            node.AddChild(miniMap);
        }

        public void UpdateMiniMap(Chunk chunk)
        {
            if (MiniMapDraw == null)
            {
                MiniMapDraw = new CCDrawNode();
                MiniMapDraw.BlendFunc = CCBlendFunc.NonPremultiplied;
            }
            else
                MiniMapDraw.Clear();
            // Each tile becomes a size-by-size square at (i * size, j * size).
            int size = GConst.MinimapScale;

            for (int i = 0; i < GConst.ChunkWidth; i++)
            {
                for (int j = 0; j < GConst.ChunkHeight; j++)
                {
                    Tile plot = MC.Curr.World.GetTileAt(i, j);
                    CCColor4B color = plot.MapColor;

                    // Owned land takes its civilization's colour at full opacity, or white if a
                    // City stands on it. Otherwise a unit shows white, then a forest dark green,
                    // then a mountain brown, else the tile's own map colour.
                    if (!plot.IsWater && plot.CivilizationOwner != null)
                    {
                        if (plot.Entities.Count > 0 && plot.Entities.Any(n => n is City))
                            color = new CCColor4B(255, 255, 255, 255);
                        else
                        {
                            color = plot.CivilizationOwner.CivColor;
                            color.A = 255;
                        }
                    }
                    else if (plot.Entities.Count > 0 && plot.Entities.Any(n => n is UnitEntity))
                        color = new CCColor4B(255, 255, 255, 255);
                    else if (plot.Entities.Count > 0 && plot.Entities.Any(n => n is Forest))
                        color = new CCColor4B(24, 55, 13, 255);
                    else if (plot.Entities.Count > 0 && plot.Entities.Any(n => n is Mountain))
                        color = new CCColor4B(53, 44, 31, 255);


                    // Unexplored tiles, those with FogOfWar 0, are drawn black over any colour
                    // chosen above, except Bounds tiles.
                    if (plot.TileType != Blocks.Bounds && MC.Curr.World.PlayerCiv.FogOfWar[i, j] == 0)
                        color = CCColor4B.Black;

                    MiniMapDraw.DrawRect(new CCRect(i * size, j * size, size, size), color, 1, new CCColor4B(0, 0, 0, 0));
                }
            }

            CCCamera camera = (MC.Curr.World.GameplayLayer as CCNode).Camera;

            // The viewport's lower-left tile is the camera centre, shifted by how far the cursor
            // node has moved from the player's start and by half the screen, then divided by the
            // tile size.
            float cursorOffsetX = MC.Curr.World.PlayerInitialPositionX - MC.Curr.World.GameCursor.Node.PositionX;
            float cursorOffsetY = MC.Curr.World.PlayerInitialPositionY - MC.Curr.World.GameCursor.Node.PositionY;
            float screenWidth = GConst.ScreenWidth;
            float screenHeight = GConst.ScreenHeight;

            if (MC.Curr.TouchScreen != null)
            {
                // The covered area scales with CurrentZoom / InitialZoom, so a ratio of 2 doubles
                // the tiles the outline spans.
                screenWidth = GConst.ScreenWidth * (MC.Curr.TouchScreen.CurrentZoom / GConst.InitialZoom);
                screenHeight = GConst.ScreenHeight * (MC.Curr.TouchScreen.CurrentZoom / GConst.InitialZoom);
            }

            float xNow = (-cursorOffsetX + camera.CenterInWorldspace.X - screenWidth * 0.5f) / GConst.TileWidth;
            float yNow = (-cursorOffsetY + camera.CenterInWorldspace.Y - screenHeight * 0.5f) / GConst.TileHeight;

            int WidthB = (int)screenWidth / GConst.TileWidth;
            int HeightB = (int)screenHeight / GConst.TileHeight;

            int StartX = (int)xNow;
            int StartY = (int)yNow + 3;

            // The outline is first cut at the chunk's far edges. A negative start is then moved to
            // 0 and the size reduced by the overshoot, so StartX -4 with width 20 becomes 0 and
            // 16.
            if (StartX + WidthB > GConst.ChunkWidth)
                WidthB += GConst.ChunkWidth - (StartX + WidthB);

            if (StartY + HeightB > GConst.ChunkHeight)
                HeightB += GConst.ChunkHeight - (StartY + HeightB);

            if (StartX < 0)
            {
                WidthB += StartX;
                StartX = 0;
            }
            if (StartY < 0)
            {
                HeightB += StartY;
                StartY = 0;
            }

            MiniMapDraw.DrawRect(new CCRect(StartX * size, StartY * size, WidthB * size, HeightB * size), CCColor4B.Transparent, 1, CCColor4B.White);
            // All children are detached before the reused draw node is added back, so it is never
            // attached twice.
            miniMap.RemoveAllChildren(true);
            miniMap.AddChild(MiniMapDraw, 999999999);
        }
    }
}
