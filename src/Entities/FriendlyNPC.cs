/*
 * Holds three separate pieces. The first is a unit that walks, digs and plays punch animations
 * toward a dig point. The second is a per-chunk collision set that turns solid or passable tiles
 * into tile-sized boxes and pushes physics entities out of them. The third is a sun sprite whose
 * position follows the world hour. MapCollisions.PopulateFrom has to run before
 * PerformCollisionAgainst, because it fills collisionsMap and collisions and trims each box to the
 * faces that can be hit. The collision rebuild and resolution methods catch exceptions rather than
 * throw them, so a failure leaves partial results instead of propagating.
 */
using CocosSharp;
using Fenvivel.ContentRuntime.Animations;
using Fenvivel.Utils;
using System;
using System.Collections.Generic;

namespace Fenvivel.Entities
{
    [Serializable]
    public class FriendlyNPC : UnitEntity
    {
        public bool IsAnimal;

        /// <summary>
        /// Every new NPC starts out holding a stone resource and is drawn at one and a half times
        /// node scale.
        /// </summary>
        public FriendlyNPC() : base()
        {
            CurrentHoldingItemInHand = new GameEntities.StoneResource();
            Node.Scale = 1.5f;
        }

        public bool IsDigging { get; set; }

        public GameEntity CurrentHoldingItemInHand { get; set; }

        /// <summary>
        /// Workers set this; no code reads it.
        /// </summary>
        public bool CanImproveTiles;

        /// <summary>
        /// Setup runs only when the base succeeds. List.Find yields null for a name missing from
        /// the animation file, so any of the four animation fields can end up null.
        /// </summary>
        public override bool Initialize()
        {
            if (base.Initialize())
            {
                // Clears any destination set before, so the unit starts with no walk target.
                Destination = null;
                LoadAnimations("Content/Animations/playeranimations.achx");
                walkLeftAnimation = animations.Find(item => item.Name == "WalkLeft");
                walkRightAnimation = animations.Find(item => item.Name == "WalkRight");
                punchLeftAnimation = animations.Find(item => item.Name == "PunchLeft");
                punchRightAnimation = animations.Find(item => item.Name == "PunchRight");
                return true;
            }
            return false;
        }

        /// <summary>
        /// The pathfinding timer grows by the frame's seconds before the base update runs. Any
        /// exception from these steps is logged, and the remaining steps of that frame are skipped
        /// instead of reaching the caller.
        /// </summary>
        public override void PerformActivity(float seconds)
        {
            try
            {
                timeSinceLastPathfinding += seconds;
                base.PerformActivity(seconds);
                AssignAnimation(seconds);
            }
            catch (Exception exception)
            {
                MC.Curr.LogException(exception);
            }
        }

        public override void AssignAnimation(float seconds)
        { 
            
            base.AssignAnimation(seconds);
        }

        /// <summary>
        /// Sets the dig flag and a looping punch animation facing the dig point. A point strictly
        /// left of the node's X uses the left punch, and an equal or greater X uses the right
        /// punch.
        /// </summary>
        internal void Dig(CCPoint digPoint)
        { 
            IsDigging = true;
            if (digPoint.X < Node.PositionX)
            {
                CurrentAnimation = punchLeftAnimation;
                IsLoopingAnimation = true;
            }
            else
            {
                CurrentAnimation = 
                    punchRightAnimation;
                IsLoopingAnimation = true;
            }
        }

        /// <summary>
        /// Distance is measured in 32-unit steps and must be below 1.5, which means under 48 units
        /// from the node position. Example: a point 40 units away gives 1.25 and can be dug; one 48
        /// away gives exactly 1.5 and cannot.
        /// </summary>
        internal bool CanDig(CCPoint digPoint)
        {
            return CCPoint.Distance(digPoint, Node.Position) / 32f < 1.5f;
        }
    }

    /// <summary>
    /// Builds one box per qualifying tile of a chunk, stores the boxes in a list and in a flat
    /// cell-indexed array, and resolves entity overlaps against them. The array gives direct
    /// neighbour lookups through GetIndex, while the list keeps only boxes whose Directions ended
    /// up other than Stationary.
    /// </summary>
    [Serializable]
    public class MapCollisions:IDisposable
    { 
        /// <summary>
        /// Not serialized, so after deserialization node is null and the Node getter builds a fresh
        /// empty one on first use.
        /// </summary>
        [NonSerializedAttribute]
        private CCNode node;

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
        /// Used to find the world tile for each cell and each box's local column. When it is null,
        /// CalculateReposition leaves every box's Directions untouched.
        /// </summary>
        public Chunk Chunk;

