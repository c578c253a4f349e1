/*
 * Stores and drives one MapWidth by MapHeight slice of the game map. It keeps a flat byte array of
 * block ids, a grid of Tile objects created on demand, a solid/void grid, a movement-cost grid for
 * the pathfinder, a flat light grid and the entities placed on the slice. GenerateChunk fills the
 * block ids; the Generate*, Fill* and Add* passes then decorate tiles through MC.Curr.World, and
 * several of them run at most once per chunk behind their Initial* flags. Columns convert as world
 * = local + X * MapWidth, and flat cells are indexed y * MapWidth + x. At run time ShowTiles culls
 * and lights tiles against the camera and the player's fog of war, UpdateLightmap rebuilds light
 * on a pool thread under lockObj, and a per-frame Activity callback disposes hidden tiles; Reload
 * rebuilds the non-serialized scene state after a load.
 */
using CocosSharp;
using Fenvivel.Entities.GameEntities;
using Fenvivel.Shared.Entities;
using Fenvivel.Shared.Entities.GameEntities;
using Fenvivel.Utils;
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace Fenvivel.Entities
{
    /// <summary>
    /// Binary serialization keeps only fields not marked NonSerialized; the marked ones come back
    /// as null or false. That is why Initialize is guarded by the non-serialized initialized flag,
    /// so Reload can rebuild the nodes, collisions and light grid, and why DisposeIfNecessary
    /// recreates TilesToDispose when it is null.
    /// </summary>
    [Serializable]
    public class Chunk : IDisposable
    {
        /// <summary>
        /// Builds a cobblestone box of side 2 * size + 1 centred on local (x, y), hollows its
        /// interior, then furnishes it. With size 2 and x = 10 the box covers columns 8 to 12, and
        /// columns 9 to 11 on rows y - 1 to y + 1 become the hollow inside. Torches go left and
        /// right of the centre, a chest with golden coins goes below it, and one random occupant is
        /// added.
        /// </summary>
        private void AddSimpleDungeon(int x, int y, int size = 2)
        {
            for (int xx = x - size; xx <= x + size; xx++)
            {
                for (int yy = y - size; yy <= y + size; yy++)
                {
                    // xx is a local column that can run past either chunk edge, so it is turned
                    // into a world column and the world places the tile in whichever chunk owns
                    // it.
                    Tile t = Fenvivel.Utils.MC.Curr.World.AddTileAt(GetWorldX(xx), yy, Blocks.CobbleStone);

                    if (t != null)
                    {
                        t.IsNatural = true;

                        // True only for cells off all four border rows and columns, which become
                        // the room's hollow interior.
                        if (xx != x - size && xx != x + size && yy != y - size && yy != y + size)
                        {
                            if (t != null)
                            {
                                // The interior cell may belong to a neighbouring chunk, so that
                                // chunk's solid/void grid and collisions are the ones updated;
                                // GetLocalX wraps xx into that chunk's columns.
                                Chunk chunk = Fenvivel.Utils.MC.Curr.World.GetChunkAt(GetWorldX(xx));
                                t.IsBackground = true;
                                t.IsPassable = false;
								chunk.MakeVoid(chunk.GetLocalX(xx), yy);
                                // Rebuilds this chunk's collision map after each interior cell is
                                // voided, so the collision data matches the new opening.
                                chunk.UpdateCollisions();
                            }
                        }
                    }
                }
            }

            Tile tpos = Fenvivel.Utils.MC.Curr.World.GetTileAt(GetWorldX(x - 1), y);
            if (tpos != null)
            {
                new Torch().Attach(tpos);
            }

            tpos = Fenvivel.Utils.MC.Curr.World.GetTileAt(GetWorldX(x + 1), y);
            if (tpos != null)
            {
                new Torch().Attach(tpos);
            }

            tpos = Fenvivel.Utils.MC.Curr.World.GetTileAt(GetWorldX(x), y - 1);
            if (tpos != null)
            {
                Chest c = new Chest();
                c.AddGoldenCoins();
                c.Attach(tpos);
            }

            // The roll picks the occupant: below 50 gives bones beside the centre, 50 to 74 a
            // skeleton and anything higher a zombie.
            int rnd = CCRandom.GetRandomInt(0, 100);
            if (rnd < 50)
            {
                Bones bones = new Bones();
                Fenvivel.Utils.MC.Curr.World.AddEntity(bones, GetWorldX(x + 1), y);
            }
            else if (rnd < 75)
            {
                Skeleton sk = new Skeleton();
                Fenvivel.Utils.MC.Curr.World.AddEntity(sk, GetWorldX(x), y, false);
            }
            else
            {
                Zombie zo = new Zombie();
                Fenvivel.Utils.MC.Curr.World.AddEntity(zo, GetWorldX(x), y);
            }
        }

        /// <summary>
        /// Marks cells of civ.FogOfWar around (x, y) in two rings. Cells within Tools.Distance of
        /// radius become 2. A square one cell wider then turns any still-0 cell into 1, leaving
        /// cells already at 1 or 2 unchanged. ShowTiles skips drawing cells at 0, draws the fog
        /// overlay on cells at 1 and removes it on cells at 2. For radius 1 at (5, 5), the close
        /// cells become 2 and the untouched cells of the square from 3 to 7 become 1.
        /// </summary>
        public void RevealFogOfWar(int x, int y, int radius, Fenvivel.Shared.Entities.GameEntities.Civilization civ)
        {
            for (int xx = x - radius; xx <= x + radius; xx++)
            {
                for (int yy = y - radius; yy <= y + radius; yy++)
                {
                    if (xx >= 0 && xx < Configuration.MapWidth && yy >= 0 && yy < Configuration.MapHeight)
                    {
                        if (Tools.Distance(xx, yy, x, y) <= radius)
                            civ.FogOfWar[xx, yy] = 2;
                    }
                }
            }
            // Widening by one makes the second loop reach the cells just outside the visible
            // circle.
            radius++;
            for (int xx = x - radius; xx <= x + radius; xx++)
            {
                for (int yy = y - radius; yy <= y + radius; yy++)
                {
                    if (xx >= 0 && xx < Configuration.MapWidth && yy >= 0 && yy < Configuration.MapHeight)
                    {
                        if (civ.FogOfWar[xx, yy] == 0)
                            civ.FogOfWar[xx, yy] = 1;
                    }
                }
            }
            // The minimap and civ borders are refreshed only while a human player's civ is taking
            // its turn.
            if (Utils.MC.Curr.World.CurrentCivTurn.PlayerType == PlayerType.Human)
            {
                Utils.MC.Curr.World.PlayerUI.UpdateMiniMap(this);
                Utils.MC.Curr.World.CurrentChunk.DrawCivBorders();
            }
            // These flags tell the scene to re-run tile display; ShowTiles clears FOWUpdated when
            // it completes its pass.
            GameController.Scene.ForceShowTiles = true;
            FOWUpdated = true;
        }

        /// <summary>
        /// Checks the cell itself and its four orthogonal neighbours; the four nested tests exclude
        /// each diagonal corner of the 3 by 3 block. Returns true when any of them is fully
        /// revealed (fog value 2) for the civ whose turn it is, and skips cells outside the map.
        /// </summary>
        private bool IsAdjacentToRevealedMap(int x, int y)
        {
            for (int xx = x - 1; xx <= x + 1; xx++)
            {
                for (int yy = y - 1; yy <= y + 1; yy++)
                {
                    if (xx >= 0 && xx < Configuration.MapWidth && yy >= 0 && yy < Configuration.MapHeight)
                    {
                        if (xx != x - 1 || yy != y - 1)
                        {
                            if (xx != x + 1 || yy != y - 1)
                            {
                                if (xx != x - 1 || yy != y + 1)
                                {
                                    if (xx != x + 1 || yy != y + 1)
                                    {
                                        if (Fenvivel.Utils.MC.Curr.World.CurrentCivTurn.FogOfWar[xx, yy] == 2)
                                            return true;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Runs once per chunk, because the flag is set before anything else. With a
        /// GConst.DungeonProbability percent chance it scans columns left to right and rows from
        /// DungeonsLevel downward. The first cell whose noise at scale 0.05 lies strictly between 0
        /// and 180 gets a dungeon, provided no Chest is among the chunk's entities. The return
        /// stops the scan, so one call adds at most one dungeon.
        /// </summary>
        internal void AddDungeonsWithTreasures()
        {
            if (!InitialTreasuresAdded)
            {
                InitialTreasuresAdded = true;
                if (CCRandom.GetRandomInt(0, 100) < GConst.DungeonProbability)
                {
                    for (int x = 0; x < Configuration.MapWidth; x++)
                    {
                        for (int y = GConst.DungeonsLevel; y >= 0; y--)
                        {
                            var noise = GetNoise2D(x, y, 0.05f);

                            if (noise > (0) && noise < (180))
                            {
                                if (this.Entities.Count(e => e is Chest) == 0)
                                {
                                    AddSimpleDungeon(x, y);
                                    return;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Indexed [localX, y]; true means an impassable tile fills the cell. It is filled by
        /// UpdateSolidVoidMap, edited cell by cell by MakeVoid and MakeSolid, and read by IsSolid;
        /// cells with no tile count as void.
        /// </summary>
        public bool[,] solidVoidMap;

        /// <summary>
        /// Runs once per chunk; water is poured before lava.
        /// </summary>
        internal void FillFluids()
        {
            if (!InitialFluidsFill)
            {
                InitialFluidsFill = true;
                FillWater();
                FillLava();
            }
        }

        /// <summary>
        /// For every column, rows from GConst.LavaLevel down to 0 that have no tile or an
        /// impassable one are replaced by a full lava tile. Each cell has its own try block, so an
        /// exception is logged and the fill carries on with the next cell.
        /// </summary>
        private void FillLava()
        {
            for (int x = 0; x < Configuration.MapWidth; x++)
            {
                for (int y = GConst.LavaLevel; y >= 0; y--)
                {
                    try
                    {
                        int xW = GetWorldX(x);
                        Tile tile = GetTileAt(xW, y);

                        if (tile == null || !tile.IsPassable)
                        {
                            if (tile != null)
                                RemoveTile(tile, true);

                            // AddTile can return null when the cell is out of range or creation
                            // fails, in which case this line throws and the catch below logs it.
                            AddTile(Blocks.Lava, xW, y).FilledState = 1;
                        }

                    }
                    catch (Exception e)
                    {
                        MC.Curr.LogException(e);
                    }
                }
            }
        }

        /// <summary>
        /// Pours water into each column from GConst.SeaLevel downward. Cells with no tile or an
        /// impassable tile become full water, and the surroundings are painted with Desert in a
        /// radius of 2, with Mountain and GrassLand as the block list. The first passable cell met
        /// ends that column; with a 25 percent chance algae then grows upward from the cell above
        /// it.
        /// </summary>
        private void FillWater()
        {
            List<Blocks> blocks = new List<Blocks>();
            blocks.Add(Blocks.Mountain);
            blocks.Add(Blocks.GrassLand);

            for (int x = 0; x < Configuration.MapWidth; x++)
            {
                for (int y = GConst.SeaLevel; y >= 0; y--)
                {
                    try
                    {
                        int xW = GetWorldX(x);
                        Tile tile = GetTileAt(xW, y);

                        if (tile == null || !tile.IsPassable)
                        {
                            if (tile != null)
                                RemoveTile(tile, true);

                            Fenvivel.Utils.MC.Curr.World.PaintWithBlockRound(xW, y, 2, Blocks.Desert, blocks);
                            AddTile(Blocks.Water, xW, y).FilledState = 1;

                        }
                        else
                        {
                            // Example: if rows 20 to 16 turned into water and row 15 is passable,
                            // the loop stops at 15 and algae may start at row 16, the lowest new
                            // water cell.
                            if (CCRandom.GetRandomInt(0, 100) < 25)
                                GenerateAlgae(x, y + 1);

                            break;
                        }

                    }
                    catch (Exception e)
                    {
                        MC.Curr.LogException(e);
                    }
                }
            }
        }

        /// <summary>
        /// x is local and turned into a world column. The height is drawn from GetRandomInt(1,
        /// GConst.MaxVinesHeight) and the loop is clamped to the map's height. Unlike algae, cells
        /// that do not qualify are skipped rather than ending the run.
        /// </summary>
        private void GenerateVines(int x, int y)
        {
            int xx = GetWorldX(x);
            Tile t;
            int height = CCRandom.GetRandomInt(1, GConst.MaxVinesHeight);

            // Vines cover the background tiles of this column from y up to y+height.
            for (int yy = y; yy < Math.Min(y + height, Configuration.MapHeight); yy++)
            {
                t = Fenvivel.Utils.MC.Curr.World.GetTileAt(xx, yy);
                if (t != null && t.TileType == Blocks.Background && t.Entities.Count == 0)
                    new Vines().Attach(t);
            }
        }

        /// <summary>
        /// Attaches algae from y upward for a random height, clamped to the map's height. It stops
        /// at the first cell that is missing or not water, so the algae always forms one unbroken
        /// column inside the water.
        /// </summary>
        private void GenerateAlgae(int x, int y)
        {
            int xx = GetWorldX(x);
            Tile t;
            int height = CCRandom.GetRandomInt(1, GConst.MaxAlgaeHeight);

            for (int yy = y; yy < Math.Min(y + height, Configuration.MapHeight); yy++)
            {
                t = Fenvivel.Utils.MC.Curr.World.GetTileAt(xx, yy);
                if (t == null || t.TileType != Blocks.Water)
                    break;
                new Algae().Attach(t);
            }
        }

        /// <summary>
        /// Tears down the chunk's scene state: light cells, the root node and the collision map
        /// with its node. Any exception is shown instead of being thrown, so a failed teardown does
        /// not stop the caller.
        /// </summary>
        public void Dispose()
        {
            try
            {
                // Cleared first so that timed light updates, which require ChunkLoaded, no longer
                // start for this chunk.
                ChunkLoaded = false;

                if (lightMap != null)
                {
                    for (int x = 0; x < Configuration.MapWidth; x++)
                    {
                        for (int y = 0; y < Configuration.MapHeight; y++)
                        {

                            if (TileMap[x, y] != null && lightMap[x * y] != null)
                            {
                                lightMap[x * y].Dispose();
                                lightMap[x * y] = null;
                            }
                        }
                    }
                }

                Node.Dispose();
                if (Collisions != null)
                {
                    Collisions.Dispose();
                    Collisions.Node.Dispose();
                }

                for (int i = 0; i < (Configuration.MapWidth * Configuration.MapHeight); i++)
                    if (lightMap != null && lightMap[i] != null)
                        lightMap[i].Dispose();
            }
            catch (Exception e)
            {
                MC.Curr.ShowException(e);
            }
        }

        // Do not change order of parameter, BIN serialization use it - otherwise get "illegal cast"
        // If we really want to change them, then we have to use custom serialization

        [NonSerialized]
        private CCNode node; // Do not serialize this

        /// <summary>
        /// Set true by UpdateCollisions and Reload. It is false after construction, Dispose or a
        /// failed generation, and UpdateLightmap only runs timed updates while it is true.
        /// </summary>
        public bool ChunkLoaded;

        [NonSerialized]
        public MapCollisions Collisions;

        /// <summary>
        /// Starts 60 seconds in the past, so the first timed light update is due at once.
        /// </summary>
        public DateTime LastTimeLightMapUpdate = DateTime.Now.AddSeconds(-60);

        /// <summary>
        /// Copied from GConst.GroundLevel by GenerateChunk and exposed through GroundLevel.
        /// </summary>
        int groundLevel;

        /// <summary>
        /// Holds one block id per cell, indexed y * MapWidth + localX. It is allocated only by
        /// GenerateChunk, so every method that reads its length or cells needs generation to have
        /// run. RemoveTile writes 0 into a cell, and ShowTiles skips tiles of type 0.
        /// </summary>
        protected byte[] map;

        /// <summary>
        /// One Light per cell with the same flat index as map. It is not serialized, so Initialize
        /// allocates it again and resets every cell to a light value of 0.
        /// </summary>
        [NonSerialized]
        public Light[] lightMap;

        /// <summary>
        /// Indexed [localX, y]. Null slots are filled lazily by GetTileAt from the block id in map;
        /// RemoveTile sets a slot back to null.
        /// </summary>
        public Tile[,] TileMap;

        /// <summary>
        /// Tiles whose nodes DisposeIfNecessary checks every five seconds, disposing those no
        /// longer visible.
        /// </summary>
        [NonSerialized]
        public List<Tile> TilesToDispose = new List<Tile>();

        [NonSerialized]
        public bool LightmapAtLeastOnceCalculated;

        /// <summary>
        /// Set while UpdateLightmap is queuing work and recursing to neighbours, so a nested call
        /// for this chunk returns at once.
        /// </summary>
        private bool lightmapUpdating;

        /// <summary>
        /// Guards the light grid: the pool job in UpdateLightmap writes it under this lock and
        /// ShowTiles reads it under the same lock. UpdateLightmap recreates it if it is null.
        /// </summary>
        private object lockObj = new object();

        /// <summary>
        /// Starts 60 seconds in the past, so the first unforced pathfinding rebuild is due at once.
        /// </summary>
        public DateTime LastTimePathfindingMapUpdate = DateTime.Now.AddSeconds(-60);

        /// <summary>
        /// Movement cost per cell, indexed [localX, y]. UpdatePathfindingMap rebuilds it and
        /// GetMapForPathFinder copies it into a larger grid.
        /// </summary>
        private float[,] localPathMap;

        /// <summary>
        /// Not serialized, so it reads false after a load and Reload's call to Initialize rebuilds
        /// the scene nodes exactly once.
        /// </summary>
        [NonSerialized]
        private bool initialized;

        /// <summary>
        /// X is the chunk's index along the world. It must be set before Initialize, since the
        /// other members use it to convert columns. The block array is not allocated here;
        /// GenerateChunk does that.
        /// </summary>
        public Chunk(int x)
        {
            X = x;
            solidVoidMap = new bool[Configuration.MapWidth, Configuration.MapHeight];

            Initialize();
            ChunkLoaded = false;

            Entities = new List<GameEntity>();

            TileMap = new Tile[Configuration.MapWidth, Configuration.MapHeight];
        }

        /// <summary>
        /// Brings the collision and pathfinding data up to date with the tiles. The solid/void grid
        /// is refreshed first; then MapCollisions.PopulateFrom gets up to ten attempts, and the
        /// later iterations do nothing once one attempt returns true. UpdatePathfindingMap is
        /// called without force, so it rebuilds only if five seconds have passed since the last
        /// rebuild. Exceptions are logged and leave ChunkLoaded unchanged.
        /// </summary>
        internal void UpdateCollisions()
        {
            try
            {
                if (Collisions == null)
                    Collisions = new MapCollisions();

                Collisions.Chunk = this;
                UpdateSolidVoidMap();

                bool result = false;
                for (int i = 0; i < 10; i++)
                {
                    if (result == false) // try to improve collision map
                        result = Collisions.PopulateFrom(this);
                }

                UpdatePathfindingMap();

                ChunkLoaded = true;

            }
            catch (Exception e)
            {
                MC.Curr.LogException(e);
            }
        }

        /// <summary>
        /// Takes a tile out of the chunk. It lowers the world tile count, zeroes its block id,
        /// marks the cell void and impassable, empties its TileMap slot and removes its node. A
        /// later GetTileAt on the cell therefore creates a fresh tile of block id 0. Background
        /// tiles are flagged ToRemove and typed Void only when force is true.
        /// </summary>
        internal void RemoveTile(Tile tile, bool force = false)
        {
            MC.Curr.World.TilesCount--;

            // The index is built from the tile's own local coordinates and checked against the
            // array, so a tile with bad coordinates leaves map untouched instead of throwing.
            int index = tile.LocalY * Configuration.MapWidth + tile.LocalX;
            if (index >= 0 && index < map.Length)
                map[index] = 0;

            MakeVoid(tile.LocalX, tile.LocalY);
            tile.IsPassable = false;

            if (!tile.IsBackground || force)
            {
                tile.ToRemove = true;
                tile.TileType = Blocks.Void;
            }

            TileMap[tile.LocalX, tile.LocalY] = null;
            tile.RemoveNode();
        }

        /// <summary>
        /// Created on first access. After a load the field is null, so the next access creates a
        /// fresh root node for the rebuilt children.
        /// </summary>
        public CCNode Node
        {
            get
            {
                if (node == null)
                    node = new CCNode();

                return node;
            }
        }

        /// <summary>
        /// These draw nodes and layers are not serialized and are created again by Initialize and
        /// DrawCivBorders.
        /// </summary>
        [NonSerialized]
        public CCDrawNode TileGrid;

        [NonSerialized]
        public CCNode TileYieldsNode;

        [NonSerialized]
        public CCNode CityBarsNode;

        [NonSerialized]
        public CCNode CivBorders;

        [NonSerialized]
        public CCDrawNode PathfindingPreview;

        /// <summary>
        /// Sampling scale for the noise methods when no custom scale is passed; GenerateChunk sets
        /// it to 0.02.
        /// </summary>
        protected float scale;

        public bool IsInitialized;

        /// <summary>
        /// Shifts x by 100000 plus this chunk's starting world column, so all chunks sample one
        /// continuous noise field. The last column of chunk 0 and the first column of chunk 1 are
        /// therefore one unit apart. y is not shifted. The raw noise is multiplied by 128 and
        /// raised by 128, and every threshold the generator passes compare against this scaled
        /// value. If MapWidth were 64, local x 5 in chunk 2 would be sampled at 100133 times the
        /// scale.
        /// </summary>
        public float GetNoise2D(float x, float y, float? customScale = null)
        {
            x = 100000 + (X * Configuration.MapWidth) + x; // randomizing so it always will be longer
            if (customScale.HasValue)
                return SimplexNoise.Generate(x * customScale.Value, y * customScale.Value) * 128 + 128;
            return SimplexNoise.Generate(x * scale, y * scale) * 128 + 128;
        }

        /// <summary>
        /// Same column shift as GetNoise2D, sampled along one axis at the default scale.
        /// </summary>
        public float GetNoise1D(float x)
        {
            x = 100000 + (X * Configuration.MapWidth) + x; // randomizing so it always will be longer
            return SimplexNoise.Generate(x * scale) * 128 + 128;
        }

        /// <summary>
        /// Only makes sure the border node exists. Its z order of 999999998 puts it above the tile
        /// grid and below the yield, city bar and pathfinding layers.
        /// </summary>
        public void DrawCivBorders()
        {
            if (CivBorders == null)
            {
                CivBorders = new CCDrawNode();
                Node.AddChild(CivBorders, 999999998);
            }
        }

        private void DrawCivBorderLine(Tile t, Direction dir, CCColor4B color)
        {
        }

        /// <summary>
        /// Scheduled on the root node by Initialize; exceptions from the disposal sweep are shown
        /// rather than allowed to stop the callback.
        /// </summary>
        private void Activity(float seconds)
        {
            try
            {
                DisposeIfNecessary(seconds);
            }
            catch (Exception e)
            {
                MC.Curr.ShowException(e);
            }
        }

        private float disposeIfNecessaryTimer = 0;

        /// <summary>
        /// Adds up frame time and runs a sweep once more than five seconds have built up, then
        /// resets the timer. The sweep disposes listed tiles whose nodes exist and are hidden.
        /// After a load the list is null, so it is recreated under MC.LockObj first.
        /// </summary>
        private void DisposeIfNecessary(float seconds)
        {
            disposeIfNecessaryTimer += seconds;
            if (disposeIfNecessaryTimer > 5)
            {
                if (TilesToDispose == null)
                {
                    lock (Fenvivel.Utils.MC.LockObj)
                    {
                        TilesToDispose = new List<Tile>();
                    }
                }
                disposeIfNecessaryTimer = 0;
                foreach (var tile in TilesToDispose)
                {
                    if (tile != null && tile.Node != null && !tile.Node.Visible)
                    {
                        tile.Dispose();
                    }
                }
            }
        }

        internal void Save()
        {
            for (int i = this.Entities.Count - 1; i >= 0; i--)
            {
                GameEntity e = this.Entities[i];
                var lx = e.LocationX;
                var ly = e.LocationY;
            }
        }

        public List<GameEntity> Entities
        {
            get;
            set;
        }

        /// <summary>
        /// x is local. Returns Blocks.Bounds when the world has no tile at that place, which
        /// callers can treat as the map edge.
        /// </summary>
        public Blocks GetBlockType(int x, int y)
        {
            int xx = GetWorldX(x);
            Tile tile = Fenvivel.Utils.MC.Curr.World.GetTileAt(xx, y);
            if (tile != null)
                return tile.TileType;
            return Blocks.Bounds;
        }

        /// <summary>
        /// worldY is used directly as the local row. True when the cell and the cell above are both
        /// free; cells outside the chunk count as free because IsSolid returns false for them.
        /// </summary>
        public bool CanFitIn(int worldX, int worldY)
        {
            int localX = GetLocalX(worldX);
            int localY = worldY;
            bool solidAbove = IsSolid(localX, localY + 1);

            if (!IsSolid(localX, localY))
                return !solidAbove;
            return false;
        }

        /// <summary>
        /// A cell supports standing when the cell below is solid and the cell and the one above are
        /// free. Example: solid at y - 1 and free at y and y + 1 gives true; with air below it is
        /// true only if the world tile below is water.
        /// </summary>
        public bool CanStandIn(int worldX, int worldY)
        {
            int localX = GetLocalX(worldX);
            int localY = worldY;
            bool solidAbove = IsSolid(localX, localY + 1);
            bool solidHere = IsSolid(localX, localY);
            bool canStand = IsSolid(localX, localY - 1) && !solidHere && !solidAbove;

            if (!canStand && !solidHere && !solidAbove)
            {
                // standing on water is allowed too
                Tile below = Fenvivel.Utils.MC.Curr.World.GetTileAt(worldX, worldY - 1);
                if (below != null && below.TileType == Blocks.Water)
                    canStand = true;
            }

            return canStand;
        }

        /// <summary>
        /// Out-of-range cells report false, so probes past the chunk edges treat the space there as
        /// open.
        /// </summary>
        public bool IsSolid(int localX, int localY)
        {
            if (localX >= 0 && localX < Configuration.MapWidth && localY >= 0 && localY < Configuration.MapHeight)
                return solidVoidMap[localX, localY];
            return false;
        }

        private List<GameEntity> animals = new List<GameEntity>();
        public DateTime lastTimeAnimalsCounted = DateTime.Now.AddSeconds(-60);

        /// <summary>
        /// Rebuilt from Entities at most once per second; between rebuilds AddEntity and
        /// RemoveEntity keep the cached list current. Each rebuild replaces the list object, so a
        /// reference held across a refresh will not see later changes.
        /// </summary>
        public List<GameEntity> Animals
        {
            get
            {
                // Refesh only once in a second
                var now = DateTime.Now;
                if ((now - lastTimeAnimalsCounted).TotalSeconds > 1)
                {
                    lastTimeAnimalsCounted = now;
                    animals = Entities.Where(x => x is FriendlyNPC && ((FriendlyNPC)x).IsAnimal == true).ToList();
                }

                return animals;
            }
        }

        /// <summary>
        /// Sets the entity's chunk and, unless it is a Particle, adds it to Entities. The category
        /// lists are only touched for FriendlyNPC entities, and the first matching test wins in the
        /// order animal, Settler, Enemy, Cog. Particles still take part in that classification even
        /// though they stay out of Entities.
        /// </summary>
        internal void AddEntity(GameEntity entity)
        {
            entity.CurrentChunk = this;

            if (!(entity is Particle))
                Entities.Add(entity);

            if (entity is FriendlyNPC)
            {
                if (((FriendlyNPC)entity).IsAnimal == true)
                {
                    animals.Add(entity);
                }
                else if (entity is Settler)
                {
                    citizens.Add(entity);
                }
                else if (entity is Enemy)
                {
                    enemies.Add(entity);
                }
                else if (entity is Fenvivel.Entities.GameEntities.Cog)
                {
                    ships.Add(entity);
                }
            }
        }

        /// <summary>
        /// Mirrors AddEntity: Particles are never in Entities, so only the category lists may need
        /// cleaning for them.
        /// </summary>
        internal void RemoveEntity(GameEntity entity)
        {
            if (!(entity is Particle))
                Entities.Remove(entity);

            if (entity is FriendlyNPC)
            {
                if (((FriendlyNPC)entity).IsAnimal == true)
                {
                    animals.Remove(entity);
                }
                else if (entity is Settler)
                {
                    citizens.Remove(entity);
                }
                else if (entity is Enemy)
                {
                    enemies.Remove(entity);
                }
            }
        }

        private List<GameEntity> ships = new List<GameEntity>();
        public DateTime lastTimeShipsCounted = DateTime.Now.AddSeconds(-60);

        /// <summary>
        /// Rebuilt at most once per second from the Cog entities in Entities, replacing the cached
        /// list object.
        /// </summary>
        public List<GameEntity> Ships
        {
            get
            {
                // Refesh only once in a second
                var now = DateTime.Now;
                if ((now - lastTimeShipsCounted).TotalSeconds > 1)
                {
                    lastTimeShipsCounted = now;
                    ships = Entities.Where(x => x is Fenvivel.Entities.GameEntities.Cog).ToList();
                }

                return ships;
            }
        }

        private List<GameEntity> citizens = new List<GameEntity>();
        public DateTime lastTimeCitizensCounted = DateTime.Now.AddSeconds(-60);

        /// <summary>
        /// Rebuilt at most once per second from the Settler entities in Entities; AddEntity and
        /// RemoveEntity keep it current in between.
        /// </summary>
        public List<GameEntity> Citizens
        {
            get
            {
                // Refesh only once in a second
                var now = DateTime.Now;
                if ((now - lastTimeCitizensCounted).TotalSeconds > 1)
                {
                    lastTimeCitizensCounted = now;
                    citizens = Entities.Where(x => x is Fenvivel.Entities.GameEntities.Settler).ToList();
                }

                return citizens;
            }
        }

        private List<GameEntity> enemies = new List<GameEntity>();
        public DateTime lastTimeEnemiesCounted = DateTime.Now.AddSeconds(-60);

        /// <summary>
        /// Rebuilt at most once per second from every Enemy in Entities, whatever its base type.
        /// </summary>
        public List<GameEntity> Enemies
        {
            get
            {
                // Refesh only once in a second
                var now = DateTime.Now;
                if ((now - lastTimeEnemiesCounted).TotalSeconds > 1)
                {
                    lastTimeEnemiesCounted = now;
                    enemies = Entities.Where(x => x is Enemy).ToList();
                }

                return enemies;
            }
        }

        /// <summary>
        /// Only this class's own code, or code in the same assembly, can set it.
        /// </summary>
        public bool TileYieldsGenerated
        {
            get;
            internal set;
        }

        public bool FOWUpdated
        {
            get;
            private set;
        }

        /// <summary>
        /// The range check requires x to be within 0 to MapWidth - 1 already, so GetLocalX leaves
        /// it unchanged. The cell's Light is updated in place or created when missing, and calls
        /// outside the chunk do nothing.
        /// </summary>
        public void SetLight(int x, int y, byte lightValue)
        {
            if (x >= 0 && x < Configuration.MapWidth && y >= 0 && y < Configuration.MapHeight)
            {
                int position = y * Configuration.MapWidth + GetLocalX(x);

                if (lightMap[position] != null)
                    lightMap[position].LightValue = lightValue;
                else
                    lightMap[position] = new Light() { LightValue = lightValue };
            }
        }

        /// <summary>
        /// The order matters. Jungle goes first and claims tiles, so the later passes that require
        /// an empty tile skip them. Rivers come before mountains and hills, whose HasRiver tests
        /// then see them. Bonus features only fill tiles still empty. The forced pathfinding
        /// rebuild at the end picks up the movement costs of everything attached.
        /// </summary>
        internal void GenerateTerrainFeatures()
        {
            GenerateJungle();
            GenerateRivers();
            GenerateMountains();
            GenerateHills();
            GenerateBonusFeatures();
            UpdatePathfindingMap(true);
        }

        /// <summary>
        /// Starts a river at grass, plains and tundra cells whose noise at scale 0.15 is strictly
        /// between 15 and 80. It finds a reachable coast tile, asks for a path to it, and plots up
        /// to 16 points of that path (counter runs 0 to 15 before the break). It also marks the
        /// source with a mountain when the tile is empty. A second sweep then removes any river
        /// tile that has no river next to it.
        /// </summary>
        private void GenerateRivers()
        {
            // Rivers
            for (int x = 0; x < Configuration.MapWidth; x++)
            {
                for (int y = 0; y < Configuration.MapHeight; y++)
                {
                    Tile tile = Fenvivel.Utils.MC.Curr.World.GetTileAt(x, y);

                    float noise = GetNoise2D(x, y, 0.15f);
                    if (map[y * Configuration.MapWidth + x] == (int)Blocks.GrassLand || map[y * Configuration.MapWidth + x] == (int)Blocks.Plains || map[y * Configuration.MapWidth + x] == (int)Blocks.Tundra)
                    {
                        if (noise > 15 && noise < 80)
                        {
                            int length = 15; //fixed length so rivers sometimes stop next to a coast before reaching it
                            Point pos = new Point(tile.LocalX, tile.LocalY);
                            Tile targetCoast = FindNearestCoastTile(pos, 1);

                            if (targetCoast != null)
                            {
                                //use path to coast for rivers path so the paths always stops next to a coast
                                Point target = new Point(targetCoast.LocalX, targetCoast.LocalY);
                                var path = MC.Curr.GetPathTo(pos, target, true);
                                // A path of two points or fewer is skipped, so a river never
                                // starts right beside its coast.
                                if (path != null && path.Count > 2)
                                {
                                    int counter = 0;
                                    Point lastPoint = Point.Zero;
                                    foreach (Point p in path)
                                    {
                                        if (lastPoint != Point.Zero)
                                        {
                                            int xdif = p.X - lastPoint.X;
                                            int ydif = p.Y - lastPoint.Y;

                                            // A diagonal step is joined by an extra tile in the
                                            // corner. Example: from (4, 4) to (5, 5) it tries (4,
                                            // 5) and, if PlotRiver refuses that, (5, 4), keeping
                                            // every river tile edge-connected.
                                            if (Math.Abs(xdif) == 1 && Math.Abs(ydif) == 1) //if point offset in both directions, create intermediary river so it isnt diagonal
                                            {
                                                if (!PlotRiver(new Point(p.X - xdif, p.Y)))
                                                    PlotRiver(new Point(p.X, p.Y - ydif));
                                            }
                                        }

                                        PlotRiver(p);

                                        lastPoint = p;

                                        if (counter >= length)
                                            break;

                                        counter++;
                                    }

                                    //add mountain to river source, so its easer to see
                                    if (tile.Entities.Count == 0)
                                    {
                                        Mountain m = new Mountain();
                                        Fenvivel.Utils.MC.Curr.World.AddEntity(m, x, y, false);
                                        m.Attach(tile, false);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            //Make sure rivers that where plotted next to water stop there
            for (int x = 0; x < Configuration.MapWidth; x++)
            {
                for (int y = 0; y < Configuration.MapHeight; y++)
                {
                    Tile tile = Fenvivel.Utils.MC.Curr.World.GetTileAt(x, y);

                    // counter stops at 1 on the first neighbouring river, so only river tiles with
                    // no river neighbour at all are removed.
                    if (tile.HasRiver)
                    {
                        List<Tile> surrounding = Fenvivel.Utils.MC.Curr.World.GetSurroundingTiles(x, y);
                        int counter = 0;

                        foreach (Tile t in surrounding)
                        {
                            if (t.HasRiver)
                            {
                                counter++;
                                break;
                            }
                        }
                        if (counter <= 0)
                        {
                            River r = (River)tile.GetFeature(typeof(River));
                            Fenvivel.Utils.MC.Curr.World.RemoveEntity(r);
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Returns false when the tile already has a river, or when three or more tiles around it
        /// already do, which ends a path before it forms a tight cluster. Otherwise it attaches and
        /// draws a river, then redraws the neighbouring rivers. On a water tile the new river is
        /// detached and removed again, yet the call still returns true.
        /// </summary>
        private static bool PlotRiver(Point p)
        {
            Tile tile = Fenvivel.Utils.MC.Curr.World.GetTileAt(p.X, p.Y);

            if (!tile.HasRiver)
            {
                List<Tile> tiles = Fenvivel.Utils.MC.Curr.World.GetSurroundingTilesDiagonal(p.X, p.Y, 1, false, false);
                int miniRiverCounter = 0;
                foreach (Tile t in tiles)
                {
                    if (t.HasRiver)
                    {
                        miniRiverCounter++;
                        if (miniRiverCounter >= 3)//if theres more than 2 already, stop path to prevent tiny river patches
                            return false;
                    }
                }

                River river = new River();
                Fenvivel.Utils.MC.Curr.World.AddEntity(river, p.X, p.Y, false);
                river.Attach(tile, false);
                river.Draw(false);
                UpdateRiver(p);

                if (tile.IsWater) //dont draw over water tiles, remove entity instead
                {
                    river.Detatch(tile);
                    Fenvivel.Utils.MC.Curr.World.RemoveEntity(river);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Redraws every river feature in the tiles around p, so existing rivers are drawn again
        /// after a new segment is placed next to them.
        /// </summary>
        private static void UpdateRiver(Point p)
        {
            List<Tile> surrounding = Fenvivel.Utils.MC.Curr.World.GetSurroundingTiles(p.X, p.Y);

            for (int i = 0; i < surrounding.Count; i++)
            {
                Tile t = surrounding[i];
                River river = (River)t.GetFeature(typeof(River));
                if (river != null)
                {
                    river.Draw(false);
                }
            }
        }

        /// <summary>
        /// Looks at the ring of tiles at the given radius and returns the first Coast tile the
        /// pathfinder can reach from start. If none qualifies it retries with the radius grown by
        /// one, up to radius 10, then returns null. From the default of 3 that is rings 3 to 10;
        /// the river generator starts at 1.
        /// </summary>
        internal Tile FindNearestCoastTile(Point start, int radius = 3)
        {
            List<Tile> test = Utils.MC.Curr.World.GetOuterTilesDiagonal(start.X, start.Y, radius, false);
            foreach (Tile t in test)
            {
                if (t.TileType == Blocks.Coast)
                {
                    Point target = new Point(t.LocalX, t.LocalY);
                    List<Point> path = Utils.MC.Curr.GetPathTo(start, target, true);
                    if (path != null && path.Count > 0)
                    {
                        return t;
                    }
                }
            }

            if (radius < 10)//try to find starter coast in increadigly larger square
            {
                radius++;
                return FindNearestCoastTile(start, radius);
            }
            return null;
        }

        /// <summary>
        /// Places resources on empty tiles whose noise at scale 0.1 is below 150. On grass and
        /// plains a roll below 28 picks a resource band: under 10 wheat, 11 to 19 cattle, 21 to 24
        /// horses and 26 or 27 stone. Rolls of 10, 20 and 25 add nothing. Every other grass, plains
        /// or tundra tile gets a forest. Deserts get an oasis under 10 or stone at 11, and coasts
        /// get fish under 5.
        /// </summary>
        private void GenerateBonusFeatures()
        {
            for (int x = 0; x < Configuration.MapWidth; x++)
            {
                for (int y = 0; y < Configuration.MapHeight; y++)
                {
                    Blocks tileType = (Blocks)map[y * Configuration.MapWidth + x];

                    float noise = GetNoise2D(x, y, 0.1f);
                    if (tileType == Blocks.GrassLand || tileType == Blocks.Plains || tileType == Blocks.Tundra)
                    {
                        if (noise < 150)
                        {
                            Tile tile = Fenvivel.Utils.MC.Curr.World.GetTileAt(x, y);
                            if (tile.Entities.Count == 0)
                            {
                                int rnd = CCRandom.GetRandomInt(0, 100);
                                if (tileType != Blocks.Tundra && rnd < 28)//chance for grass or plain terrain to also have some bonus resource
                                {
                                    if (rnd < 10)
                                    {

                                        Wheat f = new Wheat();
                                        Fenvivel.Utils.MC.Curr.World.AddEntity(f, x, y, false);
                                        f.Attach(tile, false);


                                    }
                                    else if (rnd > 10 && rnd < 20)
                                    {
                                        Cattle c = new Cattle();
                                        Fenvivel.Utils.MC.Curr.World.AddEntity(c, x, y, false);
                                        c.Attach(tile, false);

                                    }
                                    else if (rnd > 20 && rnd < 25)
                                    {
                                        Horse c = new Horse();
                                        Fenvivel.Utils.MC.Curr.World.AddEntity(c, x, y, false);
                                        c.Attach(tile, false);
                                    }
                                    else if (rnd > 25 && rnd < 28)
                                    {
                                        StoneFeautre g = new StoneFeautre();
                                        Fenvivel.Utils.MC.Curr.World.AddEntity(g, x, y, false);
                                        g.Attach(tile, false);
                                    }
                                }
                                else
                                {
                                    GenerateForest(x, y, tile);
                                }
                            }
                        }
                    }
                    else if (tileType == Blocks.Desert)
                    {
                        if (noise < 150)
                        {
                            Tile tile = Fenvivel.Utils.MC.Curr.World.GetTileAt(x, y);
                            if (tile.Entities.Count == 0)
                            {
                                int rnd = CCRandom.GetRandomInt(0, 100);
                                if (rnd < 10)
                                {
                                    Oasis k = new Oasis();
                                    Fenvivel.Utils.MC.Curr.World.AddEntity(k, x, y, false);
                                    k.Attach(tile, false);
                                }
                                else if (rnd > 10 && rnd < 12)
                                {
                                    StoneFeautre c = new StoneFeautre();
                                    Fenvivel.Utils.MC.Curr.World.AddEntity(c, x, y, false);
                                    c.Attach(tile, false);
                                }
                            }
                        }
                    }
                    else if (tileType == Blocks.Coast)
                    {
                        if (noise < 150)
                        {
                            Tile tile = Fenvivel.Utils.MC.Curr.World.GetTileAt(x, y);
                            if (tile.Entities.Count == 0)
                            {
                                int rnd = CCRandom.GetRandomInt(0, 100);
                                if (rnd < 5)
                                {
                                    Fishes f = new Fishes();
                                    Fenvivel.Utils.MC.Curr.World.AddEntity(f, x, y, false);
                                    f.Attach(tile, false);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Every call adds a forest; a roll below 5 also puts deer on the same tile.
        /// </summary>
        private static void GenerateForest(int x, int y, Tile t)
        {
            Forest f = new Forest();
            Fenvivel.Utils.MC.Curr.World.AddEntity(f, x, y, false);
            f.Attach(t, false);
            if (CCRandom.GetRandomInt(0, 100) < 5)
            {
                Deer d = new Deer();
                Fenvivel.Utils.MC.Curr.World.AddEntity(d, x, y, false);
                d.Attach(t, false);
            }
        }

        /// <summary>
        /// Only rows strictly between middle - variance and middle + variance qualify, so with 21
        /// and 3 that is rows 19 to 23. On grass and plains, empty tiles whose noise at the default
        /// scale is below 220 become jungle.
        /// </summary>
        private void GenerateJungle()
        {
            int variance = 3;
            int middle = 21;
            for (int x = 0; x < Configuration.MapWidth; x++)
            {
                for (int y = 0; y < Configuration.MapHeight; y++)
                {
                    if (y > middle - variance && y < middle + variance)
                    {
                        float noise = GetNoise2D(x, y);
                        if (map[y * Configuration.MapWidth + x] == (int)Blocks.GrassLand || map[y * Configuration.MapWidth + x] == (int)Blocks.Plains)
                        {
                            if (noise < 220)
                            {
                                Tile tile = Fenvivel.Utils.MC.Curr.World.GetTileAt(x, y);
                                if (tile.Entities.Count == 0)
                                {
                                    Jungle j = new Jungle();
                                    Fenvivel.Utils.MC.Curr.World.AddEntity(j, x, y, false);
                                    j.Attach(tile, false);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Uses noise at scale 0.15 on grass, plains and tundra, and each band gets its own 80
        /// percent roll. Noise 70 to 110 adds hills, 15 to 70 a mountain on an empty tile and below
        /// 15 hills again; the bounds are exclusive. A failed roll falls through to the other
        /// tests, but those require a different noise band, so nothing is placed. Noise of exactly
        /// 15 or 70 matches no band.
        /// </summary>
        private void GenerateMountains()
        {
            // Mountains and Hills
            for (int x = 0; x < Configuration.MapWidth; x++)
            {
                for (int y = 0; y < Configuration.MapHeight; y++)
                {
                    float noise = GetNoise2D(x, y, 0.15f);
                    if (map[y * Configuration.MapWidth + x] == (int)Blocks.GrassLand || map[y * Configuration.MapWidth + x] == (int)Blocks.Plains || map[y * Configuration.MapWidth + x] == (int)Blocks.Tundra)
                    {
                        Tile tile = Fenvivel.Utils.MC.Curr.World.GetTileAt(x, y);
                        if (noise > 70 && noise < 110 && CCRandom.GetRandomInt(0, 100) < 80 && !tile.HasRiver && !tile.HasMountain)
                        {
                            AddHills(x, y, tile);
                        }
                        else if (noise > 15 && noise < 70 && CCRandom.GetRandomInt(0, 100) < 80 && tile.Entities.Count == 0)
                        {
                            Mountain m = new Mountain();
                            Fenvivel.Utils.MC.Curr.World.AddEntity(m, x, y, false);
                            m.Attach(tile, false);
                        }
                        else if (noise < 15 && CCRandom.GetRandomInt(0, 100) < 80 && !tile.HasRiver && !tile.HasMountain)
                        {
                            AddHills(x, y, tile);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds hills, then a roll may add one resource: below 5 gold, 6 to 9 iron, 11 to 14 silver
        /// and 16 to 19 stone. Rolls of 5, 10, 15 and 20 or more add hills only.
        /// </summary>
        private static void AddHills(int x, int y, Tile t)
        {
            Hills h = new Hills();
            Fenvivel.Utils.MC.Curr.World.AddEntity(h, x, y, false);
            h.Attach(t, false);

            int rnd = CCRandom.GetRandomInt(0, 100);
            if (rnd < 5)
            {
                GoldFeature g = new GoldFeature();
                Fenvivel.Utils.MC.Curr.World.AddEntity(g, x, y, false);
                g.Attach(t, false);
            }
            else if (rnd > 5 && rnd < 10)
            {
                IronFeautre g = new IronFeautre();
                Fenvivel.Utils.MC.Curr.World.AddEntity(g, x, y, false);
                g.Attach(t, false);
            }
            else if (rnd > 10 && rnd < 15)
            {
                SilverFeature g = new SilverFeature();
                Fenvivel.Utils.MC.Curr.World.AddEntity(g, x, y, false);
                g.Attach(t, false);
            }
            else if (rnd > 15 && rnd < 20)
            {
                StoneFeautre g = new StoneFeautre();
                Fenvivel.Utils.MC.Curr.World.AddEntity(g, x, y, false);
                g.Attach(t, false);
            }
        }

        /// <summary>
        /// A second hill pass that also covers coast cells, for noise at scale 0.15 strictly
        /// between 15 and 40. Tiles already given any entity by the earlier passes are skipped.
        /// </summary>
        private void GenerateHills()
        {
            for (int x = 0; x < Configuration.MapWidth; x++)
            {
                for (int y = 0; y < Configuration.MapHeight; y++)
                {
                    float noise = GetNoise2D(x, y, 0.15f);
                    if (map[y * Configuration.MapWidth + x] == (int)Blocks.GrassLand || map[y * Configuration.MapWidth + x] == (int)Blocks.Plains || map[y * Configuration.MapWidth + x] == (int)Blocks.Tundra || map[y * Configuration.MapWidth + x] == (int)Blocks.Coast)
                    {
                        Tile tile = Fenvivel.Utils.MC.Curr.World.GetTileAt(x, y);
                        if (!tile.HasRiver && (noise > 15 && noise < 40 && tile.Entities.Count == 0 && !tile.HasMountain))
                        {
                            AddHills(x, y, tile);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// These once-only flags are serialized with the chunk, so a chunk loaded from a save does
        /// not run its initial passes again.
        /// </summary>
        public bool InitialTreasuresAdded { get; private set; }

        public bool InitialUndergroundStuffAdded { get; private set; }

        public bool InitialFluidsFill { get; private set; }

        public bool InitialTreeGrowthDone { get; internal set; }

        public  bool InitialFlowersGrowthDone { get; private set; }

        /// <summary>
        /// Runs once per chunk: vines first, then diamonds.
        /// </summary>
        internal void AddUndergroundStuff()
        {
            if (!InitialUndergroundStuffAdded)
            {
                InitialUndergroundStuffAdded = true;
                AddVines();
                AddDiamonds();
            }
        }

        /// <summary>
        /// Checks stone, non-background tiles from GConst.DiamondsLevel down to row 0. Where noise
        /// at scale 0.1 lies strictly between 0 and 30, a diamond is attached on each side that
        /// faces a background tile, so one stone can carry up to four.
        /// </summary>
        private void AddDiamonds()
        {
            for (int x = 0; x < Configuration.MapWidth; x++)
            {
                for (int y = GConst.DiamondsLevel; y >= 0; y--)
                {

                    int xx = GetWorldX(x);
                    Tile tile = Fenvivel.Utils.MC.Curr.World.GetTileAt(xx, y);
                    if (tile != null && !tile.IsBackground && tile.TileType == Blocks.Stone)
                    {

                        float noise = GetNoise2D(x, y, 0.1f);
                        if (noise > 0 && noise < 30)
                        {
                            Tile neighbour;
                            neighbour = Fenvivel.Utils.MC.Curr.World.GetTileAt(xx - 1, y);
                            if (neighbour != null && neighbour.TileType == Blocks.Background) new Diamond().Attach(tile, Direction.Left, false);
                            neighbour = Fenvivel.Utils.MC.Curr.World.GetTileAt(xx + 1, y);
                            if (neighbour != null && neighbour.TileType == Blocks.Background) new Diamond().Attach(tile, Direction.Right, false);
                            neighbour = Fenvivel.Utils.MC.Curr.World.GetTileAt(xx, y + 1);
                            if (neighbour != null && neighbour.TileType == Blocks.Background) new Diamond().Attach(tile, Direction.Top, false);
                            neighbour = Fenvivel.Utils.MC.Curr.World.GetTileAt(xx, y - 1);
                            if (neighbour != null && neighbour.TileType == Blocks.Background) new Diamond().Attach(tile, Direction.Bottom, false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Scans rows 35 down to 0 of every column. Background tiles with noise at scale 0.1
        /// strictly between 0 and 70 start a vine run upward with a 30 percent chance.
        /// </summary>
        private void AddVines()
        {
            for (int x = 0; x < Configuration.MapWidth; x++)
            {
                for (int y = 35; y >= 0; y--)
                {
                    int xx = GetWorldX(x);
                    Tile tile = Fenvivel.Utils.MC.Curr.World.GetTileAt(xx, y);
                    if (tile != null && tile.IsBackground)
                    {
                        float noise = GetNoise2D(x, y, 0.1f);
                        if (noise > 0 && noise < 70)
                            if (CCRandom.GetRandomInt(0, 100) < 30)
                                GenerateVines(x, y);
                    }
                }
            }
        }

        /// <summary>
        /// Refreshes the cost grid, with the usual five-second throttle, then copies it into
        /// globalMap columns startX to startX + MapWidth - 1. With startX = MapWidth the chunk
        /// fills the right half of a two-chunk grid, the same layout MergePathFinderMaps uses.
        /// </summary>
        internal void GetMapForPathFinder(ref float[,] globalMap, int startX, int startWorldX)
        {
            UpdatePathfindingMap(false);

            if (localPathMap == null)
            {
                for (int i = 0; i < 5; i++)
                {
                    if (localPathMap != null)
                        break;
                    Task.Delay(25);
                }
            }

            for (int y = 0; y < Configuration.MapHeight; y++)
            {
                for (int x = startX; x < startX + Configuration.MapWidth; x++)
                    globalMap[x, y] = localPathMap[x - startX, y];
            }
        }

        /// <summary>
        /// Rebuilds the whole grid from the world's tiles: solid where a tile exists and is
        /// impassable, void where it is passable or missing. Exceptions are logged and leave the
        /// rest of the grid as it was.
        /// </summary>
        private void UpdateSolidVoidMap()
        {
            try
            {
                for (int y = 0; y < Configuration.MapHeight; y++)
                {
                    for (int x = 0; x < Configuration.MapWidth; x++)
                    {
                        Tile t = Fenvivel.Utils.MC.Curr.World.GetTileAt(GetWorldX(x), y);
                        if (t != null)
                            solidVoidMap[x, y] = !t.IsPassable;
                        else
                            solidVoidMap[x, y] = false;
                    }
                }

            }
            catch (Exception e)
            {
                MC.Curr.LogException(e);
            }
        }

        /// <summary>
        /// Rebuilds the cost grid when five seconds have passed since the last rebuild or when
        /// forced. A cell's cost is the tile's MovementCost plus that of every attached entity,
        /// halved when the tile has a road or a river. Example: tile cost 1 plus one entity of cost
        /// 2 gives 3, or 1.5 with a road. The halving only happens when the tile's entity list
        /// exists.
        /// </summary>
        internal void UpdatePathfindingMap(bool force = false)
        {
            try
            {
                var now = DateTime.Now;
                if ((now - LastTimePathfindingMapUpdate).TotalSeconds >= 5 || force)
                {
                    LastTimePathfindingMapUpdate = now;

                    if (solidVoidMap == null)
                        UpdateSolidVoidMap();

                    localPathMap = new float[Configuration.MapWidth, Configuration.MapHeight];

                    for (int y = 0; y < Configuration.MapHeight; y++)
                    {
                        for (int x = 0; x < Configuration.MapWidth; x++)
                        {
                            Tile currTile = Fenvivel.Utils.MC.Curr.World.GetTileAt(GetWorldX(x), y);
                            float cost = currTile.MovementCost;
                            if (currTile.Entities != null)
                            {
                                foreach (var ent in currTile.Entities)
                                {
                                    cost += ent.MovementCost;
                                }
                                if (currTile.HasRoad || currTile.HasRiver) // split in 2 because road and river share the a tile
                                {
                                    cost = cost / 2;
                                }
                            }
                            localPathMap[x, y] = cost;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                MC.Curr.LogException(e);
            }
        }

        /// <summary>
        /// Lays two grids side by side: columns below MapWidth come from map1, the rest from map2
        /// at x % MapWidth. If MapWidth were 64, column 70 would read map2 column 6.
        /// </summary>
        internal static bool[,] MergePathFinderMaps(bool[,] map1, bool[,] map2)
        {
            bool[,] mergedMap = new bool[Configuration.MapWidth * 2, Configuration.MapHeight];

            for (int y = 0; y < Configuration.MapHeight; y++)
            {
                for (int x = 0; x < Configuration.MapWidth * 2; x++)
                {
                    if (x < Configuration.MapWidth)
                        mergedMap[x, y] = map1[x, y];
                    else
                        mergedMap[x, y] = map2[x % Configuration.MapWidth, y];
                }
            }

            return mergedMap;
        }

        /// <summary>
        /// Queues a rebuild of the light grid when it exists, no rebuild is being set up, and
        /// either force is set or the chunk is loaded and a second has passed. The job runs on a
        /// pool thread under lockObj. It resets every cell, lays sunlight, applies light emitters
        /// and then sweeps the rows near the game cursor twice. For the current chunk it also asks
        /// both neighbours for unforced updates; they are not the current chunk, so they do not
        /// call back.
        /// </summary>
        public void UpdateLightmap(bool force = false)
        {
            try
            {
                if (lightMap == null || lightmapUpdating)
                    return;

                var now = DateTime.Now;

                var timedUpdate = (ChunkLoaded && ((now - LastTimeLightMapUpdate).TotalSeconds >= 1));
                if (timedUpdate || force)
                {
                    if (lockObj == null)
                        lockObj = new object();

                    lightmapUpdating = true;
                    LastTimeLightMapUpdate = now;
                    // The entity list changes on the game thread, so the job gets a copy of it.
                    var entities = Entities.ToList();

                    ThreadPool.QueueUserWorkItem(new WaitCallback(o =>
                {

                    try
                    {
                        lock (lockObj)
                        {
                            ResetLight();

                            // update light emiting
                            ApplySunLight();
                            ApplyLightEmitters(entities);

                            // Create the ray trace
                            // -----------------------------------

                            // Only from -10 to +10 from current player position
                            int lightOffset = 11;
                            // The sweep is limited to rows within 11 of the cursor and clamped to
                            // the map. Example: cursor row 5 gives startY 0 and endY 16.
                            int startY = Fenvivel.Utils.MC.Curr.World.GameCursor.LocationY - lightOffset;
                            int endY = Fenvivel.Utils.MC.Curr.World.GameCursor.LocationY + lightOffset;
                            if (startY < 0)
                                startY = 0;
                            if (endY >= Configuration.MapHeight)
                                endY = Configuration.MapHeight - 1;

                            // first pass
                            for (int x = 0; x < Configuration.MapWidth; x++)
                            {
                                // The first pass runs left to right and bottom to top, stopping
                                // before endY. The second runs the other way and includes endY, so
                                // light spreads in both directions across the band.
                                for (int y = startY; y < endY; y++)
                                {
                                    UpdateLightmapAt(x, y);
                                }
                            }

                            // second pass
                            for (int x = Configuration.MapWidth - 1; x >= 0; x--)
                            {
                                for (int y = endY; y >= startY; y--)
                                {
                                    UpdateLightmapAt(x, y);
                                }
                            }

                            LightmapAtLeastOnceCalculated = true;
                        }
                    }
                    catch (Exception e)
                    {
                        MC.Curr.ShowException(e);
                    }
                }));

                    if (this == Fenvivel.Utils.MC.Curr.World.CurrentChunk)
                    {
                        // call light for other chunks
                        if (LeftChunk != null)
                            LeftChunk.UpdateLightmap();

                        if (RightChunk != null)
                            RightChunk.UpdateLightmap();
                    }

                    lightmapUpdating = false;
                }
            }
            catch (Exception e)
            {
                MC.Curr.LogException(e);
            }
        }

        /// <summary>
        /// Updates one cell from its template and neighbours. A block type whose template tile
        /// emits light resets the cell to that light. Then the brightest of the eight neighbours is
        /// found, and GetLight lets this cross into the adjacent chunks. When that neighbour is
        /// brighter than the cell, the cell's light is blended with it through the tile at that
        /// place. The result is fixed and stored back.
        /// </summary>
        private void UpdateLightmapAt(int x, int y)
        {
            if (!IsInitialized || lightMap == null)
                return;

            int idx = y * Configuration.MapWidth + x;

            // tiles which emit light on their own
            Tile blockTile = Tiles.Instance.TempTiles[map[idx]];
            if (blockTile != null && blockTile.LightEmitting != null && blockTile.LightEmitting.LightValue > 0)
                lightMap[idx] = new Light(blockTile.LightEmitting);

            // find the brightest neighbour
            Light brightest = null;
            for (int xx = x - 1; xx <= x + 1; xx++)
            {
                for (int yy = y - 1; yy <= y + 1; yy++)
                {
                    if (xx != x || yy != y)
                    {
                        Light neighbour = GetLight(xx, yy, this);
                        if (neighbour != null)
                            if (brightest == null || neighbour.LightValue > brightest.LightValue)
                                brightest = neighbour;
                    }
                }
            }

            Light current = GetLight(x, y, this);
            if (brightest.LightValue > current.LightValue)
            {
                Tile tile = Fenvivel.Utils.MC.Curr.World.GetTileAt(GetWorldX(x), y);
                current.Blend(brightest, tile);
            }

            current.Fix();
            lightMap[idx] = current;
        }

        /// <summary>
        /// Guarantees every cell holds a Light with value 0, creating missing ones, so the later
        /// steps can change values in place.
        /// </summary>
        private void ResetLight()
        {
            // Reset Everything
            // ----------------
            if (lightMap != null)
                for (int i = 0; i < Configuration.MapWidth * Configuration.MapHeight; i++)
                {
                    if (lightMap[i] == null)
                        lightMap[i] = new Light();

                    lightMap[i].LightValue = 0;
                    // Black, No light
                }
        }

        /// <summary>
        /// entities is the snapshot taken by UpdateLightmap, so the game thread can change Entities
        /// meanwhile. Each emitting entity within the map's rows replaces its cell with a new Light
        /// built from its emitter, but only when brighter than what the cell holds.
        /// </summary>
        private void ApplyLightEmitters(List<GameEntity> entities)
        {
            foreach (GameEntity entity in entities)
            {
                if (entity.LightEmitting != null && entity.LightEmitting.LightValue > 0 &&
                    entity.LocationY >= 0 && entity.LocationY < Configuration.MapHeight)
                {
                    int idx = entity.LocationY * Configuration.MapWidth + GetLocalX(entity.LocationX);
                    Light light = lightMap[idx];

                    if (entity.LightEmitting.LightValue > light.LightValue)
                    {
                        // set new max light
                        lightMap[idx] = new Light(entity.LightEmitting);
                    }
                }
            }
        }

        /// <summary>
        /// Runs right after ResetLight and before the emitters. When the world has a Sky, every
        /// cell of each column is set to the sun's colour at the world's SunLightValue and then
        /// fixed. Without a Sky the cells keep their reset value of 0.
        /// </summary>
        private void ApplySunLight()
        {
            if (!IsInitialized || lightMap == null)
                return;

            for (int x = 0; x < Configuration.MapWidth; x++)
            {
                float remainingSunlight = Fenvivel.Utils.MC.Curr.World.SunLightValue;

                for (int y = Configuration.MapHeight - 1; y >= 0; y--)
                {
                    int idx = y * Configuration.MapWidth + x;

                    Light light = lightMap[idx];

                    if (light == null)
                        light = new Light();

					if (Fenvivel.Utils.MC.Curr.World.Sky != null)
					{
						var color = MC.Curr.World.Sky.Sun.SunColor;
						if (light != null)
							light.SetLight(color, (int)remainingSunlight);
						else
							light = new Light(color, (int)remainingSunlight);

						light.Fix();
					}

					lightMap[idx] = light;
				}
            }
        }

        /// <summary>
        /// Rebuilds a chunk after loading. It recreates the non-serialized nodes, reloads each
        /// existing tile and re-initializes and re-registers every entity except the game cursor.
        /// Hills, roads and rivers are redrawn, and saved sprite positions other than (0, 0) are
        /// put back. Finally it reloads the civilizations, rebuilds collisions, marks the chunk
        /// loaded and refreshes the minimap.
        /// </summary>
        internal void Reload(bool fromSave)
        {
            Initialize();

            for (int x = 0; x < Configuration.MapWidth; x++)
            {
                for (int y = 0; y < Configuration.MapHeight; y++)
                {
                    Tile t = TileMap[x, y];
                    if (t != null)
                    {
                        try
                        {
                            t.Reload();
                        }
                        catch (Exception e)
                        {
                            MC.Curr.ShowException(e);
                        }
                    }
                }
            }

            // Null entries are only collected during the loop and removed after it, because
            // removing from a List while a foreach enumerates it throws.
            List<GameEntity> toRetire = new List<GameEntity>();
            foreach (GameEntity g in this.Entities)
            {
                if (g == null)
                {
                    toRetire.Add(g);
                    continue;
                }

                g.IsInitialized = false;
                if (!(g is GameCursor))
                {
                    g.Initialize(); // reinitialization will move it
                    if (g is Hills)
                        ((Hills)g).AssignAnimation();
                    else if (g is Road)
                        ((Road)g).Draw(true);
                    else if (g is River)
                        ((River)g).Draw(true);

                    MC.Curr.World.AddEntity(g, g.locationX, g.locationY, true);
                    // A sprite position of (0, 0) counts as nothing saved, so the position set by
                    // AddEntity is kept.
                    if (g.SpritePositionX != 0 || g.SpritePositionY != 0) // restore the saved sprite position
                    {
                        g.Sprite.PositionX = g.SpritePositionX;
                        g.Sprite.PositionY = g.SpritePositionY;
                    }
                }
            }
            for (int i = toRetire.Count - 1; i >= 0; i--)
                this.Entities.Remove(toRetire[i]);

            ReloadCivs();

            UpdateCollisions();

            ChunkLoaded = true;
            if (MC.Curr.World.PlayerUI != null)
                MC.Curr.World.PlayerUI.UpdateMiniMap(this);
        }

        /// <summary>
        /// Reloads every civilization in the world, not just those on this chunk, each time a chunk
        /// reloads.
        /// </summary>
        private void ReloadCivs()
        {
            // reload civs also
            foreach (var c in MC.Curr.World.Civilizations)
                c.Reload();
        }

        /// <summary>
        /// Runs once per instance, because the initialized flag is not serialized, and so once more
        /// after a load. It builds the collision object, the light grid and the scene layers, with
        /// the tile grid under the civ borders and those under yields, city bars and the
        /// pathfinding preview. Tile yields start hidden. It sets IsInitialized, which the light
        /// methods require, and schedules Activity on the root node.
        /// </summary>
        private void Initialize()
        {
            if (initialized == false)
            {
                Collisions = new MapCollisions();
                lightMap = new Light[Configuration.MapWidth * Configuration.MapHeight];
                ResetLight();

                TileYieldsNode = new CCNode();
                TileYieldsNode.Visible = false;
                Node.AddChild(TileYieldsNode, 999999999);

                CityBarsNode = new CCNode();
                Node.AddChild(CityBarsNode, 999999999);

                DrawTileGrid();
                DrawCivBorders();
                PathfindingPreview = new CCDrawNode();
                PathfindingPreview.Visible = true;
                PathfindingPreview.BlendFunc = CCBlendFunc.NonPremultiplied;
                Node.AddChild(PathfindingPreview, 999999999);

                IsInitialized = true;
                Node.Schedule(delegate (float seconds) { Activity(seconds); });
                initialized = true;
            }
        }

        /// <summary>
        /// Outlines 32-unit squares for grid columns 1 to 62 and rows 1 to 40, each square centred
        /// on a multiple of 32 with a transparent fill and a faint white edge. Whether it is shown
        /// follows the ShowGrid option.
        /// </summary>
        private void DrawTileGrid()
        {
            TileGrid = new CCDrawNode();
            TileGrid.Visible = MC.Curr.Options.ShowGrid;
            TileGrid.BlendFunc = CCBlendFunc.NonPremultiplied;

            for (int x = 1; x < 63; x++)
            {
                for (int y = 1; y < 41; y++)
                {
                    TileGrid.DrawRect(new CCRect((x * 32) - 16, (y * 32) - 16, 32, 32),
                        new CCColor4B(0, 0, 0, 0), 0.5f, new CCColor4B(255, 255, 255, 20));
                }
            }

            Node.AddChild(TileGrid, 999999990);
        }

        public Chunk RightChunk
        {
            get;
            set;
        }

        public Chunk LeftChunk
        {
            get;
            set;
        }

        public int GroundLevel
        {
            get { return groundLevel; }
        }

        public int X
        {
            get;
            set;
        }

        /// <summary>
        /// Returns the array itself, so writes through it change this chunk's block ids directly.
        /// </summary>
        public byte[] Map
        {
            get { return map; }
        }

        /// <summary>
        /// Scans a column from the top row down and returns the first row whose block template is
        /// passable or fluid. It returns 0 when no row qualifies and -1 for a column outside the
        /// chunk.
        /// </summary>
        public int GetHeightAt(int localX)
        {
            if (localX >= 0 && localX < Configuration.MapWidth)
            {
                for (int height = Configuration.MapHeight - 1; height >= 0; height--)
                {
                    int tile = this.map[height * Configuration.MapWidth + localX];

                    Tile t = Tiles.Instance.TempTiles[tile];

                    if (t.IsPassable || t.IsFluid)
                        return height;
                }
                return 0;
            }
            return -1;
        }

        /// <summary>
        /// Allocates a zeroed block array and runs the generator on it, on a pool thread when async
        /// is true. Being async void, the method returns to its caller before a background
        /// generation ends and cannot be awaited. Generator exceptions are caught here, logged, and
        /// leave ChunkLoaded false.
        /// </summary>
        public async void GenerateChunk(int seed, bool async = true)
        {
            this.groundLevel = GConst.GroundLevel;
            scale = 0.02f;
            StandardWorldGenerator worldGenerator = new StandardWorldGenerator(this, seed);

            map = new byte[Configuration.MapWidth * Configuration.MapHeight];

            try
            {
                if (async == true)
                    await Task.Run(() => worldGenerator.GenerateProceduralWorld());
                else
                    worldGenerator.GenerateProceduralWorld();
            }
            catch (Exception e)
            {
                ChunkLoaded = false;
                MC.Curr.LogException(e);
            }
        }

		// ----------------------------------
		// Return the chunk index for a position
		// Position must be defined in World coords
		internal static int GetIndexByPositionX(float x)
		{
			// Floor division by the chunk width in world units. Example: with a width of W, x = -1
			// gives -1, x = 0 gives 0 and x = W gives 1.
			return Convert.ToInt32(Math.Floor(x / (GConst.TileWidth * Configuration.MapWidth)));
		}

		// ----------------------------------
		// Return the position of the point inside the chunk in percent
		// Two chunks must be continuous with this position without any missing unit
		public static float GetPositionPercentage(float positionX)
		{
			// recreate the original number
			while (positionX < 0)
			{
				// Adds whole chunk widths until the position is non-negative, so negative
				// positions map onto the same cycle as positive ones.
				positionX += GConst.TileWidth * Configuration.MapWidth;
			};

			// Example: with a chunk width of 2048, -512 becomes 1536, which gives 75.
			return ((positionX / (GConst.TileWidth * Configuration.MapWidth)) * 100) % 100;
		}

        /// <summary>
        /// Returns the light for a cell, or null before Initialize has run. Columns past either
        /// edge are wrapped with GetLocalX and passed to the neighbour once, with this chunk as
        /// checkFromChunk. The neighbour receives an in-range column, and even an out-of-range one
        /// would not be passed on, because its checkFromChunk is not itself. Example: x = MapWidth
        /// reads column 0 of RightChunk and x = -1 reads the last column of LeftChunk.
        /// </summary>
        public Light GetLight(int x, int y, Chunk checkFromChunk)
        {
            if (!IsInitialized || lightMap == null)
                return null;

            if (x >= 0 && x < Configuration.MapWidth && y >= 0 && y < Configuration.MapHeight)
            {
                // We're fine, we're in the middle of chunk

                int index = y * Configuration.MapWidth + GetLocalX(x);
                if (lightMap[index] != null)
                    return lightMap[index];
                else
                    return null;
            }
            else
            {
                // We're out of borders, get data from neightbour chunk

                if (x >= Configuration.MapWidth)
                {
                    if (this == checkFromChunk && RightChunk != null)
                    {
                        // get X modulo chunk width (if ness
                        x = GetLocalX(x);
                        return RightChunk.GetLight(x, y, this);
                    }
                    else
                        return null;
                }
                else if (x < 0)
                {
                    if (this == checkFromChunk && LeftChunk != null)
                    {
                        // get X modulo chunk width (if ness
                        x = GetLocalX(x);
                        return LeftChunk.GetLight(x, y, this);
                    }
                    else
                        return null;
                }
                else
                    return null;

            }

        }

        /// <summary>
        /// The column is wrapped, so world and local columns both work; y must already be a valid
        /// row.
        /// </summary>
        internal void MakeVoid(int x, int y)
        {
			solidVoidMap[GetLocalX(x), y] = false;
		}

        internal void MakeSolid(int x, int y)
        {
			solidVoidMap[GetLocalX(x), y] = true;
		}

        /// <summary>
        /// Looks up the collision for a cell the same way GetLight looks up light, passing columns
        /// past either edge to a neighbour once. Collision data is built on demand when it is
        /// missing, and an empty entry returns null.
        /// </summary>
        public Collision GetCollisionAt(int x, int y, Chunk checkFromChunk)
        {
            int localX = GetLocalX(x);

            if (x >= 0 && x < Configuration.MapWidth && y >= 0 && y < Configuration.MapHeight)
            {
                // We're fine, we're in the middle of chunk

                int index = GetIndex(x, y);

                // Prevent NullPointerExceptions
                if (Collisions == null || Collisions.collisionsMap == null)
                    this.UpdateCollisions();

                if (Collisions.collisionsMap[index] != null)
                {
                    return Collisions.collisionsMap[index];
                }
                else
                    return null;
            }
            else
            {
                // We're out of borders, get data from neightbour chunk

                if (x >= Configuration.MapWidth)
                {
                    if (this == checkFromChunk && RightChunk != null)
                    {
                        // rather use get X modulo chunk width (if ness)
                        x = GetLocalX(x);
                        return RightChunk.GetCollisionAt(x, y, this);
                    }
                    else
                        return null;
                }
                else if (x < 0)
                {
                    if (this == checkFromChunk && LeftChunk != null)
                    {
                        // rather use get X modulo chunk width (if ness)
                        x = GetLocalX(x);
                        return LeftChunk.GetCollisionAt(x, y, this);
                    }
                    else
                        return null;
                }
                else
                    return null;
            }

        }

        /// <summary>
        /// Places a new tile of tileID at the cell and returns it, or null when the cell is outside
        /// the block array or an exception is shown. The column may be world or local, since it is
        /// wrapped. A fluid starts at fill level 0, and water directly beneath it is made full and
        /// no longer the top fluid. Any previous tile is removed through the world before the new
        /// id and tile are written, so the new ones are what remain in the cell.
        /// </summary>
        public Tile AddTile(Blocks tileID, int x, int y)
        {
            Tile t2 = null;
            try
            {
                x = GetLocalX(x);

                int idx = y * Configuration.MapWidth + x;

                if (idx >= 0 && idx < this.map.Length)
                {
                    Tile oldTile = TileMap[x, y];

                    t2 = new Tile(tileID, this);
                    MC.Curr.World.TilesCount++;

                    Location loc = GetLocalPosition(x, y);
                    t2.LocalX = loc.X;
                    t2.LocalY = loc.Y;

                    // The tile keeps both coordinates: local for indexing this chunk's grids and
                    // world for lookups through MC.Curr.World.
                    t2.SetLocation(loc.X + X * Configuration.MapWidth, y);

                    if (t2.IsFluid)
                    {
                        t2.SetFluidFillLevel(0);
                        // Rows grow upward, so worldY - 1 is the cell under the new fluid. Water
                        // there was the surface and now lies under more fluid, so its sprite is
                        // reset to full height.
                        var t3 = Fenvivel.Utils.MC.Curr.World.GetTileAt(t2.worldX, t2.worldY - 1); // update top water, because when it was solid tile, fluids couldnt be on it
                        if (t3 != null && t3.TileType == Blocks.Water)
						{
							t3.IsTopFluid = false;
							t3.FilledState = 1f;

							t3.Sprite.ScaleY = 1;
							t3.Sprite.PositionY = 0;
							if (t3.VisualNodes != null && t3.VisualNodes.Count > 0)
							{
								t3.VisualNodes[0].Sprite.ScaleY = 1;
								t3.VisualNodes[0].Sprite.PositionY = 0;
							}
							t3.UpdatePosition();
						}
                    }

                    // Get tile at position and remove it from memory
                    if (oldTile != null)
                    {
                        MC.Curr.World.RemoveTile(this, oldTile, true);
                        oldTile = null;
                    }

                    this.map[idx] = (byte)tileID;
                    TileMap[t2.LocalX, t2.LocalY] = t2;
                }
            }
            catch (Exception e)
            {
                MC.Curr.ShowException(e);
            }
            return t2;
        }

        private Location GetLocalPosition(int x, int y)
        {
            Location loc = new Location();
            loc.Y = y;
            loc.X = GetLocalX(x);
            return loc;
        }

        /// <summary>
        /// Returns the tile at a cell, creating it on first access from the block id in map and
        /// caching it in TileMap. Cells outside the block array give null. A tile flagged ToRemove
        /// that still has a node has its node detached and is disposed, but is still returned.
        /// </summary>
        internal Tile GetTileAt(int worldX, int worldY)
        {
            if (this.TileMap == null)
                return null;

            Tile tile = null;
            int localX = GetLocalX(worldX);
            int localY = worldY;

            int idx = GetIndex(localX, localY);

            if (idx >= 0 && idx < this.map.Length)
            {
                int blockTypeId = this.map[idx];

                tile = TileMap[localX, localY];

                if (tile == null)
                {
					tile = new Tile((Blocks)blockTypeId, this);

                    Location local = GetLocalPosition(worldX, worldY);
                    tile.LocalX = local.X;
                    tile.LocalY = local.Y;

                    tile.SetLocation(worldX, worldY);

                    TileMap[localX, localY] = tile;
                }
            }

            if (tile != null && tile.ToRemove && tile.Node != null)
            {   
                tile.Node.RemoveAllChildren();
                Node.RemoveChild(tile.Node);

                tile.Dispose();
            }

            return tile;
        }

        /// <summary>
        /// Flat index y * MapWidth + column; the column is wrapped, so world and local columns give
        /// the same index.
        /// </summary>
        public int GetIndex(int x, int y)
        {
            int mapLenX = Configuration.MapWidth;
            return mapLenX * y + GetLocalX(x);
        }

        /// <summary>
        /// Example: if MapWidth were 64, local column 5 of chunk 3 is world column 197.
        /// </summary>
        public int GetWorldX(int localX)
        {
            return localX + X * Configuration.MapWidth;
        }

        /// <summary>
        /// Non-negative columns wrap by modulo. Negative ones have MapWidth added as many times as
        /// the ceiling of -(worldX * DivisionByChunkWidth) gives.
        /// </summary>
        public int GetLocalX(int worldX)
        {
            if (worldX >= 0)
                return worldX % Configuration.MapWidth;
            else if (worldX < 0)
            {
                // get higher X, which is for sure in range <= 0 (0 is not negative so still no remainder)
                worldX += ((int)(Math.Ceiling(-(worldX * Fenvivel.Utils.MC.Curr.DivisionByChunkWidth))) * Configuration.MapWidth);
            }

            return worldX;
        }

        /// <summary>
        /// Builds a view rectangle around the camera centre, shifted by how far the game cursor's
        /// node has moved. Its half-size is half the screen width scaled by zoom, plus a 256-unit
        /// margin on each side. Units are shown when they belong to the player's civ or stand on a
        /// fully revealed cell, except sleeping units in a city. Tiles in the view are drawn, lit
        /// and fogged, and tiles outside it are hidden.
        /// </summary>
        internal void ShowTiles(CCCamera camera)
        {
            try
            {

                float curMoveX = MC.Curr.World.PlayerInitialPositionX - MC.Curr.World.GameCursor.Node.PositionX;
                float curMoveY = MC.Curr.World.PlayerInitialPositionY - MC.Curr.World.GameCursor.Node.PositionY;

                float renderSize = GConst.ScreenWidth * (MC.Curr.TouchScreen.CurrentZoom / GConst.InitialZoom);

				float minX = -curMoveX + camera.CenterInWorldspace.X - (renderSize / 2) - 256;
				float maxX = -curMoveX + camera.CenterInWorldspace.X + (renderSize / 2) + 256;
				float minY = -curMoveY + camera.CenterInWorldspace.Y - (renderSize / 2) - 256;
				float maxY = -curMoveY + camera.CenterInWorldspace.Y + (renderSize / 2) + 256;

                foreach (GameEntity e in this.Entities)
                {
                    e.UpdateVisibility(minX, maxX, minY, maxY);

                    if (e is UnitEntity)
                    {
                        UnitEntity unit = (UnitEntity)e;
                        if (((unit.AssignedCivilization != null && unit.AssignedCivilization.ID == MC.Curr.World.PlayerCiv.ID) ||
                                MC.Curr.World.PlayerCiv.FogOfWar[unit.LocationX, unit.LocationY] == 2))
                        {
                            if (unit.IsSleeping && unit.AttachedToTile.HasCity)
                                e.Node.Visible = false;
                            else
                                e.Node.Visible = true;
                        }
                        else
                            e.Node.Visible = false;
                    }
                }

                Tile tile = null;
                for (int x = 0; x < Configuration.MapWidth; x++)
                {
                    for (int y = 0; y < Configuration.MapHeight; y++)
                    {
                        try
                        {
                            tile = TileMap[x, y];

                            if (tile != null)
                            {
                                // With columns in the outer loop and rows inside, this returns at
                                // the first tile past both the right and top limits, ending the
                                // pass before FOWUpdated is cleared.
                                if (tile.PositionX > maxX && tile.PositionY > maxY)
                                    return; // Dont render whole chunk if started on position, witch is not inside the view

                                if (tile.ToRemove && tile.Node != null)
                                {
                                    RemoveTile(tile, true);
                                }
                                else if (tile.PositionX > minX && tile.PositionX < maxX && tile.PositionY > minY && tile.PositionY < maxY)
                                {
                                    // Block id 0 is what RemoveTile leaves behind, and cells the
                                    // player has never seen (fog 0) are not drawn unless they are
                                    // map bounds.
                                    if (tile.TileType == 0) continue;
                                    if (tile.TileType != Blocks.Bounds && MC.Curr.World.PlayerCiv.FogOfWar[tile.LocalX, tile.LocalY] == 0) continue;
                                    if (tile.IsDisposed || tile.Sprite == null || tile.Node == null)
                                    {
                                        tile.Draw();
                                        tile.UpdatePosition();
                                    }

                                    // Water and coast tiles restart their actions when they become
                                    // visible again.
                                    if (!tile.Node.Visible)
                                        if (tile.TileType == Blocks.Water || tile.TileType == Blocks.Coast)
                                            tile.RestartActions();
                                    tile.Node.Visible = true;

                                    tile.Update();

                                    // The light job rewrites the light map under lockObj, so it is
                                    // read under the same lock.
                                    lock (lockObj)
                                        ApplyLight(tile);

                                    if (tile.Node.Visible)
                                    {
                                        if (tile.TileType != Blocks.Bounds)
                                        {

                                            tile.LastTimeVisible = DateTime.Now;

                                            // Fog 1 and 2 both get a border, fog 1 also gets the
                                            // fog overlay, and fog 2 drops any overlay left from
                                            // an earlier pass.
                                            if (MC.Curr.World.PlayerCiv.FogOfWar[tile.LocalX, tile.LocalY] == 1 || MC.Curr.World.PlayerCiv.FogOfWar[tile.LocalX, tile.LocalY] == 2)
                                            {
                                                tile.DrawBorder();
                                            }

                                            if (MC.Curr.World.PlayerCiv.FogOfWar[tile.LocalX, tile.LocalY] == 1)
                                            {
                                                tile.DrawFOW();
                                            }
                                        }
                                    }

                                    if (MC.Curr.World.PlayerCiv.FogOfWar[tile.LocalX, tile.LocalY] == 2 && tile.FowSprite != null)
                                    {
                                        tile.FowSprite.Visible = false;
                                        tile.Node.RemoveChild(tile.FowSprite);
                                        tile.FowSprite = null;
                                    }
                                }
                                else if (tile.Node != null && tile.Node.Visible == true && !tile.IsFluid)
                                {
                                    tile.Node.Visible = false;
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            MC.Curr.LogException(e);
                        }
                    }
                }

                FOWUpdated = false;
            }
            catch (Exception e)
            {
                MC.Curr.LogException(e);
            }
        }

        /// <summary>
        /// Reads the cell's light with the tile's local coordinates and, when one exists, makes the
        /// tile's node visible and passes the light to the tile. A null light, as before
        /// Initialize, leaves the tile unchanged.
        /// </summary>
        public void ApplyLight(Tile tile, bool force = false)
        {
            if (tile == null)
                return;

            Light light = GetLight(tile.LocalX, tile.LocalY, this);

            if (light != null && light.LightValue >= 0)
            {
                if (tile.Node != null)
                    tile.Node.Visible = true;
                if (tile.Sprite != null && tile != null)
                    tile.ApplyLight(light, force);
            }
        }
    }
}
