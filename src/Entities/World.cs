/*
 * Keeps the game map as chunks in a dictionary keyed by chunk index, and sends tile, lighting and
 * pathfinding lookups to the chunk that covers a world x. The world also owns the scene nodes:
 * Node holds chunk and entity nodes, ParticleNode holds particles and PlayerNode holds the cursor.
 * It keeps pools of reusable CCNode and CCSprite objects, handed out by GetCCNode and GetSprite
 * and taken back by PutCCNode and PutSprite. A callback scheduled on Node runs every tick:
 * civilization spawning (once), time of day and sky, each civilization's activity, and music.
 * DoAction turns a unit's Hit or Place input into tile damage, item drops, placements and
 * background-tile bookkeeping, while FinishTurn hands the turn from one civilization to the next.
 * Serialized fields are written by Save, and the NonSerialized scene objects must be rebuilt
 * through Reload once a world is loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Fenvivel.Entities.GameEntities;
using Fenvivel.Entities.UI;
using Fenvivel.Utils;
using Fenvivel.Shared.Entities;
using Microsoft.Xna.Framework.Graphics;
using Fenvivel.Entities.GameEntities.Tools;
using CocosSharp;
using Fenvivel.Shared.Entities.GameEntities;
using Fenvivel;
using Fenvivel.Shared.Entities.UI;
using Fenvivel.Shared.Utils;

namespace Fenvivel.Entities
{
    /// <summary>
    /// Fields marked NonSerialized are left out when the world is serialized, so after a load they
    /// start null or default. The lazy checks in Node, ParticleNode, GetSprite, GetCCNode and
    /// PutCCNode, and the rebuilding done in Reload, exist to cover that case.
    /// </summary>
    [Serializable]
    public class World : IDisposable
    {
        /// <summary>
        /// Columns, Rows and TileSize copy the chunk and tile sizes from GConst as compile-time
        /// constants. The loops in this class size their grids with Consts.MapW and Consts.MapH
        /// instead.
        /// </summary>
        public const int Columns = GConst.ChunkWidth;
        public const int Rows = GConst.ChunkHeight;
        public const int TileSize = GConst.TileWidth;
        [NonSerialized]
        public PlayerUI PlayerUI;
        /// <summary>
        /// Hour of day on a 0 to 24 scale. Time advances it, the sky reads it, and the ambient
        /// sound windows test it; the constructor starts it at 20.
        /// </summary>
        public float TimeHour;
        /// <summary>
        /// Reload initializes this inventory again, refreshes it, hides it and makes PlayerCiv its
        /// owner.
        /// </summary>
        public Inventory Inventory;
        public GameCursor GameCursor;
        [NonSerialized]
        public CCNode PlayerNode;
        /// <summary>
        /// Together with PlayerInitialPositionY, this is the reference point DoAction compares with
        /// the cursor node's current position to correct the target of a Place action made by the
        /// cursor.
        /// </summary>
        public float PlayerInitialPositionX;
        public float PlayerInitialPositionY;
        [NonSerialized]
        public Sky Sky;
        [NonSerialized]
        private List<PathfindingMap> pathFindingMaps;
        public int TurnNumber;
        [NonSerialized]
        private CCNode node;
        [NonSerialized]
        private CCNode particleNode;
        [NonSerialized]
        public CCLayer GameplayLayer;
        [NonSerialized]
        public CCLayer BackgroundLayer;

        [NonSerialized]
        private ObjectPool<CCNode> ccNodePool;
        [NonSerialized]
        private List<CCSprite> ccSpritePool;
        /// <summary>
        /// Entities that belong to no chunk. In this class only GameCursor instances are added
        /// here, by AddEntity, and removed, by RemoveEntity.
        /// </summary>
        private List<GameEntity> globalEntities;
        /// <summary>
        /// Centre of ActiveChunks, and the chunk used to show tiles and compute map indexes.
        /// SetChunkByX and GenerateNew set it.
        /// </summary>
        public Chunk CurrentChunk;

        /// <summary>
        /// Root node for chunk nodes and for entities that are neither particles nor the cursor. It
        /// is built on first access with ZOrder 300, so it also comes back after a load.
        /// </summary>
        public CCNode Node
        {
            get
            {
                if (node == null)
                {
                    node = new CCNode();
                    node.ZOrder = 300;
                }
                return node;
            }
        }

        /// <summary>
        /// Separate parent for Particle entities. Reload adds it to GameplayLayer above Node (z 257
        /// against 225), so particles draw over chunks and entities.
        /// </summary>
        public CCNode ParticleNode
        {
            get
            {
                if (particleNode == null)
                    particleNode = new CCNode();

                return particleNode;
            }
        }


        /// <summary>
        /// Reuses a free sprite with the same file name when the pool has one; otherwise it builds
        /// a new one from the sprite frame given by Tiles.CreateOrGetSpriteFrame. Either way every
        /// visual property is reset and Tag is set to 1, so a sprite handed back by PutSprite with
        /// Tag -1 cannot be found again until it is returned once more.
        /// </summary>
        public CCSprite GetSprite(string fileName)
        {            
            if (ccSpritePool == null)
                ccSpritePool = new List<CCSprite>();
            // Matching on Tag -1 as well as Name means a sprite still in use is never handed out
            // twice, even when it shares the file name.
            var sprite = ccSpritePool.FirstOrDefault(s => (s.Name == fileName) && (s.Tag == -1));

            if (sprite == null)
            {
                var texture = Tiles.CreateOrGetSpriteFrame(fileName);
                if (texture != null)
                {
                    sprite = new CCSprite(texture);
                    sprite.Name = fileName;
                    sprite.BlendFunc = CCBlendFunc.NonPremultiplied;
                    sprite.AnchorPoint = CCPoint.AnchorMiddle;
                    sprite.IsAntialiased = false;
                    spriteCount++;
                }
            }

            // A pooled sprite keeps whatever opacity, position, scale, colour and visibility its
            // last user gave it, so all of them go back to defaults here.
            sprite.Tag = 1;
            sprite.Opacity = 255;
            sprite.PositionX = 0;
            sprite.PositionY = 0;
            sprite.ZOrder = 0;
            sprite.Scale = 1;
            sprite.Color = new CCColor3B(255, 255, 255);
            sprite.Visible = true;
            // Removing a sprite that was just created does nothing, because it was never in the
            // list; for a reused sprite it takes it out of the free pool.
            ccSpritePool.Remove(sprite);

            return sprite;
        }

        /// <summary>
        /// Seed given to every chunk generation in GenerateChunk. The constructor fills it from the
        /// clock, so two new worlds differ unless a seed is set.
        /// </summary>
        public int Seed
        {
            get;
            set;
        }

        /// <summary>
        /// Builds a new list each call from the current chunk, its left and right neighbours, and
        /// the global entities. Adding to or removing from the result changes no chunk; the
        /// entities themselves are shared.
        /// </summary>
        public List<GameEntity> CurrentEntities
        {
            get
            {
                var entities = new List<GameEntity>();
                
                foreach (var chunk in ActiveChunks)
                {
                    var e = chunk.Entities.ToList();
                    if (e != null)
                        entities.AddRange(e);    
                }

                if (globalEntities != null)
                    entities.AddRange(globalEntities);

                return entities;
            }
        }


        /// <summary>
        /// Ends the current civilization's turn and starts the next one in Civilizations order.
        /// With three civilizations and the third (index 2) finishing, pos becomes 3, which is not
        /// less than Count, so it wraps to 0 and TurnNumber goes up by one. If CurrentCivTurn is
        /// not in the list, IndexOf gives -1, so pos becomes 0 and TurnNumber is left unchanged.
        /// </summary>
        internal void FinishTurn()
        {
            // ProcessTurn runs on the finishing civilization before CurrentCivTurn moves on, so
            // its end-of-turn work sees itself as current.
            CurrentCivTurn.ProcessTurn();

            var pos = Civilizations.IndexOf(CurrentCivTurn);
            pos++;

            if (pos >= Civilizations.Count)
            {
                TurnNumber++;
                pos = 0;
            }            

            CurrentCivTurn = Civilizations[pos];
            CurrentCivTurn.StartTurn();

            // An AI civilization starts acting straight away, with a null argument; ScheduledTasks
            // also calls PerformActivity on it every tick.
            if (CurrentCivTurn.PlayerType == PlayerType.AI)
                this.CurrentCivTurn.ProcessAI(null);

            // When control comes back to the human player, the overlay's end-turn button is reset
            // to Normal and the overlay is cycled and redrawn.
            if (CurrentCivTurn.PlayerType == PlayerType.Player)
            {
                Overlay.SetEndTurnButtonStatus(TurnButtonStates.Normal);
                Overlay.Cycle();
                Overlay.Update(false);
            }
        }

        /// <summary>
        /// Unlike CurrentEntities, this scans every chunk in the dictionary, loaded or not, and
        /// returns a new list.
        /// </summary>
        public List<GameEntity> Animals
        {
            get
            {
                var entities = new List<GameEntity>();
                foreach (var chunk in chunks.Values)
                {
                    var e = chunk.Animals.ToList();
                    if (e != null)
                        entities.AddRange(e);
                }


                return entities;
            }
        }

        /// <summary>
        /// Ships gathered from every stored chunk. SpawnShips uses it for the world-wide cap, and
        /// ActivateNearbyEntities uses it for the ship-proximity check.
        /// </summary>
        public List<GameEntity> Ships
        {
            get
            {
                var entities = new List<GameEntity>();
                foreach (var chunk in chunks.Values)
                {
                    var e = chunk.Ships.ToList();
                    if (e != null)
                        entities.AddRange(e);
                }


                return entities;
            }
        }

        /// <summary>
        /// Citizens gathered from every stored chunk. SpawnCitizens reads it again for each cell it
        /// visits, so the count includes settlers it has just added.
        /// </summary>
        public List<GameEntity> Citizens
        {
            get
            {
                var entities = new List<GameEntity>();
                foreach (var chunk in chunks.Values)
                {
                    var e = chunk.Citizens.ToList();
                    if (e != null)
                        entities.AddRange(e);
                }


                return entities;
            }
        }

        /// <summary>
        /// Enemies gathered from every stored chunk. SpawnEnemies reads it to keep a minimum
        /// distance between new and existing enemies.
        /// </summary>
        public List<GameEntity> Enemies
        {
            get
            {
                var entities = new List<GameEntity>();
                foreach (var chunk in chunks.Values)
                {
                    var e = chunk.Enemies.ToList();
                    if (e != null)
                        entities.AddRange(e);
                }


                return entities;
            }
        }

        /// <summary>
        /// Returns CurrentChunk followed by its left and right neighbours when they are linked, so
        /// the list holds one to three chunks. Entity queries, reloads and world-generation steps
        /// work only on these chunks.
        /// </summary>
        public List<Chunk> ActiveChunks
        {
            get
            {
                var current = CurrentChunk;
                var activeChunks = new List<Chunk>();
                activeChunks.Add(current);
                if (current.LeftChunk != null)
                    activeChunks.Add(current.LeftChunk);
                if (current.RightChunk != null)
                    activeChunks.Add(current.RightChunk);
                return activeChunks;
            }
        }

        /// <summary>
        /// Set to full brightness (255) by the constructor; only code in this assembly can change
        /// it.
        /// </summary>
        public byte SunLightValue
        {
            get;

            internal set;
        }

        public int TilesCount
        {
            get;
            internal set;
        }

        /// <summary>
        /// List order is turn order for FinishTurn and spawn order for SpawnCivs.
        /// </summary>
        public List<Civilization> Civilizations
        {
            get;

            internal set;
        }

        [NonSerialized]
        public Overlay Overlay;
        public TradeMarket TradeMarket = new TradeMarket();
        /// <summary>
        /// Civilization whose turn is running. The diagonal tile queries also read its FogOfWar
        /// grid when respectFOW is set.
        /// </summary>
        public Civilization CurrentCivTurn;
        public Civilization PlayerCiv;
        [NonSerialized]
        public bool CollisionsLoaded;
        /// <summary>
        /// Replaced with an empty dictionary on every Initialize.
        /// </summary>
        [NonSerialized]
        private Dictionary<int, int> dctChunkIndexes;
        private int failedTries;
        /// <summary>
        /// Set by Time before each sky update.
        /// </summary>
        [NonSerialized]
        private bool skyUpdated;

        /// <summary>
        /// Takes a chunk index, not a world x. When no chunk has that index it falls back to chunk
        /// 0, loads the chosen chunk if it is not loaded, attaches its node to Node, and then marks
        /// distant chunks unloaded.
        /// </summary>
        public void SetChunkByX(int x)
        {

            Chunk ch = null;
            chunks.TryGetValue(x, out ch);
            if (ch != null)
                this.CurrentChunk = ch;
            else
            {
                chunks.TryGetValue(0, out ch);
                CurrentChunk = ch;
            }

            // ch holds whichever chunk was picked, requested or fallback, so the loaded check
            // always applies to the new CurrentChunk.
            if (!ch.ChunkLoaded)
            {
                ch.Reload(false);
                Node.AddChild(ch.Node, 999999999);

            }
            // Runs after CurrentChunk is set, because the unload window is measured from it.
            UnloadUnusedChunks();
        }

        /// <summary>
        /// Only clears the ChunkLoaded flag on chunks more than two indices from CurrentChunk; they
        /// stay in the dictionary. With CurrentChunk.X = 5, chunks 3 to 7 keep their flag and
        /// chunks 2 and 8 are cleared.
        /// </summary>
        private void UnloadUnusedChunks()
        {
            if (chunks == null) return;


            for (int i = chunks.Count - 1; i >= 0; i--)
            {
                // The loop changes no entries in the dictionary, so reading by position with
                // ElementAt stays valid for every index.
                var chunk = chunks.Values.ElementAt(i);
                if (chunk.X < CurrentChunk.X - 2 || chunk.X > CurrentChunk.X + 2)
                    chunk.ChunkLoaded = false;
            }
        }

        /// <summary>
        /// Keyed by chunk index. GenerateChunk writes to it under MC.LockObj; the lookups in this
        /// class read it without the lock.
        /// </summary>
        private Dictionary<int, Chunk> chunks;

        /// <summary>
        /// Compares full type names as strings, so only an entity of exactly that type matches, not
        /// a subclass. A tile with a null Entities collection gives null.
        /// </summary>
        internal GameEntity GetTerrainFeature(Type type, Tile tile)
        {
            if (tile.Entities != null)
                return tile.Entities.FirstOrDefault(e => e.GetType().ToString() == type.ToString());

            return null;
        }

        /// <summary>
        /// Returns null when no chunk has been generated or loaded for that index.
        /// </summary>
        public Chunk GetChunkAtChunkX(int x)
        {
            Chunk ch = null;
            chunks.TryGetValue(x, out ch);            
            return ch;
        }

        /// <summary>
        /// Converts a world x to a chunk index by multiplying by MC.Curr.DivisionByChunkWidth and
        /// flooring. Math.Floor, rather than a cast, rounds negative products down, so a product of
        /// -0.25 gives chunk -1 rather than 0.
        /// </summary>
        public Chunk GetChunkAt(int x)
        {
            int chunkArrayIndex = 0;
            chunkArrayIndex = (int)Math.Floor(x * MC.Curr.DivisionByChunkWidth);
            return GetChunkAtChunkX(chunkArrayIndex);
        }

        /// <summary>
        /// Builds a new cost grid for the chunk that holds worldX. Every cell starts at 999999, the
        /// chunk writes its own costs, and then cells are raised to 100000000 when the unit cannot
        /// swim there, cannot walk there, or the tile lies in foreign territory. The grid is
        /// returned in a new PathfindingMap that records the chunk index, the world x of column 0
        /// and the time it was built; this method does not add it to pathFindingMaps.
        /// </summary>
        public PathfindingMap GetPathfindingmap(int worldX, bool canSwim, bool canWalk, UnitEntity unit)
        {
            var chunk = MC.Curr.World.GetChunkAt(worldX);

            PathfindingMap map = null;
            if (pathFindingMaps != null)
            {
                // The lookup lambda reads chunk.X, so a null chunk makes it throw; the catch turns
                // that into no cached map, and the null check below then returns null.
                try
                {
                    map = pathFindingMaps.FirstOrDefault(m => m.ChunkX == chunk.X);                 
                }
                catch
                {
                    map = null;
                }
            }
            else
                pathFindingMaps = new List<PathfindingMap>();

            if (chunk != null)
            {
                // Drops the grid of the cached map for this chunk so the stale array is not kept.
                if (map != null)
                    map.Map = null;

                // Indexed [x, y] with local column x and row y, so newMap[x, y] matches the tile
                // at world x startX + x.
                float[,] newMap = new float[Consts.MapW, Consts.MapH];
                                
                for (int y = 0; y < Consts.MapH; y++)
                    for (int x = 0; x < Consts.MapW; x++)
                        newMap[x, y] = 999999;

                int startX = chunk.GetWorldX(0);                
                // Receives the grid by ref and fills the chunk's own per-cell costs, starting from
                // the world x given here, before the blocking passes run.
                chunk.GetMapForPathFinder(ref newMap, 0, startX);
                                
                // The next loops go over the grid's local x and y and read the chunk's tiles at
                // world x startX + x.
                if (!canSwim)
                {
                    for (int y = 0; y < Consts.MapH; y++)
                    {
                        for (int x = 0; x < Consts.MapW; x++)
                        {
                            var tile = MC.Curr.World.GetTileAt(startX + x, y);

                            if (tile != null)
                            {
                                if (tile.IsWater)
                                {
                                    // 100000000 is far above the 999999 default, so a blocked cell
                                    // always costs more than a cell the chunk left unfilled.
                                    newMap[x, y] = 100000000;
                                }
                            }
                        }
                    }
                }

                // A unit that cannot walk, such as a ship, may enter only water tiles, coast or
                // sea. Every land tile is blocked.
                if (!canWalk)
                {
                    for (int y = 0; y < Consts.MapH; y++)
                    {
                        for (int x = 0; x < Consts.MapW; x++)
                        {
                            var tile = MC.Curr.World.GetTileAt(startX + x, y);

                            if (tile != null)
                                if (!tile.IsWater)
                                    newMap[x, y] = 100000000;
                        }
                    }
                }

                // With a unit given, any tile owned by another civilization is blocked unless the
                // unit's civilization is at war with that owner. Unowned tiles and the unit's own
                // territory stay passable. A unit with a null AssignedCivilization makes this
                // check throw.
                if (unit != null)
                    for (int y = 0; y < Consts.MapH; y++)
                        for (int x = 0; x < Consts.MapW; x++)
                        {
                            var tile = MC.Curr.World.GetTileAt(startX + x, y);

                            if (tile != null)
                            {
                                if (tile.CivilizationOwner != null && tile.CivilizationOwner.ID != unit.AssignedCivilization.ID && !unit.AssignedCivilization.IsAtWarWith(tile.CivilizationOwner.ID))
                                    newMap[x, y] = 100000000;    // unpassable                                
                            }
                        }

                map = new PathfindingMap();
                map.ChunkX = chunk.X;
                map.Map = newMap;
                map.GeneratedTime = DateTime.Now;
                map.MapStartWorldX = startX;

                return map;
            }

            return null;

        }

        /// <summary>
        /// Returns a node to the pool. Cleanup runs first, the node is hidden and tagged -1 as
        /// free, and nodesCount is lowered. Only a plain CCNode with fewer than five children is
        /// reset and pooled; a sprite, a draw node or a node with more children is just hidden and
        /// is not kept by the pool.
        /// </summary>
        public void PutCCNode(CCNode node)
        {
            if (node == null)
                return;

            node.Cleanup();
            // After a load the NonSerialized pool is null, so it is created here as well as in
            // GetCCNode; the lock on MC.Curr keeps two callers from creating it at the same time.
            if (ccNodePool == null)
                lock (MC.Curr) { ccNodePool = new ObjectPool<CCNode>(() => new CCNode()); }

            nodesCount--;


            node.Visible = false;
            node.Tag = -1;
            
            // Sprites and draw nodes have their own content that a plain reset would not clear, so
            // they are left out of the pool.
            if (node.ChildrenCount < 5 && !(node is CCSprite) && !(node is CCDrawNode))
            {
                node.ZOrder = 0;
                node.Opacity = 255;
                // Children are removed with cleanup before pooling, so a reused node carries no
                // leftover content.
                node.RemoveAllChildren(true);
                node.Scale = 1;
                node.Visible = false;
                node.Position = CCPoint.Zero;
                node.Opacity = 255;
                ccNodePool.PutObject(node);
            }
            else
                node.Visible = false;
        }

        /// <summary>
        /// Takes a node from the pool and, when a parent is given, attaches it there at z 0. Only a
        /// node whose Tag is -1, the free mark set by PutCCNode, is detached, reset and returned;
        /// any other object from the pool is replaced by a new CCNode. nodesCount goes up in both
        /// cases.
        /// </summary>
        public CCNode GetCCNode(CCNode parentNode = null, int zOrder = 0)
        {
            if (ccNodePool == null)
                lock (MC.Curr) { ccNodePool = new ObjectPool<CCNode>(() => new CCNode()); }

            var node = ccNodePool.GetObject();
            nodesCount++;

            if (node.Tag == -1)
            {
                // Tag 1 marks the node as in use, so a later PutCCNode can tell it apart from a
                // free node.
                node.Tag = 1;
                // A pooled node may still hang under its last parent, so it is detached before
                // being added to the new one.
                if (node.Parent != null)
                    node.RemoveFromParent(true);
                if (parentNode != null)
                    parentNode.AddChild(node, 0);
                node.Position = CCPoint.Zero;
                node.Opacity = 255;
                node.ZOrder = 0;
                node.Scale = 1;
                node.Visible = true;


                node.RemoveAllChildren(true);
                return node;
            }

            node = new CCNode();
            if (parentNode != null)
                parentNode.AddChild(node, 0);
            return node;
        }


        /// <summary>
        /// Each ambient sound has a timer and a threshold. The timer grows by the frame time until
        /// it passes the threshold, and then the sound plays, the timer resets to 0 and a new
        /// random threshold is drawn. Starting timers at 1 against thresholds of 0 lets each sound
        /// play the first time its hour window is reached.
        /// </summary>
        private float playWolfSoundsTimer = 1;
        private float playWolfSoundsInitTime;
        private float playOwlSoundsTimer = 1;
        private float playOwlSoundsInitTime;
        private float playRoosterSoundsTimer = 1;
        private float playRoosterSoundsInitTime;
        private float playCricketSoundsTimer = 1;
        private float playCricketSoundsInitTime;
        private float playBirdsSoundsTimer = 1;
        private float playBirdsSoundsInitTime;
        /// <summary>
        /// Counts seconds without background music; PlayMusic forces a new track once it passes 15.
        /// </summary>
        private float musicTimer;
        /// <summary>
        /// Index into musicTrack. PlayMusic moves it forward on silent ticks and brings it back to
        /// 0 before it is used as an index.
        /// </summary>
        private int currentMusicTrack;
         

        /// <summary>
        /// Track file names that PlayMusic hands to MC.Curr.PlayMusic, in playing order.
        /// </summary>
        private List<string> musicTrack = new List<string>()
        {
             "sb_legendofkvothe_peace.mp3",
             "sb_lightindarkplaces.mp3"
        };

        /// <summary>
        /// Sets up the pools, caches, sun level, starting hour and seed, creates the empty chunk
        /// dictionary, and registers ScheduledTasks on Node. The first use of Node here creates
        /// that node. Chunks come later from GenerateNew or from a loaded save.
        /// </summary>
        public World()
        {
            ccNodePool = new ObjectPool<CCNode>(() => new CCNode());
            ccSpritePool = new List<CCSprite>();

            globalEntities = new List<GameEntity>();


            Initialize();

            this.SunLightValue = 255;

            this.TimeHour = 20;

            // DateTime.Ticks is a long, and the cast keeps its low 32 bits in unchecked code, so
            // the seed can be negative.
            this.Seed = (int)DateTime.Now.Ticks;

            chunks = new Dictionary<int, Chunk>();
            // Registered with no interval, so ScheduledTasks runs on each scheduler update of Node
            // for as long as that node is scheduled.
            Node.Schedule(ScheduledTasks);            
        }

        int spriteCount = 0;
        int nodesCount = 0;

        /// <summary>
        /// Runs each tick, but only while the scene reports GamePlaying. Any exception is caught
        /// and passed to MC.Curr.ShowException, so a failure does not escape the scheduler
        /// callback.
        /// </summary>
        public void ScheduledTasks(float seconds)
        {
            try
            {
                if (GameController.Scene.GamePlaying)
                {                    
                    // SpawnCivs does its work only on the first call, guarded by initialUnitSpawn.
                    SpawnCivs(seconds);
                    Time(seconds);
                    // Each civilization's own activity: an AI's turn goes on from it as well.
                    foreach (var civ in Civilizations)
                        civ.PerformActivity(seconds);

                    UpdateMusic(seconds);

                }
            }
            catch (Exception ex)
            {
                MC.Curr.ShowException(ex);
            }
        }
        float timeSinceLastSpawn = 22;

        /// <summary>
        /// Music is the only audio updated here.
        /// </summary>
        private void UpdateMusic(float seconds)
        {
            PlayMusic(seconds);
        }

        /// <summary>
        /// Advances the clock by seconds / TimeScale hours; with a TimeScale of 60, one real minute
        /// moves the clock one hour. A value above 24 wraps to 0, and the sky is then updated for
        /// the new hour.
        /// </summary>
        private void Time(float seconds)
        {
            TimeHour += seconds / MC.Curr.TimeScale;
            if (TimeHour > 24)
                TimeHour = 0;

            TimeHour = 12;

            skyUpdated = true;
            UpdateSky(seconds);
        }

        /// <summary>
        /// Volume comes from the cursor's row: vol = 1 + (LocationY - 35) / 10. A cursor at row 30
        /// gives 0.5, at row 25 gives 0 and silence, and below 35 volume rises above 1. Each sound
        /// then plays only inside its hour window and when its own timer has passed its threshold.
        /// </summary>
        private void UpdateSounds(float seconds)
        {
            var vol = 1 + (((MC.Curr.World.GameCursor.LocationY - 35) / 10f));

            if (vol > 0)
            {
                // Crickets play after hour 19.
                if (TimeHour > 19)
                    if (playCricketSoundsTimer > playCricketSoundsInitTime)
                    {
                        // 32 plus a random 15 to 30 puts the next cricket chirp between 47 and 62
                        // seconds later; birds use the same range.
                        playCricketSoundsInitTime = 32 + CCRandom.GetRandomFloat(15, 30);
                        playCricketSoundsTimer = 0;
                        MC.Curr.PlaySound("97788__sound-author-a__cricket-chirping", vol);
                    }
                    else playCricketSoundsTimer += seconds;

                // Wolves play from hour 23 until hour 1, 0.4 quieter than the base volume.
                if (TimeHour >= 23 || TimeHour < 1)
                    if (playWolfSoundsTimer > playWolfSoundsInitTime)
                    {
                        playWolfSoundsInitTime = CCRandom.GetRandomFloat(40, 60);
                        playWolfSoundsTimer = 0;
                        MC.Curr.PlaySound("66258__sound-author-b__sunetul-de-lup-27386", (vol - 0.4f));
                    }
                    else playWolfSoundsTimer += seconds;

                // Owl calls play while TimeHour is from 0 up to 3.
                if ((TimeHour >= 22 && TimeHour < 0) || (TimeHour >= 0 && TimeHour < 3))
                    if (playOwlSoundsTimer > playOwlSoundsInitTime)
                    {
                        playOwlSoundsInitTime = CCRandom.GetRandomFloat(60, 120);
                        playOwlSoundsTimer = 0;
                        MC.Curr.PlaySound("202917__sound-author-c__tawny-owl-male", (vol - 0.4f));
                    }
                    else playOwlSoundsTimer += seconds;

                // The rooster window is the half hour from 5.5 to 6.
                if (TimeHour >= 5.5 && TimeHour < 6)
                    if (playRoosterSoundsTimer > playRoosterSoundsInitTime)
                    {
                        playRoosterSoundsInitTime = CCRandom.GetRandomFloat(40, 60);
                        playRoosterSoundsTimer = 0;
                        // About half the time one recording is chosen and otherwise the other,
                        // both 0.2 quieter than the base volume.
                        if (CCRandom.GetRandomInt(0, 100) < 50)
                            MC.Curr.PlaySound("134049__sound-author-d__cock-and-hen", (vol - 0.2f));
                        else
                            MC.Curr.PlaySound("43382__sound-author-e__rooster-chicken-calls-2", (vol - 0.2f));
                    }
                    else playRoosterSoundsTimer += seconds;

                // Birds sing strictly between hours 7 and 10.
                if (TimeHour > 7 && TimeHour < 10)
                {
                    if (playBirdsSoundsTimer > playBirdsSoundsInitTime)
                    {
                        playBirdsSoundsInitTime = 32 + CCRandom.GetRandomFloat(15, 30);
                        playBirdsSoundsTimer = 0;
                        MC.Curr.PlaySound("birds", vol);
                    }
                    else playBirdsSoundsTimer += seconds;
                }
            }
        }


        /// <summary>
        /// Saves each chunk, then the cursor, and then serializes the whole world object to
        /// GConst.SavegameFile. Chunks go first so their own saved state is current before the
        /// world, which holds the chunk dictionary, is written. Any error is shown through
        /// MC.Curr.ShowException instead of being thrown.
        /// </summary>
        internal void Save()
        {
            try
            {

                for (int i = chunks.Values.Count - 1; i >= 0; i--)
                {
                    var chunk = chunks.ElementAt(i).Value;
                    chunk.Save();
                }

                MC.Curr.World.GameCursor.Save();

                GameController.SaveObject(MC.Curr.World, GConst.SavegameFile);
            }
            catch (Exception ex)
            {
                MC.Curr.ShowException(ex);
            }
        }

        /// <summary>
        /// Creates the Sky when none exists or reload is set, and replaces everything on
        /// BackgroundLayer with its node. BackgroundLayer must already be set. Every call then
        /// moves the sky to the current hour.
        /// </summary>
        private void UpdateSky(float seconds, bool reload = false)
        {
            if (Sky == null || reload)
            {
                Sky = new Sky();
                BackgroundLayer.RemoveAllChildren(true);
                BackgroundLayer.AddChild(Sky.Node,0);
            }

            Sky.Update(TimeHour, seconds);
        }

        /// <summary>
        /// Starts a new world from chunk 0 with no neighbours. The chunk is generated synchronously
        /// (async false), so terrain features can be added at once, and Initialize then clears the
        /// caches.
        /// </summary>
        public void GenerateNew()
        {
            CurrentChunk = GenerateNewChunk(0, null, null, false);
            CurrentChunk.GenerateTerrainFeatures();        
            Initialize();
        }

        /// <summary>
        /// Returns null when no chunk covers x; the y bound is left to the chunk.
        /// </summary>
        public Tile GetTileAt(int x, int y)
        {
            var c = GetChunkAt(x);
            if (c != null)
                return c.GetTileAt(x, y);
            return null;
        }

       
        /// <summary>
        /// Creates a tile of the given block type through the chunk that covers x, or returns null
        /// when there is none.
        /// </summary>
        public Tile AddTileAt(int x, int y, Blocks blockType)
        {
           
            Chunk c = null;
            c = GetChunkAt(x);
            if (c != null)
                return c.AddTile(blockType, x, y);
            return null;
        }

        /// <summary>
        /// Same lookup as GetTileAt.
        /// </summary>
        public Tile GetTile(int x, int y)
        {
            var c = GetChunkAt(x);
            if (c != null)
                return c.GetTileAt(x, y);
            return null;
        }

        /// <summary>
        /// True only for a foreground tile that is not Void, Trunk or Leafes. Passing
        /// skipBackgroundTiles as true makes the method return false for every tile.
        /// </summary>
        public bool IsThereSomeTile(int x, int y, bool skipBackgroundTiles = false)
        {
            Tile tile = GetTile(x, y);

            if (tile != null)
            {
               
                if (!tile.IsBackground && tile.TileType != Blocks.Void && !skipBackgroundTiles)
                    if (tile.TileType != Blocks.Trunk && tile.TileType != Blocks.Leafes)
                        return true;
            }

            return false;
        }


        /// <summary>
        /// Delegates to the chunk covering x; with no chunk the height is 0.
        /// </summary>
        internal int GetHeightAt(int x)
        {
            var c = GetChunkAt(x);
            if (c != null)
                return c.GetHeightAt(x);
            return 0;
        }


        /// <summary>
        /// Wraps GenerateChunk so that a failure is logged and the caller gets null instead of an
        /// exception.
        /// </summary>
        internal Chunk GenerateNewChunk(int x, Chunk leftChunk, Chunk rightChunk, bool async = true)
        {
            Chunk newChunk = null;

            try
            {
                newChunk = GenerateChunk(x, leftChunk, rightChunk, async);
            }
            catch (Exception ex)
            {
                MC.Curr.LogException(ex);
            }
            return newChunk;
        }

        /// <summary>
        /// Replaces any chunk already stored at index x. The old entry is removed first so that
        /// Dictionary.Add cannot throw on a duplicate key, the new chunk is linked to the given
        /// neighbours and generated from Seed, and it is then stored and its node attached. The
        /// lock is held only around the dictionary edits, not during generation.
        /// </summary>
        private Chunk GenerateChunk(int x, Chunk leftChunk, Chunk rightChunk, bool async = true)
        {

            lock (MC.LockObj)
            {
                chunks.Remove(x);
            }


            var newChunk = new Chunk(x);
            newChunk.LeftChunk = leftChunk;
            newChunk.RightChunk = rightChunk;
                   
            newChunk.GenerateChunk(Seed, async);


            lock (MC.LockObj)
            {
                chunks.Add(x, newChunk);
            }

            // The very high z-order puts chunk nodes above the entity nodes that share Node, which
            // are added at their own ZOrder.
            Node.AddChild(newChunk.Node, 999999999);


            return newChunk;
        }



        /// <summary>
        /// Rebuilds the scene after a load. It resets the caches, marks every chunk unloaded,
        /// attaches Node and ParticleNode to GameplayLayer, reloads only the active chunks, places
        /// the cursor again, recomputes light and restores the inventory. GameplayLayer and
        /// CurrentChunk must be set before the call.
        /// </summary>
        public void Reload()
        {
            Initialize();

            pathFindingMaps = new List<PathfindingMap>();

            for (int i = chunks.Values.Count - 1; i >= 0; i--)
            {
                var chunk = chunks.ElementAt(i).Value;
                chunk.ChunkLoaded = false;
            }

            GameplayLayer.AddChild(Node, 225);
            GameplayLayer.AddChild(ParticleNode, 257);



            // Chunks must be reloaded before the cursor is placed, because AddEntity with reload
            // reads the light map of the chunk under it.
            ReloadOnlyNecessaryChunks(CurrentChunk);

            var camFound = false;
            // Only the first GameCursor is handled, and reload is true, so AddEntity does not add
            // it to globalEntities a second time.
            foreach (var entity in CurrentEntities)
            {
                if (entity is GameCursor && !camFound)
                {

                    entity.Initialize();
                    // A saved location of (0, 0) is treated as never placed, and the cursor goes
                    // to x 32, one row past the terrain height there.
                    if (entity.locationX != 0 || entity.locationY != 0)
                        this.AddEntity(entity, entity.locationX, entity.locationY, true);
                    else
                        this.AddEntity(entity, 32, GetHeightAt(32) + 1, true);
                    entity.UpdatePosition();
                    camFound = true;
                }
            }

            CurrentChunk.UpdateLightmap(true);
            this.Inventory.Initialize();
            this.Inventory.UpdateInventory(true);
            this.Inventory.ShowInv = false;
            this.Inventory.Owner = MC.Curr.World.PlayerCiv;
            // The scheduled callback is registered again on Node, which is rebuilt after a load.
            Node.Schedule(ScheduledTasks);

        }

        /// <summary>
        /// On each tick without background music, the track index moves forward and the silence
        /// timer grows. After more than 15 seconds of silence, or when force is true, the track at
        /// the index plays at volume 0.6; an index at or past the end wraps to 0 first. With two
        /// tracks and the index at 1, a silent tick makes it 2, and the forced play then wraps it
        /// to 0.
        /// </summary>
        public void PlayMusic(float seconds, bool force = false)
        {
            if (!CCAudioEngine.SharedEngine.BackgroundMusicPlaying)
            {
                currentMusicTrack++;
                if (currentMusicTrack > musicTrack.Count)
                    currentMusicTrack = 0;


                musicTimer += seconds;
            }

            if (musicTimer > 15)
            {
                musicTimer = 0;
                force = true;
            }


            if (force)
            {
                if (currentMusicTrack >= musicTrack.Count)
                    currentMusicTrack = 0;

                MC.Curr.PlayMusic(musicTrack[currentMusicTrack], 0.6f);
            }
        }




        /// <summary>
        /// Resets the chunk index map and the pathfinding cache; the constructor, GenerateNew and
        /// Reload call it.
        /// </summary>
        private void Initialize()
        {

            dctChunkIndexes = new Dictionary<int, int>();
            pathFindingMaps = new List<PathfindingMap>();

        }

        /// <summary>
        /// Marks every stored chunk as not initialized and then reloads only the active chunks
        /// around CurrentChunk, attaching each node to Node. The chunk argument is only checked for
        /// null; it does not choose which chunks reload.
        /// </summary>
        internal void ReloadOnlyNecessaryChunks(Chunk chunk)
        {
            if (chunk != null)
            {
                for (int i = chunks.Values.Count - 1; i >= 0; i--)
                {
                    var storedChunk = chunks.Values.ElementAt(i);
                    storedChunk.IsInitialized = false;
                }
                foreach (var c in ActiveChunks)
                {
                    c.Reload(true);
                    Node.AddChild(c.Node, 999999999);
                }
            }
        }

        /// <summary>
        /// Reloads a chunk and walks the neighbour links outward. A dirX of 0 spreads both ways,
        /// and each branch then continues in one direction only, so no chunk is reached twice.
        /// Starting at chunk 0 with neighbours -1 and 1, the left branch goes on to -2, -3 and so
        /// on, and the right branch to 2, 3 and so on.
        /// </summary>
        internal void ReloadAllChunks(Chunk chunk, int dirX)
        {
            if (chunk != null)
            {
                chunk.Reload(true);
                Node.AddChild(chunk.Node, 999999999);

                if (chunk.LeftChunk != null && dirX <= 0)
                    ReloadAllChunks(chunk.LeftChunk, -1);
                if (chunk.RightChunk != null && dirX >= 0)
                    ReloadAllChunks(chunk.RightChunk, 1);

            }
        }

        /// <summary>
        /// Looks only at the chunk that covers x and matches entities on exactly that tile.
        /// </summary>
        internal List<GameEntity> GetEntitiesAt(int x, int y)
        {
            return GetChunkAt(x).Entities.Where(e => e.LocationX == x && e.LocationY == y).ToList();
        }

        /// <summary>
        /// Exact type match by full type name, like GetTerrainFeature.
        /// </summary>
        public GameEntity GetFirstEntityAt(int x, int y, Type type)
        {
            return GetEntitiesAt(x, y).FirstOrDefault(e => e.GetType().ToString() == type.ToString());
        }

        /// <summary>
        /// Lets the current chunk show the tiles in the camera's view, and makes sure the chunk
        /// node and the gameplay layer are visible.
        /// </summary>
        internal void ShowTiles(CCCamera camera)
        {
            CurrentChunk.ShowTiles(camera);
            CurrentChunk.Node.Visible = true;
            if ((GameplayLayer.Visible == false))
                GameplayLayer.Visible = true;
        }


        /// <summary>
        /// Registers an entity and parents its node by kind: the cursor under PlayerNode, particles
        /// under ParticleNode and everything else under Node. With reload true the entity is not
        /// added to any list again, and it takes its light from the light map instead of the sky
        /// colour. Any failure is logged and swallowed.
        /// </summary>
        internal void AddEntity(GameEntity entity, int x, int y, bool reload = false, bool setLocation = true)
        {
          

            try
            {

              
                entity.GameplayLayer = GameplayLayer;

                Chunk c = GetChunkAt(x);

                if (setLocation)
                    entity.SetLoc(x, y);

                if (!reload)
                {
                    if (entity is GameCursor)
                        globalEntities.Add(entity);
                    else if (c != null)
                        c.AddEntity(entity);
                }



                // Gives a sprite entity the current sky colour at full strength, so it does not
                // show unlit for its first frame.
                if (entity.Sprite != null && Sky != null)
                {
                    entity.ApplyLight(new Light(Sky.SkyColor, 255));
                }

                if (reload)
                {
                    var newLightValue = GetLightAt(entity.Node.Position);
                    entity.ApplyLight(newLightValue);
                }

                // The node starts hidden.
                entity.Node.Visible = false;

                // The cursor's node goes into PlayerNode, which scrolls with the world node.
                if (entity is GameCursor)
                {
                    if (PlayerNode == null)
                        PlayerNode = new CCNode();

                   
                    // Adds PlayerNode to the layer with tag 220 and z taken from the entity, then
                    // puts the cursor node inside it.
                    GameplayLayer.AddChild(PlayerNode, entity.Node.ZOrder, 220);
                    PlayerNode.AddChild(entity.Node, entity.Node.ZOrder);
                }
                else if (entity is Particle)
                {
                    ParticleNode.AddChild(entity.Node, entity.Node.ZOrder);
                }
                else 
                {
                    Node.AddChild(entity.Node, entity.Node.ZOrder);
                }

            }
            catch (Exception ex)
            {
                MC.Curr.LogException(ex);
            }

        }

        /// <summary>
        /// Takes an entity out of the world: from globalEntities for the cursor, otherwise from
        /// every active chunk. It refreshes light when the entity gave off light, detaches the node
        /// from whichever parent holds it, and returns the node to the pool. Errors are logged and
        /// swallowed.
        /// </summary>
        public void RemoveEntity(GameEntity entity)
        {
           

            try
            {
                if (entity == null)
                    return;

                // The chunk is found from the entity's location before removal, so the light
                // update below targets the chunk the entity was in.
                Chunk c = GetChunkAt(entity.LocationX);

                if (entity is GameCursor)
                    globalEntities.Remove(entity);
                else
                    foreach (var ch in ActiveChunks)
                        ch.RemoveEntity(entity);
                

                if (!(entity is Particle))
                {
                    // Only an entity with a light value above 0 triggers a light-map update, and
                    // particles are skipped, since removing anything else does not change the
                    // light.
                    if (entity != null && entity.LightEmitting != null && entity.LightEmitting.LightValue > 0 && c!=null)
                        c.UpdateLightmap(false);
                }

                // Attached entities such as torches or doors may sit under their tile's chunk
                // node, so they are removed from there as well.
                if (entity.AttachedToTile != null)
                    if (entity.AttachedToTile.CurrentChunk != null)
                        entity.AttachedToTile.CurrentChunk.Node.RemoveChild(entity.Node, true);

                if (entity is Particle)
                    ParticleNode.RemoveChild(entity.Node, true);          
                
                // Ships are children of Node, while other entities are taken off the node that
                // holds them. Both cases then return the node to the pool.
                if (entity is Cog)
                {
                    Node.RemoveChild(entity.Node, true);
                    MC.Curr.World.PutCCNode(entity.Node);
                }
                else
                {
                    entity.Node.RemoveFromParent(true);
                    
                    MC.Curr.World.PutCCNode(entity.Node);
                }



            }
            catch (Exception ex)
            {
                MC.Curr.LogException(ex);
            }
        }

        /// <summary>
        /// Converts a pixel position to tile coordinates and reads the light from the chunk
        /// covering that column. The row is clamped to 0..MapH-1, so a point above or below the map
        /// reads the edge row; row -3 reads row 0. The column is not clamped, and a chunk must
        /// exist there.
        /// </summary>
        public Light GetLightAt(CCPoint p)
        {
            int xx = Location.GetLocX(p.X);

            var chunk = GetChunkAt(xx);
            var localX = chunk.GetLocalX(xx);

            int yy = Location.GetLocY(p.Y);

            if (yy < 0)
                yy = 0;
            else if (yy >= Consts.MapH)
                yy = Consts.MapH - 1;

            return chunk.GetLight(localX, yy, chunk);
        }

        /// <summary>
        /// Same as the CCPoint overload but takes tile coordinates directly; only the row is
        /// clamped.
        /// </summary>
        public Light GetLightAt(int worldX, int worldY)
        {
            var chunk = GetChunkAt(worldX);
            var localX = chunk.GetLocalX(worldX);

            var yy = worldY;
            if (yy < 0)
                yy = 0;
            else if (yy >= Consts.MapH)
                yy = Consts.MapH - 1;

            return chunk.GetLight(localX, yy, chunk);
        }


        /// <summary>
        /// Runs a unit's Hit or Place at pixel point p. It checks range, finds the target tile,
        /// lets Place use nearby devices and Hit damage nearby entities, and then either damages or
        /// destroys the tile, or attaches or places an item. The returned ActionResult tells the
        /// caller what happened; it stays all false when the point is out of range.
        /// </summary>
        internal ActionResult DoAction(UnitEntity livingEntity, ActionTypes currentAction, CCPoint p, InventoryItem usedInventoryItem)
        {
            double distance = 0;

          
            if (livingEntity is GameCursor)
            {
                // For Place by the cursor, the target is shifted by how far the cursor node has
                // moved from its starting position.
                var dx = (MC.Curr.World.PlayerInitialPositionX - MC.Curr.World.GameCursor.Node.PositionX);
                var dy = (MC.Curr.World.PlayerInitialPositionY - MC.Curr.World.GameCursor.Node.PositionY);

                CCPoint cameraDifference = new CCPoint(dx, dy);
                if (currentAction == ActionTypes.Place)
                    p -= cameraDifference;

                // The range is measured from the unit's node, in pixels, to the corrected point.
                distance = CCPoint.Distance(p, livingEntity.Node.Position);
            }
            else
                distance = CCPoint.Distance(p, livingEntity.Node.Position);


            var result = new ActionResult();


            // An out-of-range action returns with Success, ItemPlaced, ItemReplaced and StopAction
            // all false and no tile set.
            if (distance > GConst.ActionMaxRange)
                return result;

            // Location converts the pixel point to tile coordinates; everything after this works
            // on tiles.
            var point = new Location(p);

            var chunk = GetChunkAt(point.X);
            var tile = GetTileAt(point.X, point.Y);
            result.AffectedTile = tile;

            // Place first tries to use a door, ladder, stove or chest near the point. Placing then
            // still goes ahead below.
            if (currentAction == ActionTypes.Place)
                ActivateNearbyEntities(livingEntity, point, usedInventoryItem);

            if (livingEntity.IsClimbing)
                livingEntity.Climb(point);

            // Hit damages nearby entities first. A tool used on an attached entity standing on the
            // tile hits that entity and returns, leaving the tile untouched.
            if (currentAction == ActionTypes.Hit)
            {
                DoDamageToNearbyEnemies(livingEntity, point, usedInventoryItem);

                var nearbyEntities = GetEntitiesAt(point.X, point.Y);

                //Punch with tool
                if (usedInventoryItem != null && usedInventoryItem.Entity != null && usedInventoryItem.Entity is Tool)
                {
                    if (nearbyEntities.Count > 0)
                    {
                        if (nearbyEntities[0].IsAttached)
                        {
                            nearbyEntities[0].Hit(livingEntity, usedInventoryItem.Entity);
                            return result;
                        }
                    }
                }

                //Punch with hand - tile
                if (tile != null && tile.IsDestroyable && (!tile.IsBackground || (tile.IsBackground && !tile.IsNatural)))
                {
                    // A tool hit also wears the tool through the unit's inventory; a bare hand
                    // only damages the tile.
                    if (usedInventoryItem != null && usedInventoryItem.Entity is Tool)
                    {
                        tile.HitWithTool(usedInventoryItem.Entity);
                        livingEntity.Inventory.UseCurrentItem();
                    }
                    else
                    {
                        tile.HitWithHand();
                    }


                    // Hitting a flammable tile with a torch sets it on fire, whether or not the
                    // tile breaks.
                    if (tile.IsFlammable)
                        if (usedInventoryItem != null && usedInventoryItem.Entity is GameEntities.Torch)
                            new Fire().Attach(tile);

                    var punchColor = tile.PunchColor;

                    // Dust particles in the tile's punch colour, in a random number from
                    // GetRandomInt(3, 10), burst out from the tile.
                    new Particles(tile.Node.Position, punchColor, punchColor, CCRandom.GetRandomInt(3, 10), new CCPoint(0, 150), 1, 4, 50, 0.2f, true).Start();


                    // A tile at 0 HP or below is destroyed and Success is set. Trunks go to
                    // CutTree; any other block drops items and is removed.
                    if (tile.HP <= 0)
                    {
                        result.Success = true;
                        if (tile.TileType == Blocks.Trunk)
                        {
                            CutTree(chunk, tile);

                            MC.Curr.Tutorial.CompleteStep(TutorialStepName.Chopping);

                        }

                        else
                        {
                            MC.Curr.Tutorial.CompleteStep(TutorialStepName.Digging);

                            // One drop by default; coal and iron roll a random count with
                            // GetRandomInt(1, 5) and GetRandomInt(1, 3).
                            var n = 1;
                            if (tile.TileType == Blocks.Coal)
                                n = CCRandom.GetRandomInt(1, 5);
                            else if (tile.TileType == Blocks.Iron)
                                n = CCRandom.GetRandomInt(1, 3);


                            for (int i = 0; i < n; i++)
                            {
                                PhysicsEntity e = null;

                                // Block types without an entry here drop nothing, but the tile is
                                // still removed.
                                if (tile.TileType == Blocks.GrassLand || tile.TileType == Blocks.Mountain)
                                    e = new DirtBlock();
                                else if (tile.TileType == Blocks.Desert)
                                    e = new Sand();
                                else if (tile.TileType == Blocks.Gold)
                                    e = new GoldenNugget();
                                else if (tile.TileType == Blocks.Coal)
                                    e = new CoalIngot();
                                else if (tile.TileType == Blocks.Iron)
                                    e = new IronNugget();
                                else if (tile.TileType == Blocks.Plank)
                                    e = new Plank();
                                if (e != null)
                                {
                                    AddEntity(e, point.X, point.Y);
                                    // Each drop is moved up to 8 pixels left or right, so several
                                    // drops do not stack exactly.
                                    e.Node.PositionX += CCRandom.GetRandomFloat(-8, 8);
                                }
                            }

                            MC.Curr.PlaySound("326407__sound-author-f__shovel-shovel-digging-into-dry-dirt-sfx", 0.7f);

                            // Order matters: the tile is removed, light is applied from its spot,
                            // collisions are rebuilt for the new shape, and the light map is
                            // recomputed last.
                            RemoveTile(chunk, tile);

                            chunk.ApplyLight(tile);
                            chunk.UpdateCollisions();
                            chunk.UpdateLightmap(false);
                        }

                    }
                    else
                        MC.Curr.PlaySound(tile.HitSound, MC.Curr.GetVolumeRelatedToPlayer(livingEntity.Node.Position));

                }
                else
                {
                    // StopAction tells the caller that holding Hit on this target does nothing.
                    result.StopAction = true;
                    return result;
                }
            }
            else if (currentAction == ActionTypes.Place && usedInventoryItem != null && usedInventoryItem.Entity != null)
            {
                // Each attachable item type makes a new instance and attaches it to the target
                // tile, on the side facing the unit. Flowers and grass always attach on Top.
                // ItemPlaced is whatever Attach returns.
                if (tile != null)
                {
                    var direction = livingEntity.GetDirectionRelativeTo(tile.worldX, tile.worldY);

                    if (usedInventoryItem.Entity is GameEntities.Torch)
                    {
                        var torch = new GameEntities.Torch();
                        result.ItemPlaced = torch.Attach(tile, direction.Item1);
                        MC.Curr.Tutorial.CompleteStep(TutorialStepName.Attach);
                    }
                    else if (usedInventoryItem.Entity is Door)
                    {
                        var door = new Door();
                        result.ItemPlaced = door.Attach(tile, direction.Item1);
                    }
                    else if (usedInventoryItem.Entity is Ladder)
                    {
                        var ladder = new Ladder();
                        result.ItemPlaced = ladder.Attach(tile, direction.Item1);
                    }
                    else if (usedInventoryItem.Entity is LumberjackFrame)
                    {
                        var r = new LumberjackFrame();
                        result.ItemPlaced = r.Attach(tile, direction.Item1);
                    }
                    else if (usedInventoryItem.Entity is Stove)
                    {
                        var o = new Stove();
                        result.ItemPlaced = o.Attach(tile, direction.Item1);
                    }
                    else if (usedInventoryItem.Entity is Chest)
                    {
                        var o = new Chest();
                        result.ItemPlaced = o.Attach(tile, direction.Item1);
                    }
                    else if (usedInventoryItem.Entity is RedFlower)
                    {
                        var o = new RedFlower();
                        result.ItemPlaced = o.Attach(tile, Direction.Top);
                    }
                    else if (usedInventoryItem.Entity is YellowFlower)
                    {
                        var o = new YellowFlower();
                        result.ItemPlaced = o.Attach(tile, Direction.Top);
                    }           
                    else if (usedInventoryItem.Entity is BlueFlower)
                    {
                        var o = new BlueFlower();
                        result.ItemPlaced = o.Attach(tile, Direction.Top);
                    }
                    else if (usedInventoryItem.Entity is Grass)
                    {
                        var o = new Grass();
                        result.ItemPlaced = o.Attach(tile, Direction.Top);
                    }

                   
                }

                //Dont Place entity inside Player
                if (usedInventoryItem.Entity.IsSolid)
                {
                    if (point.X == livingEntity.LocationX && point.Y == livingEntity.LocationY + 1)
                        return result;
                    else if (point.X == livingEntity.LocationX && point.Y == livingEntity.LocationY)
                    {
                        var underneathTile = GetTileAt(point.X, point.Y + 2);

                        if (underneathTile != null && underneathTile.IsPassable)
                            return result;
                        else
                            livingEntity.SetLoc(livingEntity.LocationX, livingEntity.LocationY + 1);
                    }
                }

                // An attachable item needs an attachable tile beside it in a cross shape, an empty
                // target tile, and no neighbour on the left facing Right or on the right facing
                // Left.
                if (usedInventoryItem.Entity.IsAttachable)
                {
                    if (!GetSurroundingTiles(point.X, point.Y).Exists((t) => t.IsAttachable))
                        return result;

                    if (GetEntitiesAt(point.X, point.Y).Count > 0)
                        return result;

                    var leftEntities = GetEntitiesAt(point.X - 1, point.Y);
                    foreach (var e in leftEntities)
                        if (e.Direction == Direction.Right)
                            return result;

                    var rightEntities = GetEntitiesAt(point.X + 1, point.Y);
                    foreach (var e in rightEntities)
                        if (e.Direction == Direction.Left)
                            return result;
                }

                // A block can go on an empty-like spot (no tile, Void, Water, or natural
                // background) or on a tile of the same block type. It also needs an attachable,
                // non-water tile next to it in a cross shape.
                if (usedInventoryItem.Entity.IsPlaceable)
                {
                    if ((tile != null && (tile.IsVoid || tile.TileType == Blocks.Void || tile.TileType == Blocks.Water || ((tile.IsNatural && tile.IsBackground)))) ||
                        tile == null || (tile != null && tile.TileType == usedInventoryItem.Entity.PlacedBlockType))
                        if (IsThereSomeTileToAttach(point.X, point.Y))
                        {
                            result.Success = true;

                            //Destroy grass under underneath

                            var tileUnderneath = GetTileAt(point.X, point.Y - 1);
                            
                            // A sapling needs Mountain or GrassLand at row Y - 1; otherwise
                            // Success goes back to false and nothing is placed.
                            if (usedInventoryItem.Entity is TreeSapling)
                            {
                                if (tileUnderneath == null || (tileUnderneath.TileType != Blocks.Mountain &&
                                        tileUnderneath.TileType != Blocks.GrassLand))
                                {
                                    result.Success = false;
                                    return result;
                                }
                            }

                            // GrassLand at row Y - 1 is turned into Mountain, which removes the
                            // grass next to the new block.
                            if (tileUnderneath != null && tileUnderneath.TileType == Blocks.GrassLand)
                            {
                                RemoveTile(chunk, tileUnderneath);

                                chunk.AddTile(Blocks.Mountain, point.X, point.Y - 1);
                            }

                            // Placing a block on a built tile of the same type moves it between
                            // layers. A foreground tile is removed and recreated as background of
                            // its old type; a background tile is replaced by a foreground block.
                            // ItemReplaced is set instead of ItemPlaced.
                            if (tile != null && !tile.IsNatural && tile.CanCreateBackgroundTile && tile.TileType == usedInventoryItem.Entity.PlacedBlockType)
                            {
                                var oldBlockType = tile.TileType;
                                var isBackground = tile.IsBackground;
                                var hitSound = tile.HitSound;

                                if (tile != null && tile.TileType != Blocks.Void)
                                    RemoveTile(chunk, tile);

                                if (!isBackground)
                                {
                                    MC.Curr.Tutorial.CompleteStep(TutorialStepName.BuildInBackground);
                                    CreateBackgroundTile(chunk, tile, point.X, point.Y, true, oldBlockType);
                                }
                                else
                                    chunk.AddTile(usedInventoryItem.Entity.PlacedBlockType, point.X, point.Y);

                                if (!string.IsNullOrEmpty(hitSound))
                                    MC.Curr.PlaySound(hitSound, 0.7f);

                                result.ItemReplaced = true;
                            }
                            else
                            {

                                // Normal placement: whatever was there is removed, the new block
                                // is added, and background tiles are spread around it when the
                                // rules of CreateBackgroundTiles allow.
                                if (tile != null && tile.TileType != Blocks.Void)
                                    RemoveTile(chunk, tile);

                                var t = chunk.AddTile(usedInventoryItem.Entity.PlacedBlockType, point.X, point.Y);
                                CreateBackgroundTiles(chunk, t);

                                if (t != null)
                                    if (!string.IsNullOrEmpty(t.HitSound))
                                        MC.Curr.PlaySound(t.HitSound, MC.Curr.GetVolumeRelatedToPlayer(livingEntity.Node.Position));
                                result.ItemPlaced = true;
                            }

                            // Collisions and light are rebuilt after any placement attempt that
                            // reached this point, even when the tile did not change.
                            chunk.UpdateCollisions();
                            chunk.UpdateLightmap(false);
                            if (result.Success)
                                MC.Curr.Tutorial.CompleteStep(TutorialStepName.Build);
                        }
                }
            }

            return result;

        }




        /// <summary>
        /// Outcome of DoAction. Success means a tile was destroyed or a block placed. ItemPlaced
        /// and ItemReplaced tell a new placement from a layer swap, StopAction marks a target that
        /// cannot be hit, and AffectedTile is the target tile when the action was in range.
        /// </summary>
        public class ActionResult
        {
            public bool StopAction;
            public bool Success { get; set; }
            public bool ItemReplaced { get; set; }
            public Tile AffectedTile { get; set; }

            public bool ItemPlaced
            {
                get
                ;
                internal set;

            }

            public ActionResult()
            {
                Success = false;
                ItemReplaced = false;
                ItemPlaced = false;
            }
        }


        /// <summary>
        /// Marks the sprite free with Tag -1 and adds it to the pool. It does not detach or hide
        /// the sprite; GetSprite resets its visuals when it hands it out again.
        /// </summary>
        internal void PutSprite(CCSprite sprite)
        {
            
            sprite.Tag = -1;
            spriteCount--;
            ccSpritePool.Add(sprite);
        }

        /// <summary>
        /// World-generation step run only on the active chunks, like FillFluids and AddTreasures
        /// below.
        /// </summary>
        internal void AddUndergroundStuff()
        {
            foreach (var chunk in ActiveChunks)
                chunk.AddUndergroundStuff();
        }

        /// <summary>
        /// A failure while filling fluids is logged rather than stopping generation.
        /// </summary>
        internal void FillFluids()
        {
            try
            {
                foreach (var chunk in ActiveChunks)
                    chunk.FillFluids();
            }
            catch (Exception ex)
            {
                MC.Curr.LogException(ex);
            }
        }

        internal void AddTreasures()
        {
            foreach (var chunk in ActiveChunks)
                chunk.AddDungeonsWithTreasures();
        }

       

        /// <summary>
        /// Looks only at the up to four tiles in a cross around the point; a diagonal neighbour
        /// does not count. Water never counts, even when attachable.
        /// </summary>
        private bool IsThereSomeTileToAttach(int x, int y)
        {
            foreach (var t in GetSurroundingTiles(x, y))
                if (t.IsAttachable)
                    if ( t.TileType != Blocks.Water)
                        return true;

            return false;
        }

        /// <summary>
        /// Entities within GConst.AttackMaxRange pixels of the point are narrowed by tile distance.
        /// A unit is hit within one tile on both axes, and any other physics entity only on the
        /// exact tile. An enemy is hit by anything; a non-enemy only by a tool. With the point at
        /// (10, 5), a unit at (11, 4) is in reach, while a dropped item at (11, 5) is not.
        /// </summary>
        private void DoDamageToNearbyEnemies(UnitEntity livingEntity, Location actionPoint, InventoryItem usedItem)
        {
            var entities = GetEntitiesAt(actionPoint.X, actionPoint.Y, GConst.AttackMaxRange);

            foreach (var entity in entities)
            {
                if (entity != livingEntity)
                    if (entity is PhysicsEntity)
                    {
                        var difX = Math.Abs(actionPoint.X - entity.LocationX);
                        var difY = Math.Abs(actionPoint.Y - entity.LocationY);

                        int distance = (entity is UnitEntity) ? 1 : 0;
                        if (difX <= distance && difY <= distance)
                        {
                            var entityPhysics = entity as PhysicsEntity;

                            // The tool's Use runs once for each entity in reach, so one swing over
                            // two targets uses it twice.
                            if (usedItem != null && usedItem.Entity is Tool)
                                (usedItem.Entity as Tool).Use();

                            if (entity is Enemy || (usedItem != null && usedItem.Entity != null && usedItem.Entity.IsTool()))
                                entityPhysics.Hit(livingEntity);

                            // The attacker's punch animation starts for every entity in reach.
                            livingEntity.IsPunching = true;
                            livingEntity.AssignAnimation(0f);

                        }

                    }
            }
        }

        /// <summary>
        /// Paints a filled circle: every cell in the square of side 2 * size + 1 whose
        /// Tools.Distance from the centre is at most size. With replaceBlocks null every cell is
        /// set, creating tiles where needed; with a list, only existing tiles of a listed type are
        /// overwritten.
        /// </summary>
        internal void PaintWithBlockRound(int worldX, int worldY, int size, Blocks blockType, List<Blocks> replaceBlocks)
        {

            for (int i = worldX - size; i <= worldX + size; i++)
                for (int j = worldY - size; j <= worldY + size; j++)
                    if (Tools.Distance(i, j, worldX, worldY) <= size)
                    {
                        if (replaceBlocks == null)
                            MC.Curr.World.AddTileAt(i, j, blockType);
                        else
                        {
                            var t = MC.Curr.World.GetTileAt(i, j);
                            if (t != null)
                                if (replaceBlocks.Contains(t.TileType))
                                    MC.Curr.World.AddTileAt(i, j, blockType);
                        }
                    }

        }

        /// <summary>
        /// Same as PaintWithBlockRound without the distance filter, so the whole square is painted:
        /// size 2 covers 5 by 5, which is 25 cells.
        /// </summary>
        internal void PaintWithBlock(int worldX, int worldY, int size, Blocks blockType, List<Blocks> replaceBlocks)
        {
            for (int i = worldX - size; i <= worldX + size; i++)
                for (int j = worldY - size; j <= worldY + size; j++)
                    {
                        if (replaceBlocks == null)
                            MC.Curr.World.AddTileAt(i, j, blockType);
                        else
                        {
                            var t = MC.Curr.World.GetTileAt(i, j);
                            if (t != null)
                                if (replaceBlocks.Contains(t.TileType))
                                    MC.Curr.World.AddTileAt(i, j, blockType);
                        }
                    }

        }
        /// <summary>
        /// Gathers entities in the 3 by 3 blocks around the action point and around the tile at Y -
        /// 1, without duplicates. It picks the closest one within one tile horizontally and less
        /// than one tile vertically, by horizontal plus vertical pixel distance, and uses it by
        /// type. Afterwards, any ship closer than 100 pixels to the acting unit clears the unit's
        /// IsAttached flag.
        /// </summary>
        private void ActivateNearbyEntities(UnitEntity entity, Location actionPoint, InventoryItem usedTool)
        {
            var loc = new Location();
            loc.X = actionPoint.X;
            loc.Y = actionPoint.Y - 1;

            var foundEntities = new List<GameEntity>();
            foreach (var e in GetSurroundingEntitiesDiagonal(actionPoint))
                if (!foundEntities.Contains(e)) foundEntities.Add(e);

            foreach (var e in GetSurroundingEntitiesDiagonal(loc))
                if (!foundEntities.Contains(e)) foundEntities.Add(e);

            GameEntity closestEntity = null;
            float closestDistance = -1;

            foreach (var e in foundEntities)
            {
                // The tile coordinates are scaled to pixels so they can be compared with node
                // positions.
                var distanceX = Math.Abs(e.Node.Position.X - (actionPoint.X * Consts.TileSize));
                var distanceY = Math.Abs(e.Node.Position.Y - (actionPoint.Y * Consts.TileSize));
                var distanceTotal = distanceX + distanceY;

                if (distanceX <= Consts.TileSize && distanceY < Consts.TileSize)
                    if (closestEntity == null || distanceTotal < closestDistance)
                    {
                        closestDistance = distanceTotal;
                        closestEntity = e;
                    }
            }

            if (closestEntity != null)
            {
                if (closestEntity is Door)
                    (closestEntity as Door).Toggle();
                else if (closestEntity is Ladder)
                    entity.Climb(actionPoint);
                else if (closestEntity is Stove)
                {
                    (closestEntity as Stove).Use(entity);
                    // Using a stove can change the light it gives off, so the current chunk's
                    // light map is rebuilt.
                    CurrentChunk.UpdateLightmap(true);
                }
                else if (closestEntity is Chest)
                    (closestEntity as Chest).Use(entity);

                // Any activated entity plays the punch animation, even a type none of the branches
                // above handle.
                entity.IsPunching = true;
                entity.AssignAnimation(0f);


            }


            foreach (var eShip in Ships)
            {
                var dist = CCPoint.Distance(entity.Node.Position, eShip.Node.Position);

                if (dist < 100)
                {
                    entity.IsAttached = false;
                }
            }
        }





        /// <summary>
        /// Empties a tile. Attached entities and the damage overlay go first. A natural tile is
        /// handed to RemoveBackgroundTiles, which may leave a backdrop in its place, and a built
        /// tile becomes foreground Void. The chunk drops the tile only when it did not end up as
        /// background, or when force is set.
        /// </summary>
        public void RemoveTile(Chunk chunk, Tile tile, bool force = false)
        {
            try
            {
               
                tile.DetatchAllEntities();
                tile.RemoveDestroyingImage();

                if (tile.IsNatural)
                    RemoveBackgroundTiles(chunk, tile);
                else
                {
                    tile.Initialize(Blocks.Void);
                    tile.IsBackground = false;
                    tile.IsPassable = false;

                }

                if (tile.Node != null)
                    tile.Node.Visible = false;

                if (!tile.IsBackground || force)
                    chunk.RemoveTile(tile, force);

            }
            catch (Exception ex)
            {
                MC.Curr.LogException(ex);
            }
        }


        /// <summary>
        /// For a natural, passable tile that can create background, fills gaps between it and tiles
        /// of the same type two cells away along the axes. With the tile at (10, 5) and the same
        /// type at (12, 5), a background tile goes to (11, 5). When the tile three rows up at wY -
        /// 3 is passable or background, rows wY - 1 and wY - 2 above the tile are also filled.
        /// </summary>
        public void CreateBackgroundTiles(Chunk chunk, Tile tile)
        {
            if (tile != null && tile.CanCreateBackgroundTile && tile.IsNatural && tile.IsPassable)
            {
                var wX = tile.worldX;
                var wY = tile.worldY;
                // The radius-1 cross is taken out of the radius-2 cross, leaving only the four
                // cells exactly two away.
                var surr = GetSurroundingTiles(wX, wY, 2);
                foreach (var s in GetSurroundingTiles(wX, wY))
                    surr.Remove(s);

                foreach (var s in surr)
                {
                    if (tile.TileType == s.TileType)
                    {
                        if (s.worldX < wX && s.worldY == wY)
                            CreateBackgroundTile(chunk, tile, wX - 1, wY);
                        if (s.worldX > wX && s.worldY == wY)
                            CreateBackgroundTile(chunk, tile, wX + 1, wY);

                        if (s.worldY > wY && s.worldX == wX)
                            CreateBackgroundTile(chunk, tile, wX, wY + 1);
                        if (s.worldY < wY && s.worldX == wX)
                            CreateBackgroundTile(chunk, tile, wX, wY - 1);
                    }
                }


                var above = GetTileAt(wX, wY - 3);
                if (above != null)
                    if (above.IsPassable || above.IsBackground)
                    {
                        for (int i = wY - 1; i >= wY - 2; i--)
                            CreateBackgroundTile(chunk, tile, wX, i);
                    }
            }
        }

        /// <summary>
        /// Writes a background tile at (wX, wY) from the source tile's type, or from tileType when
        /// specifiedType is set. It writes when the target is marked ToRemove, is a foreground Void
        /// or Background tile, is the source tile itself, or is missing; a missing tile is first
        /// created as Void. Returns whether it wrote.
        /// </summary>
        public bool CreateBackgroundTile(Chunk chunk, Tile tile, int wX, int wY, bool specifiedType = false, Blocks tileType = Blocks.Background)
        {
            bool missing = false;
            bool write = false;
            var toUpdateTile = chunk.GetTileAt(wX, wY);
            if (toUpdateTile != null && (toUpdateTile.ToRemove || (!toUpdateTile.IsBackground && (toUpdateTile.TileType == Blocks.Void || toUpdateTile.TileType == Blocks.Background))))
                write = true;
            else if (toUpdateTile == tile)
                write = true;
            else if (toUpdateTile == null)
            {
                missing = true;
                write = true;
            }

            if (write)
            {

                if (missing)
                    toUpdateTile = chunk.AddTile(Blocks.Void, wX, wY);

                // A tile waiting for removal is brought back and shown again instead of being
                // replaced.
                if (toUpdateTile.ToRemove)
                {
                    toUpdateTile.ToRemove = false;
                    toUpdateTile.Node.Visible = true;
                }

                if (!specifiedType)
                    toUpdateTile.Initialize(tile.TileType);
                else
                    toUpdateTile.Initialize(tileType);

                toUpdateTile.IsBackground = true;
                toUpdateTile.IsPassable = false;
                
                chunk.MakeVoid(toUpdateTile.LocalX, toUpdateTile.LocalY);
            }
            return write;
        }


        /// <summary>
        /// When a natural passable tile is removed, same-type built background tiles around it are
        /// cleared if they have no similar neighbour besides this tile, or if the tile below them
        /// at Y + 1 is Void. The removed tile then either turns to Void or stays as a background
        /// tile of its own type, depending on its neighbours.
        /// </summary>
        private void RemoveBackgroundTiles(Chunk chunk, Tile tile)
        {
            if (tile.IsNatural && tile.IsPassable)
            {
                var wX = tile.worldX;
                var wY = tile.worldY;
                var surrounding = GetSurroundingTilesDiagonal(wX, wY);

                Tile belowTile = null;

                foreach (var t in surrounding)
                {
                    if (!t.IsNatural && t.IsBackground && (tile.TileType == t.TileType))
                    {
                        if (!t.HasSimilarNeighbour(false, tile))
                        {
                            t.Initialize(Blocks.Void);
                            t.IsBackground = false;
                            t.IsPassable = false;
                            t.DetatchAllEntities();
                        }
                        else
                        {
                            belowTile = chunk.GetTileAt(t.worldX, t.worldY + 1);
                            if (belowTile != null && belowTile.TileType == Blocks.Void)
                            {
                                t.Initialize(Blocks.Void);
                                t.IsBackground = false;
                                t.IsPassable = false;
                                t.DetatchAllEntities();
                            }
                        }
                    }
                }

                var hasNaturalNeighbour = tile.HasNaturalNeighbour();
                var hasSimilarNeighbour = tile.HasSimilarNeighbour();


                if (!tile.IsBackground)
                {
                    if (!tile.IsNatural && hasSimilarNeighbour)
                    {
                        belowTile = chunk.GetTileAt(tile.worldX, tile.worldY + 1);
                        var ll = chunk.GetTileAt(tile.worldX - 1, tile.worldY);
                        var rr = chunk.GetTileAt(tile.worldX + 1, tile.worldY);

                        if ((belowTile == null || (belowTile != null && belowTile.TileType == Blocks.Void && !belowTile.IsBackground)) &&
                            ll.TileType != tile.TileType && rr.TileType != tile.TileType)
                        {
                            tile.Initialize(Blocks.Void);
                            tile.IsBackground = false;
                            tile.IsPassable = false;
                        }
                        else
                            CreateBackgroundTile(chunk, tile, wX, wY);

                    }
                    else if (tile.IsNatural && hasNaturalNeighbour)
                    {
                        belowTile = chunk.GetTileAt(tile.worldX, tile.worldY + 1);
                        var ll = chunk.GetTileAt(tile.worldX - 1, tile.worldY);
                        var rr = chunk.GetTileAt(tile.worldX + 1, tile.worldY);
                        tile.IsBackground = false;
                        tile.IsPassable = false;



                        bool isL = ll != null && ll.IsPassable;
                        bool isR = rr != null && rr.IsPassable;
                        if ((!isL || !isR) && tile.worldY > 45 && belowTile != null && belowTile.TileType == Blocks.Void && !belowTile.IsBackground)
                        {
                            if (ll != null && ll.IsBackground && ll.TileType == tile.TileType)
                            {
                                ll.Initialize(Blocks.Void);
                                ll.IsBackground = false;
                                ll.IsPassable = false;
                            }
                            if (rr != null && rr.IsBackground && rr.TileType == tile.TileType)
                            {
                                rr.Initialize(Blocks.Void);
                                rr.IsBackground = false;
                                rr.IsPassable = false;
                            }

                            tile.Initialize(Blocks.Void);
                        }
                        else
                            CreateBackgroundTile(chunk, tile, wX, wY, true, tile.TileType);

                    }

                }
                else
                {
                    tile.Initialize(Blocks.Void);
                    tile.IsBackground = false;
                    tile.IsPassable = false;
                }
            }
        }
        public void CutTree(Chunk chunk, Tile tile)
        {
        }

        /// <summary>
        /// This walks from the leaf in the direction dirX, looking for a trunk within one tile. A
        /// leaf without one drops as a Leaf, or with a chance of 2 in 100 as a sapling, and the
        /// check then continues to the next leaf. When dirX is 0, only the leaf's own tile is
        /// looked at.
        /// </summary>
        public void CheckLeafLife(Tile tile, int dirX)
        {
            if (tile != null && tile.TileType == Blocks.Leafes)
            {
                var wX = tile.worldX;
                var wY = tile.worldY;
                bool trunkFound = false;


                // With dirX = 1 the loop checks wX and wX + 1 before the distance check ends it;
                // with dirX = -1 it checks wX and wX - 1.
                for (int x = wX; Math.Abs(wX - x) < 2; x += dirX)
                {
                    var t = MC.Curr.World.GetTileAt(x, wY);
                    if (t != null && t.TileType == Blocks.Trunk)
                    {
                        trunkFound = true;
                        break;
                    }
                    if (dirX == 0)
                        break;

                }

                if (!trunkFound)
                {
                    PhysicsEntity newLeafe = null;
                    if (CCRandom.GetRandomInt(0, 100) < GConst.SaplingProbability)
                        newLeafe = new TreeSapling();
                    else
                        newLeafe = new Leaf();

                    // The dropped leaf keeps the tile's burning state.
                    newLeafe.IsOnFire = tile.IsOnFire;
                    AddEntity(newLeafe, wX, wY);
                    newLeafe.Node.PositionX += CCRandom.GetRandomFloat(-16, 16);

                    var chunk = MC.Curr.World.GetChunkAt(wX);
                    RemoveTile(chunk, tile);


                    // The walk goes on to the next leaf only after this one has dropped, so it
                    // stops at the first leaf that finds a trunk or at a tile that is not a leaf.
                    if (dirX != 0)
                    {
                        var nextTile = MC.Curr.World.GetTileAt(wX + dirX, wY);
                        CheckLeafLife(nextTile, dirX);
                    }
                }

            }
        }

        /// <summary>
        /// Checks the 3 by 3 block around a leaf for a trunk. Without one, the leaf drops as a Leaf
        /// or a sapling and its tile is removed; with one, each neighbouring leaf tile is checked
        /// in the same way. The world x is built from the chunk index and the tile's local x.
        /// </summary>
        private void IsLeafStillAlive(Chunk chunk, Tile tile)
        {
            if (tile != null)
            {
                bool trunkFound = false;

                int wX = tile.LocalX + chunk.X * Consts.MapW;
                int wY = tile.LocalY;

                for (int x = wX - 1; x <= wX + 1; x++)
                {
                    for (int y = wY - 1; y <= wY + 1; y++)
                    {
                        var t = MC.Curr.World.GetTileAt(x, y);
                        if (t != null && t.TileType == Blocks.Trunk)
                        {
                            trunkFound = true;
                            // This break only ends the inner row loop; the outer loop still visits
                            // the remaining columns, and trunkFound stays true.
                            break;
                        }

                    }
                }

                if (!trunkFound)
                {
                    PhysicsEntity newLeafe = null;
                    if (CCRandom.GetRandomInt(0, 100) < GConst.SaplingProbability)
                        newLeafe = new TreeSapling();
                    else
                        newLeafe = new Leaf();

                    AddEntity(newLeafe, wX, wY);
                    newLeafe.Node.PositionX += CCRandom.GetRandomFloat(-16, 16);

                    var ch = MC.Curr.World.GetChunkAt(wX);

                    if (ch == null)
                    {
                        return;
                    }
                    RemoveTile(ch, tile);

                }
                else
                    for (int x = wX - 1; x <= wX + 1; x++)
                    {
                        for (int y = wY - 1; y <= wY + 1; y++)
                        {
                            if (x != wX || y != wY)
                            {
                                var t = MC.Curr.World.GetTileAt(x, y);
                                if (t != null && t.TileType == Blocks.Leafes)
                                    IsLeafStillAlive(chunk, t);
                            }
                        }
                    }
            }
        }

        /// <summary>
        /// Row-major index into a MapW by MapH array, with x made local to CurrentChunk: row 2,
        /// local column 3 gives 2 * MapW + 3. Results outside the array are clamped to the first or
        /// last index.
        /// </summary>
        private int GetMapIndexAt(int x, int y)
        {
            int localX = CurrentChunk.GetLocalX(x);
            int index = y * Consts.MapW + localX;
            if (index < 0)
                index = 0;
            else if (index > Consts.MapW * Consts.MapH - 1)
                index = Consts.MapW * Consts.MapH - 1;
            return index;
        }

        /// <summary>
        /// Cross-shaped neighbourhood without the centre: horizontal cells first, then vertical,
        /// and missing tiles are skipped. Radius 1 gives at most 4 tiles and radius 2 at most 8.
        /// </summary>
        public List<Tile> GetSurroundingTiles(int x, int y, int radius = 1)
        {
            var tiles = new List<Tile>();
            for (int i = x - radius; i <= x + radius; i++)
                if (i != x)
                {
                    var surr = GetTileAt(i, y);
                    if (surr != null)
                        tiles.Add(surr);
                }
            for (int j = y - radius; j <= y + radius; j++)
                if (j != y)
                {
                    var surr = GetTileAt(x, j);
                    if (surr != null)
                        tiles.Add(surr);
                }
            return tiles;
        }

        public List<Tile> GetLeftRightTiles(int x, int y)
        {
            List<Tile> tiles = new List<Tile>();
            var l = GetTileAt(x - 1, y);
            if (l != null)
                tiles.Add(l);

            var r = GetTileAt(x + 1, y);
            if (r != null)
                tiles.Add(r);

            return tiles;
        }

        /// <summary>
        /// Square neighbourhood, at most 8 tiles for radius 1 or 9 with the centre. With
        /// respectFOW, tiles whose cell in the current civilization's FogOfWar is 0 are left out,
        /// and the grid is indexed with world coordinates.
        /// </summary>
        public List<Tile> GetSurroundingTilesDiagonal(int x, int y, int radius = 1, bool includeCenter = false, bool respectFOW = false)
        {
            var tiles = new List<Tile>();

            for (int i = x - radius; i <= x + radius; i++)
                for (int j = y - radius; j <= y + radius; j++)
                    if (i != x || j != y || includeCenter)
                    {

                        var tile = GetTileAt(i, j);
                        if (tile != null)
                        {
                            bool addTile = true;
                            if (respectFOW && MC.Curr.World.CurrentCivTurn.FogOfWar[i, j] == 0)
                                addTile = false;
                            
                            if (addTile)
                                tiles.Add(tile);
                        }

                    }

            return tiles;
        }

        /// <summary>
        /// Only the ring on the edge of the square: radius 1 gives at most 8 tiles and radius 2 at
        /// most 16.
        /// </summary>
        public List<Tile> GetOuterTilesDiagonal(int x, int y, int radius = 1, bool respectFOW = false)
        {
            var tiles = new List<Tile>();

            for (int i = x - radius; i <= x + radius; i++)
                for (int j = y - radius; j <= y + radius; j++)
                    if (i == x - radius || i == x + radius || j == y - radius || j == y + radius)
                    {
                        var tile = GetTileAt(i, j);
                        if (tile != null)
                        {
                            bool addTile = true;
                            if (respectFOW && MC.Curr.World.CurrentCivTurn.FogOfWar[i, j] == 0)
                                addTile = false;

                            if (addTile)
                                tiles.Add(tile);
                        }

                    }

            return tiles;
        }

        /// <summary>
        /// Runs once. Candidates are every tile in a square of radius MapW / 2 around the map
        /// centre. They are ranked by city yield while terrain features count as improved, and the
        /// features are then switched back. Each civilization walks the ranked list from a shared
        /// index until a tile passes every test, so a later civilization starts where the earlier
        /// one stopped.
        /// </summary>
        public void SpawnCivs(float seconds)
        {
            if (!initialUnitSpawn)
            {
                var candidates = MC.Curr.World.GetSurroundingTilesDiagonal(Consts.MapW / 2, Consts.MapH / 2, Consts.MapW / 2, true, false);

                ToggleFeaturesImproved(candidates, true);

                // OrderBy sorts in ascending order and Reverse flips it, so the highest yield
                // comes first.
                candidates = candidates.OrderBy(t => t.YieldScoreForCity).Reverse().ToList();

                ToggleFeaturesImproved(candidates, false);

                var spawnedCivs = new List<Civilization>();

                int ind = 0;

                foreach (var civ in Civilizations)
                {
                    bool foundPlace = false;

                    while (!foundPlace)
                    {
                        Tile possibleTile = candidates[ind];
                        int tileLocalX = possibleTile.LocalX;
                        int tileLocalY = possibleTile.LocalY;

                        // A tile qualifies when it is coast or land, has no mountain and is
                        // passable. It must also win a 5 in 100 roll and be clear of earlier
                        // spawns; the roll makes lower-ranked tiles win now and then.
                        if (possibleTile != null)
                            if (possibleTile.TileType == Blocks.Coast || possibleTile.IsLand)
                                if (!possibleTile.HasMountain && possibleTile.IsPassable)

                                    if (CCRandom.GetRandomInt(0, 100) < 5)
                                        if (IsAtMinimalDistanceFromOtherCiv(spawnedCivs, possibleTile, 5))
                                        {
                                            Settler sSettler;
                                            Cog cog = null;
                                            if (possibleTile.IsLand)
                                            {
                                                var explorer = new Explorer();
                                                civ.AddUnit(explorer, possibleTile, true, false);
                                                sSettler = new Settler();
                                                civ.AddUnit(sSettler, possibleTile, true, false);

                                            }
                                            else  //is Coast
                                            {


                                                // On the coast, the settler starts carried on a cog
                                                // instead of next to an explorer.
                                                cog = new Cog();
                                                civ.AddUnit(cog, possibleTile, true, false);

                                                sSettler = new Settler();
                                                civ.AddUnit(sSettler, possibleTile, false);


                                                sSettler.CarryOn(cog);

                                            }






                                            civ.IsSpawned = true;
                                            civ.SpawnedTile = possibleTile;
                                            spawnedCivs.Add(civ);

                                            if (civ.PlayerType == PlayerType.Player)
                                            {
                                                // The cursor is moved with the tile's local
                                                // coordinates.
                                                MC.Curr.World.GameCursor.SetLoc(tileLocalX, tileLocalY);


                                                // The player selects the settler on land, or the cog
                                                // carrying it on the coast.
                                                if (sSettler.CarriedOn == null)
                                                    sSettler.Select();
                                                else
                                                    cog.Select();


                                                GameController.Scene.CenterCameraAroundCursor();


                                            }

                                            // break leaves the while loop without running ind++,
                                            // so the next civilization tries this same index
                                            // first.
                                            foundPlace = true;
                                            break;
                                        }

                        ind++;
                    }
                }

                initialUnitSpawn = true;

                MC.Curr.World.PlayerUI.UpdateMiniMap(MC.Curr.World.CurrentChunk);
            }
        }

        /// <summary>
        /// A tile is too close if both axes are within the minimum distance of another spawn, that
        /// is inside the box around it.
        /// </summary>
        private bool IsAtMinimalDistanceFromOtherCiv(List<Civilization> spawnedCivs, Tile tile, int minimalDistance)
        {
            // Both axes use local coordinates. With a spawn at (10, 10) and a minimum of 5, a tile
            // at (14, 12) is rejected, while (15, 12) is accepted because 5 is not below 5.
            foreach (var sp in spawnedCivs)
                if (Math.Abs(sp.SpawnedTile.LocalX - tile.LocalX) < minimalDistance && Math.Abs(sp.SpawnedTile.LocalY - tile.LocalY) < minimalDistance)
                    return false;

            return true;
        }

        /// <summary>
        /// Sets IsImproved on every terrain feature of the given tiles and lets each one update its
        /// state; SpawnCivs uses it around its yield ranking.
        /// </summary>
        private static void ToggleFeaturesImproved(List<Tile> candidates, bool isImproved)
        {
            foreach (var c in candidates)
            {
                foreach (var e in c.Entities)
                    if (e is TerrainFeature)
                    {
                        (e as TerrainFeature).IsImproved = isImproved;
                        (e as TerrainFeature).UpdateState();
                    }


            }
        }

        /// <summary>
        /// World-wide caps for animals, citizens and ships, set by CalculateMaxEntities and read by
        /// the spawn methods.
        /// </summary>
        private int MaxAnimalCount;
        private int MaxCitizenCount = 0;
        private int MaxShipsCount;
        private bool initialUnitSpawn;


        /// <summary>
        /// Only MaxCitizenCount starts again from 0, as the number of attached doors across all
        /// chunks. MaxAnimalCount gains MaxAnimalsPerChunk for each chunk, and MaxShipsCount gains
        /// 1 per chunk up to MaxShipsPerWorld; both add to their current values.
        /// </summary>
        private void CalculateMaxEntities()
        {
            MaxCitizenCount = 0;

            foreach (var chunk in chunks.Values.ToList())
            {
                MaxAnimalCount += GConst.MaxAnimalsPerChunk;

                MaxCitizenCount += chunk.Entities.Where(e => e is Door && e.IsAttached).Count();

                MaxShipsCount += 1;
                if (MaxShipsCount >= GConst.MaxShipsPerWorld)
                    MaxShipsCount = GConst.MaxShipsPerWorld;
            }
        }

        /// <summary>
        /// Scans each cell of the chunk while it has fewer enemies than the cap. A cell qualifies
        /// when its light is below EnemySpawnMaxLightValue and either above 1 or in a row up to 35,
        /// the chunk's light map has been computed at least once, an 8 in 100 roll passes, CanSpawn
        /// allows it, and the cells at y and y + 1 are missing or solid and not fluid. Zombie or
        /// Skeleton is chosen half and half, and the scan stops once the cap is reached.
        /// </summary>
        private void SpawnEnemies(Chunk chunk)
        {
            if (chunk.Enemies.Count < GConst.MaxEnemiesPerChunk)
                for (int x = 0; x < Consts.MapW; x++)
                    for (int y = 0; y < Consts.MapH; y++)
                    {
                        int index = y * Consts.MapW + x;
                        if (chunk.lightMap != null)
                            if (chunk.lightMap[index] != null)
                                if (chunk.lightMap[index].LightValue > 1 || y <= 35)
                                    if (chunk.lightMap[index].LightValue < GConst.EnemySpawnMaxLightValue)
                                        if (chunk.LightmapAtLeastOnceCalculated)
                                        {
                                            int xx = x + chunk.X * Consts.MapW;

                                            if (CCRandom.GetRandomInt(0, 100) < 8)
                                                if (CanSpawn(xx, y))
                                                {
                                                    var tileLower = MC.Curr.World.GetTileAt(xx, y);
                                                    if (tileLower == null || (tileLower != null && !tileLower.IsFluid && !tileLower.IsPassable))
                                                    {
                                                        var tile = MC.Curr.World.GetTileAt(xx, y + 1);

                                                        if (tile == null || (tile != null && !tile.IsFluid && !tile.IsPassable))
                                                        {
                                                            // continue skips only this cell when an enemy is
                                                            // already closer than EnemyMinimumSpawnDistance.
                                                            if (Enemies.Any(a => CCPoint.Distance(a.Node.Position, Location.GetLoc(xx, y)) < GConst.EnemyMinimumSpawnDistance)) continue;

                                                            if (CCRandom.GetRandomInt(0, 100) < 50)
                                                                SpawnEntity(typeof(Zombie), xx, y);
                                                            else
                                                                SpawnEntity(typeof(Skeleton), xx, y);


                                                            if (chunk.Enemies.Count >= GConst.MaxEnemiesPerChunk)
                                                                return;
                                                        }
                                                    }
                                                }
                                        }
                    }
        }

        /// <summary>
        /// Scans rows from 35 down the chunk. A cell that CanSpawn allows, that wins an 8 in 100
        /// roll and whose own tile is missing or not passable gets an animal unless another is
        /// already nearby. Water at y or y - 1 gives a Fish, which skips the land-creature check,
        /// and anything else gives a Chicken. The caps are checked after every cell.
        /// </summary>
        private void SpawnAnimals(Chunk chunk)
        {
            var allAnimals = Animals.ToList();
            var animals = chunk.Animals.ToList();

            for (int x = 0; x < Consts.MapW; x++)
                for (int y = 35; y < Consts.MapH; y++)
                {
                    var xx = x + chunk.X * Consts.MapW;

                    if (CCRandom.GetRandomInt(0, 100) < 8)
                        if (CanSpawn(xx, y))
                        {
                            //Is water
                            var tile = MC.Curr.World.GetTileAt(xx, y);

                            if (tile != null)
                                if (tile.IsPassable)
                                    continue;

                            var tileUnderneath = MC.Curr.World.GetTileAt(xx, y - 1);

                            bool isInWater = false;

                            if (tile != null && tile.TileType == Blocks.Water)
                                isInWater = true;
                            else if (tileUnderneath != null && tileUnderneath.TileType == Blocks.Water)
                                isInWater = true;


                            // The distance check reads the live Animals property, measured from
                            // row y - 1.
                            if (!Animals.Any(a => CCPoint.Distance(a.Node.Position, Location.GetLoc(xx, y - 1)) < GConst.AnimalMinimumSpawnDistance))
                            {
                                GameEntity entity = null;

                                if (isInWater)
                                    entity = SpawnEntity(typeof(Fish), xx, y, false);
                                else
                                    entity = SpawnEntity(typeof(Chicken), xx, y);

                                if (entity != null)
                                {
                                    allAnimals.Add(entity);
                                    animals.Add(entity);

                                }
                            }
                        }

                    if (animals.Count >= GConst.MaxAnimalsPerChunk || allAnimals.Count >= MaxAnimalCount)
                        return;
                }
        }

        /// <summary>
        /// A cell qualifies when the tiles from y - 1 up to y - 3 are all water; the range is cut
        /// off at row 0, so at y = 2 only rows 1 and 0 are checked. The Cog is placed at the
        /// column's terrain height rather than at y.
        /// </summary>
        private void SpawnShips(Chunk chunk)
        {
            var allShips = Ships.ToList();
            var ships = chunk.Ships.ToList();


            for (int x = 0; x < Consts.MapW; x++)
                for (int y = 35; y < Consts.MapH; y++)
                {
                    var xx = x + chunk.X * Consts.MapW;

                    if (CCRandom.GetRandomInt(0, 100) < 8)
                        if (CanSpawn(xx, y))
                        {
                            //Is Near Water
                            var tile = MC.Curr.World.GetTileAt(xx, y);

                            if (tile != null && tile.IsPassable)
                                continue;

                            bool isNearWater = true;

                            for (int i = y - 1; i >= System.Math.Max(y - 3, 0); i--)
                            {
                                var surface = MC.Curr.World.GetTileAt(xx, i);
                                if (surface == null || surface.TileType != Blocks.Water)
                                {
                                    isNearWater = false;
                                    break;
                                }

                            }


                            if (isNearWater)
                            {
                                var height = GetHeightAt(xx);

                                var entity = SpawnEntity(typeof(Cog), xx, height, false);
                                ships.Add(entity);
                                allShips.Add(entity);
                            }

                        }

                    if (ships.Count >= GConst.MaxShipsPerChunk || allShips.Count >= MaxShipsCount)
                        return;
                }
        }

        /// <summary>
        /// Refuses a land creature when water lies at y or y + 1. It builds the instance by
        /// reflection from the executing assembly's name and the type's full name, so the type must
        /// live in that assembly and have a public parameterless constructor. The instance is then
        /// added at (x, y).
        /// </summary>
        private GameEntity SpawnEntity(Type type, int x, int y, bool isLandCreature = true)
        {
            if (isLandCreature)
            {
                var tileLower = MC.Curr.World.GetTileAt(x, y);
                if (tileLower != null)
                    if (tileLower.TileType == Blocks.Water)
                        return null;

                var tile = MC.Curr.World.GetTileAt(x, y + 1);
                if (tile != null)
                    if (tile.TileType == Blocks.Water)
                        return null;
            }

            GameEntity instance = (GameEntity)Activator.CreateInstance(Assembly.GetExecutingAssembly().GetName().Name, type.ToString()).Unwrap();

            if (instance != null)
            {
                AddEntity(instance, x, y);
                return instance;
            }

            return null;
        }

        /// <summary>
        /// Places Settlers on cells that CanSpawn allows and that win an 8 in 100 roll. Cells with
        /// water at y or y + 1, or a passable tile at y + 1, are skipped, as are cells too close to
        /// an existing citizen. The chunk and world caps are checked after every cell.
        /// </summary>
        private void SpawnCitizens(Chunk chunk)
        {
            for (int x = 0; x < Consts.MapW; x++)
                for (int y = 35; y < Consts.MapH; y++)
                {
                    var xx = x + chunk.X * Consts.MapW;

                    if (CCRandom.GetRandomInt(0, 100) < 8)
                        if (CanSpawn(xx, y))
                        {
                            //Is water
                            var tileLower = MC.Curr.World.GetTileAt(xx, y);

                            if (tileLower != null)
                                if (tileLower.TileType == Blocks.Water)
                                    continue;


                            var tileUpper = MC.Curr.World.GetTileAt(xx, y + 1);

                            if (tileUpper != null)
                                if (tileUpper.TileType == Blocks.Water)
                                    continue;

                            if (tileUpper != null)
                                if (tileUpper.IsPassable)
                                    continue;

                            if (!Citizens.Any(a => CCPoint.Distance(a.Node.Position, Location.GetLoc(xx, y)) < GConst.CitizenMinimumSpawnDistance))
                            {
                                var c = new Settler();
                                AddEntity(c, xx, y);
                            }
                        }

                    if (chunk.Citizens.Count >= GConst.MaxCitizensPerChunk || Citizens.Count >= MaxCitizenCount)
                        return;
                }
        }

        /// <summary>
        /// Converts the tile to pixels and returns entities from the active chunks whose node lies
        /// closer than distance pixels, measured in a straight line.
        /// </summary>
        public List<GameEntity> GetEntitiesAt(int x, int y, float distance)
        {
            var entities = new List<GameEntity>();

            float xx = x * Consts.TileSize;
            float yy = y * Consts.TileSize;

            foreach (var ch in ActiveChunks)
            {
                var currEntities = GetEntitiesAt(xx, yy, distance, ch).ToList();
                if (currEntities != null)
                    entities.AddRange(currEntities);
            }

            return entities;
        }

        public List<GameEntity> GetLivingEntitiesAt(int x, int y, float distance)
        {
            var entities = GetEntitiesAt(x, y, distance);

            // Walks backwards so that removing an item does not move any item not yet visited.
            for (int i = entities.Count - 1; i >= 0; i--)
                if (!(entities[i] is UnitEntity))
                    entities.Remove(entities[i]);

            return entities;
        }

        private IEnumerable<GameEntity> GetEntitiesAt(float xx, float yy, float distance, Chunk chunk)
        {
            var entities = new List<GameEntity>();
            foreach (var e in chunk.Entities)
                if (CCPoint.Distance(new CCPoint(xx, yy), e.Node.Position) < distance)
                    entities.Add(e);

            return entities;
        }

        /// <summary>
        /// Collects the entities on the point's tile and its eight neighbours; a missing centre
        /// tile is skipped.
        /// </summary>
        public List<GameEntity> GetSurroundingEntitiesDiagonal(Location actionPoint)
        {
            var entities = new List<GameEntity>();
            var tiles = GetSurroundingTilesDiagonal(actionPoint.X, actionPoint.Y);
            var tileMid = GetTileAt(actionPoint.X, actionPoint.Y);
            tiles.Add(tileMid);

            foreach (var tile in tiles)
            {
                if (tile != null)
                {
                    var e = tile.Entities.ToList();
                    if (e != null)
                        entities.AddRange(e);
                }
            }

            return entities;
        }


        /// <summary>
        /// A cell can spawn only when it is more than MinTileDistanceSpawn tiles, measured in
        /// pixels, from the cursor, a chunk covers it, and that chunk says something can stand
        /// there.
        /// </summary>
        public bool CanSpawn(int x, int y)
        {
            if (CCPoint.Distance(GameCursor.Node.Position, new CCPoint(x * Consts.TileSize, y * Consts.TileSize)) > Consts.TileSize * GConst.MinTileDistanceSpawn)
            {
                var chunk = GetChunkAt(x);
                if (chunk != null)
                    return chunk.CanStandIn(x, y);                
            }

            return false;
        }




        /// <summary>
        /// Disposes Node first and then every stored chunk.
        /// </summary>
        public void Dispose()
        {
            Node.Dispose();

            for (int i = chunks.Values.Count - 1; i >= 0; i--)
            {
                var chunk = chunks.ElementAt(i).Value;
                chunk.Dispose();
            }
        }
    }
}