        /// <summary>
        /// Returns true when at most 95 percent of the sampled cells have no collision. That check
        /// sits in finally, so it runs even after an exception, and after the early return that
        /// comes before collisionsMap is allocated: a missing map counts every sampled cell empty.
        /// </summary>
        public bool PopulateFrom(Chunk chunk)
        {
            bool anyCollisionsUpdated = false;
            try
            {
                if (chunk.Map == null)
                    return false;
                // Drops the old child nodes before the rebuild. The list and array below are
                // replaced with new ones, not cleared.
                Node.RemoveAllChildren(false);

                collisions = new List<Collision>();

                // One slot per tile in GetIndex order, null where no box exists.
                collisionsMap = new Collision[World.Columns * World.Rows];
                Tile tile = null;

                for (var i = 0; i < World.Columns; i++)
                {
                    for (var j = 0; j < World.Rows; j++)
                    {
                        var mapIndex = GetIndex(i, j);
                        // A cell qualifies when its solid-void flag is set or its block byte is
                        // non-zero. It then gets a box only if a world tile is found for it and
                        // that tile is passable or the cell is solid-void.
                        if (chunk.solidVoidMap[i, j] || chunk.Map[mapIndex] != 0)
                        {
                            tile = MC.Curr.World.GetTileAt(Chunk.GetWorldX(i), j);
                            if (tile != null
                                && (tile.IsPassable || chunk.solidVoidMap[i, j]))
                            {
                                //generate collision auto
                                var width = World.TileSize;
                                var height = World.TileSize;

                                // The box is centered on the tile's world position plus the chunk
                                // node's offset, so left and bottom sit half a tile back. Example
                                // with a TileSize of 32, world column 3, row 2 and a node at
                                // (0,0): the center is (96,64) and the box runs from (80,48), 32
                                // wide and 32 high.
                                var centerX = chunk.GetWorldX(i) * World.TileSize + chunk.Node.PositionX;
                                var centerY = j * World.TileSize + chunk.Node.PositionY;

                                float left = centerX - width / 2;
                                float bottom = centerY - height / 2;

                                var col = new Collision()
                                {
                                    Left = left,
                                    Bottom = bottom,
                                    Width = width,
                                    Height = height,
                                    locX = tile.worldX,
                                    locY = j,
                                    mapIndex = GetIndex(i, j)
                                };
                                collisions.Add(col);
                                collisionsMap[col.mapIndex] = col;
                            }
                        }
                    }
                }

                // Directions are set only after every box is in collisionsMap, because each box's
                // open faces depend on its neighbours.
                for (int i = 0; i < collisions.Count; i++)
                {
                    var collision = collisions[i];
                    CalculateReposition(ref collision);
                }
                if (collisions != null)
                {
                    // Walks backwards so that RemoveAt doesn't shift entries that are still to be
                    // checked.
                    for (int i = collisions.Count - 1; i > -1; i--)
                    {
                        if (collisions[i] != null&& collisions[i].Directions == Directions.Stationary)
                            collisions.RemoveAt(i);
                    }
                }

            }
            catch (Exception exception)
            {
                MC.Curr.LogException(exception);
            }
            finally
            {
                // Samples one cell per column along a diagonal: column i checks row i+1 while that
                // row exists, so total is the smaller of Columns and Rows-1. With 0 samples, 0/0f
                // is NaN, the comparison below is false and the flag stays false.
                var lastTile = 0;
                int total = 0;
                int empty = 0;
                for (var i = 0; i < World.Columns; i++)
                {
                    lastTile++;

                    if (lastTile < World.Rows)
                    {
                        total++;

                        //generate auto collision.
                        var mapIndex = GetIndex(i, lastTile);
                        if (collisionsMap?[mapIndex] == null)
                            empty++;
                    }
                }

                // Example: 20 samples with 19 empty give 95 percent, which still counts as
                // updated; 20 of 20 empty give 100 percent, which does not.
                if ((empty / (float)total) * 100f <= 95)
                    anyCollisionsUpdated = true;
            }

            // On the early return above, the value false is fixed before finally runs, so setting
            // the flag there does not change that result.
            return anyCollisionsUpdated;
        }

        /// <summary>
        /// Row-major flat index; x and y are not range-checked here. Example with 32 columns: (3,2)
        /// gives 2*32+3 = 67.
        /// </summary>
        public int GetIndex(int x, int y)
        {
            return World.Columns * y + x;
        }

        public Collision[] collisionsMap;
        public List<Collision> collisions;


        /// <summary>
        /// Starts from 15 and subtracts a face's Directions value for each neighbouring box found
        /// on that side, so a face stays collidable only when no box sits next to it. The top
        /// neighbour is never checked. Boxes in local columns 0 and 31 skip the left and right
        /// checks, which keeps those faces open at the chunk edge.
        /// </summary>
        void CalculateReposition(ref Collision col)
        {
            try
            {
                if (Chunk == null || col == null)
                    return;
                var localx = Chunk.GetLocalX(col.locX);
                bool sideCol = localx == 0 || localx == 31;

                int dirAccum = 15;

                if (!sideCol)
                    if (HasCollisionAt(col, Direction.Left))
                        dirAccum -= (int)(Directions.Left);
                if (!sideCol)
                    if (HasCollisionAt(col, Direction.Right))
                        dirAccum -= (int)(Directions.Right);
                if (HasCollisionAt(col, Direction.Bottom))
                    dirAccum -= (int)Directions.Down;
                col.Directions = (Directions)dirAccum;
            }
            catch (Exception exception)
            {
                MC.Curr.LogException(exception);
            }
        }

        
        /// <summary>
        /// Binary search over collisions by Left for the index of the first box whose Left is
        /// greater than value. It relies on the list being ordered by Left, which the
        /// column-by-column fill in PopulateFrom gives. An empty list gives 0, and so do running
        /// out of the 11 iterations and any exception. Example with Lefts 0, 32, 64 and value 40:
        /// mid 1 has Left 32, below 40, so l becomes 1. Then r-l is 1; index 2 (Left 64) is not
        /// &lt;= 40, index 1 (Left 32) is, so the result is 2.
        /// </summary>
        int GetFirstAfter(float value)
        {
            try
            {
                //binary search
                    int l = 0;
                    int r = collisions.Count;
                    if (l == r)
                        return l;
                    r--;
                    int mid = 0;
                    int loopProtection = 0; 
                    do
                    {
                        mid = (l + r) >> 1;
                        if (r - l >= 0 && r - l < 2)
                        {
                            if (r >= 0 && r < collisions.Count && collisions[r].Left <= value)
                                return r + 1;
                            if (l >= 0 && l < collisions.Count && collisions[l].Left <= value)
                                return l+1;
                            if (l >= 0 && l < collisions.Count && collisions[l].Left > value)
                                return l;
                        } 

                        if (mid < collisions.Count && collisions[mid].Left >= value)
                            r = mid;
                        else if (mid < collisions.Count && collisions[mid].Left < value)
                            l = mid;

                        loopProtection++;
                    } while (loopProtection <= 10);
            }
            catch (Exception)
            {
            }

            return 0;
        }

        /// <summary>
        /// Moves the flat index one row down or up for Bottom and Top, and one cell for Left and
        /// Right. An unmatched direction leaves the index unchanged and returns false, as does any
        /// index outside the array.
        /// </summary>
        private bool HasCollisionAt(Collision c, Direction dir)
        {
            var currentPos = c.mapIndex;
            switch (dir)
            {
                case Direction.Bottom:
                    currentPos -= World.Columns;
                    break;
                case Direction.Left:
                    currentPos--;
                    break;
                case Direction.Right:
                    currentPos++;
                    break;
                case Direction.Top:
                    currentPos += World.Columns;
                    break;
            }

            if (currentPos == c.mapIndex || currentPos < 0 || currentPos > collisionsMap.Length)
                return false;

            if (currentPos < collisionsMap.Length && collisionsMap[currentPos] != null)
                return true;

            return false;
        }

        /// <summary>
        /// Snaps both bounds to 32-unit columns by integer division, which truncates toward zero,
        /// before searching. The left bound then goes half a column further left and the right
        /// bound a full column further right. Example: leftX 70 and rightX 70 give 48 and 96.
        /// </summary>
        private void GetIndicesBetween(float leftX, float rightX, out int leftIndex, out int rightIndex)
        { 
            float left = (32 * ((int)leftX / 32)) - 16;
            float right = (32 * ((int)rightX / 32)) + 32;

            try
            {
                leftIndex = GetFirstAfter(left);
                rightIndex = GetFirstAfter(right);
            }
            catch{ leftIndex = 0; rightIndex = 0; }
        }

        /// <summary>
        /// Resolves against the nearest boxes one at a time. After each push the bounding box is
        /// read again, so later boxes test the moved position. IsOnGround is reset to false first
        /// and is not set back to true here. Any exception makes the call report a change.
        /// </summary>
        public bool PerformCollisionAgainst(PhysicsEntity entity)
        {
            bool anyChanges = false;
            try
            {
                entity.IsOnGround = false;

                CCRect rect = entity.BoundingBoxWorld;

                foreach (var collision in entity.GetClosestCollisions(entity.CurrentChunk))
                {
                    CCVector2 separatingVector = GetSeparatingVector(rect, collision, entity);

                    if (separatingVector != CCVector2.Zero)
                    {
                        entity.Node.PositionX += separatingVector.X;
                        entity.Node.PositionY += separatingVector.Y;
                        rect = entity.BoundingBoxWorld;
                        anyChanges = true;
                    }

                }
            }
            catch (Exception )
            {
                anyChanges = true;
            }
            return anyChanges;
        }

        /// <summary>
        /// Returns zero unless the rectangle overlaps the box. A face counts only if the box's
        /// Directions keep it and the entity's center is on that side, or on the other side while
        /// moving toward it. Among the counted faces the smallest positive overlap wins, and the
        /// vector moves along that one axis only. Example: a right edge at 100 against Left 90
        /// gives -10 in X; if the top face also counts with an overlap of 4, the result becomes +4
        /// in Y.
        /// </summary>
        CCVector2 GetSeparatingVector(CCRect rect, Collision collision, PhysicsEntity entity)
        {
            CCVector2 separatingVector = CCVector2.Zero;
            try
            {
                if (Intersects(rect, collision))
                {
                    //Initialize the X and Y values to positive infinity. The value with the lowest absolute value will be used
                    //as the value for the shortest separating vector
                    float currentMinSeparatingValue = float.PositiveInfinity;

                    //Find the centers of the rectangles. These will be used to determine the position
                    //of the rectangle relative to its enemy
                    float rectCenterX = rect.Center.X;
                    float rectCenterY = rect.Center.Y;

                    float collisionCenterX = collision.Left + collision.Width / 2f;
                    float collisionCenterY = collision.Bottom + collision.Width / 2f;

                    bool collidesLeft, collidesRight, collidesTop, collidesBottom;


                    collidesLeft = (((collision.Directions & Directions.Left) == Directions.Left) && (rectCenterX < collisionCenterX || ((rectCenterX > collisionCenterX) && entity.VelocityX > 0)));
                    collidesRight = (((collision.Directions & Directions.Right) == Directions.Right) && (rectCenterX > collisionCenterX || ((rectCenterX < collisionCenterX) && entity.VelocityX < 0)));
                    collidesBottom = (((collision.Directions & Directions.Down) == Directions.Down) && (rectCenterY < collisionCenterY || ((rectCenterY > collisionCenterY) && entity.VelocityY > 0)));
                    collidesTop = (((collision.Directions & Directions.Up) == Directions.Up) && (rectCenterY > collisionCenterY || ((rectCenterY < collisionCenterY) && entity.VelocityY < 0)));

                    // Collided is set here but not cleared. It is raised when the centers are
                    // within one tile vertically and the flag for the side the entity faces is
                    // false (collidesRight when facing right, collidesLeft when facing left).
                    if (Math.Abs(rectCenterY - collisionCenterY) < World.TileSize)
                    {
                        if (entity.CurrentFacingDir == Direction.Right && collidesRight == false ||
                            entity.CurrentFacingDir == Direction.Left && collidesLeft == false)
                            entity.Collided = true;
                    }

                    //Start separating along the X axis
                    if (collidesLeft)
                    {
                        // The first candidate has no minimum to beat, because
                        // currentMinSeparatingValue is still infinity.
                        float diff = rect.UpperRight.X - collision.Left;
                        if (diff > 0)
                        {
                            currentMinSeparatingValue = diff;
                            separatingVector.X = -currentMinSeparatingValue;
                            separatingVector.Y = 0;
                        }
                    }

                    //Check for a separation along the negative X axis
                    if (collidesRight)
                    {
                        float diff = collision.Left + collision.Width - rect.LowerLeft.X;
                        if (diff > 0 && diff < currentMinSeparatingValue)
                        {
                            currentMinSeparatingValue = diff;
                            separatingVector.X = currentMinSeparatingValue;
                            separatingVector.Y = 0;
                        }
                    }

                    //Check for a separation along the positive Y axis
                    if (collidesTop)
                    {
                        float diff = collision.Bottom + collision.Height - rect.Origin.Y;
                        if (diff > 0 && diff < currentMinSeparatingValue)
                        {
                            currentMinSeparatingValue = diff;
                            separatingVector.X = 0;
                            separatingVector.Y = currentMinSeparatingValue;
                        }
                    }

                    //Check for a separation along the negative Y axis
                    if (collidesBottom)
                    {
                        float diff = rect.UpperRight.Y - collision.Bottom;
                        if (diff > 0 && diff < currentMinSeparatingValue)
                        {
                            currentMinSeparatingValue = diff;
                            separatingVector.X = 0;
                            separatingVector.Y = -currentMinSeparatingValue;
                        }
                    }

                }
            }
            catch (Exception exception)
            {
                MC.Curr.LogException(exception);
            }

            return separatingVector;
        }

        /// <summary>
        /// Uses strict comparisons, so edges that only touch don't count: a rect whose right edge
        /// is at 90, against a box with Left 90, gives false.
        /// </summary>
        private bool Intersects(CCRect first, Collision second)
        {
            if (second == null)
                return false;

            return first.UpperRight.X > second.Left &&
                    first.LowerLeft.X < second.Left + second.Width &&
                    first.UpperRight.Y > second.Bottom &&
                    first.LowerLeft.Y < second.Bottom + second.Height;
        }

        #region IDisposable Support
        private bool disposedValue = false; // To detect redundant calls

        /// <summary>
        /// Clears every cell through GetIndex, so collisionsMap must still match the World
        /// dimensions it was built with. A map never populated has nothing to clear.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                // With collisions null nothing is cleared, yet disposedValue is still set, so
                // later calls do nothing either.
                if (disposing && collisions != null)
                {
                    foreach (var item in collisions)
                        item.Dispose();
                    collisions = null;
                    for (int i = 0; i < World.Columns; i++)
                    {
                        for (int j = 0; j < World.Rows; j++)
                        {
                            var mapIndex = GetIndex(i, j);
                            collisionsMap[mapIndex] = null;
                        }
                    }
                }

                disposedValue = true;
            }
        }


        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
        }
        #endregion
    }

    /// <summary>
    /// Sprite node placed on an arc according to the world hour; SunColor is applied to the sprite
    /// on each Update.
    /// </summary>
    public class Sun
    {
        [NonSerializedAttribute]
        private CCNode node;

        public CCNode Node
        {
            get
            {
                if (node == null)
                    node = new CCNode();
                return node;
            }
        }

        public CCColor3B SunColor;

        [NonSerializedAttribute]
        private CCSprite Sprite;

        /// <summary>
        /// Looks up the sun.png frame on the shared sprite sheet and adds its sprite at z-order
        /// 999999. List.Find gives null when no frame has that file name.
        /// </summary>
        public Sun()
        {
            var frame = GameController.SpriteSheet.Frames.Find(item => item.TextureFilename == "sun.png");
            Sprite = new CCSprite(frame);
            Sprite.BlendFunc = CCBlendFunc.AlphaBlend;
            Node.AddChild(Sprite, 999999);
        }

        public void Update()
        {
            var radius = 180;
            // The angle runs from about π at hour 6 down to 0 at hour 21, with 3.14 used for π.
            // Traced with radius 180: hour 6 gives x 120, y 90 (node Y 140); hour 13.5 gives about
            // x 300, y 270; hour 21 gives x 480, y 90. Hours outside 6 to 21 keep turning and go
            // below the center line.
            double ang = (((-1 * (MC.Curr.World.TimeHour - 6))) / 15f) * 3.14 + 3.14;
            // The int casts truncate toward zero, so the position moves in whole units.
            float x =  (int)(300 + radius * System.Math.Cos(ang));
            float y =  (int)(90 + radius * System.Math.Sin(ang));
            Node.PositionX = x;
            Node.PositionY = y + 50;

            Sprite.Color = SunColor;
        }

    }
 
}
