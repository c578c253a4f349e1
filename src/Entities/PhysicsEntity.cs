/*
 * Gives a game entity collision response, movement under velocity and acceleration, and cached
 * checks for ladders, lava and water. On each PerformActivity, DetectCollision lets the current
 * chunk's collisions push the node out, measures that push as a reposition vector, and hands it to
 * ReactToCollision. ApplyPhysicsMovement then moves the node and updates velocity. Several checks
 * are throttled by counters, and their results are kept in fields between refreshes. Particles
 * stop simulating after fifteen collision passes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using CocosSharp;
using Microsoft.Xna.Framework.Graphics;

using Fenvivel.Utils;
using Fenvivel;
using Fenvivel.Entities.GameEntities;
using Fenvivel.Shared.Entities;
using System.Xml.Serialization;

namespace Fenvivel.Entities
{
	[Serializable]
	public class PhysicsEntity : GameEntity
	{
		private int collisionsFrameskip = 9;

		public PhysicsEntity(String texture) : base(texture) => ApplyPhysics = true;

		public PhysicsEntity() => ApplyPhysics = true;

		public Direction CurrentFacingDir { get; set; }

		public Location PreviousLocation;

		public float VelocityX;

		public float VelocityY;

		public float ImpactVelocityX;

		public float ImpactVelocityY;

		public float AccelerationX;

		public float AccelerationY;

		public bool Collided { get; set; }

		public Direction ClimbingDirection;

        public bool IsJumping { get; set; }

        public bool IsOnGround { get; set; }

        public bool IsClimbing { get; set; }

		public virtual float HeadPositionY
		{
			get
			{
				if (Node != null)
				{
					return Node.Position.Y;
				}

				return 0;
			}
		}

		/// <summary>
		/// Cached result of GetClosestCollisions, reused between rescans.
		/// </summary>
		protected List<Collision> closestCollisions;

		/// <summary>
		/// Starts above the threshold of 16. After a scan it resets to 0, so the next 16 calls
		/// (counter 1 to 16) return the cached list and the 17th rescans.
		/// </summary>
		protected int closestCollisionsFrameskip = 17;

		/// <summary>
		/// Counts collision passes where the chunk reported a hit. Only particles read it.
		/// </summary>
		private int collisionsDetectedCounter;

		/// <summary>
		/// Starts at 9, so the first call reaches 10, passes the "&gt; 8" test and scans at once.
		/// After that, every ninth call scans.
		/// </summary>
		private int checkIsInLavaFrameskip = 9;

		private int checkIsInWaterFrameskip = 9;

		private float standingOnLadderTimer;

		public override void PerformActivity(float seconds)
		{
			base.PerformActivity(seconds);

			// Collision runs before movement, so this frame's push-out and velocity correction
			// apply before position is integrated.
			if (ApplyPhysics && MC.Curr.World.CurrentChunk.ChunkLoaded && !IsAttached)
			{
				if (this is global::Fenvivel.Shared.Entities.Particle)
				{
					// Particles are capped at 15 collisions and then freeze in place without
					// further physics.
					if (collisionsDetectedCounter >= 15)
					{
						return;
					} 

					DetectCollision(seconds);
					ApplyPhysicsMovement(seconds);
				} 
				else
				{
					DetectCollision(seconds);
					ApplyPhysicsMovement(seconds);
				}
			}
		}

	    /// <summary>
	    /// Collects non-null collisions in a square of tiles around the entity in the chunk under
	    /// LocationX. Between rescans it returns the same cached list and ignores the argument.
	    /// </summary>
	    public virtual List<Collision> GetClosestCollisions(Chunk Chunk)
	    {
	        closestCollisionsFrameskip++;
	        if (closestCollisions == null || closestCollisionsFrameskip > 16)
	        {
	            if (closestCollisions == null) closestCollisions = new List<Collision>();

	            Chunk ChunkToScanFor = MC.Curr.World.GetChunkAt(LocationX);
	            // If the caller passed no chunk or the wrong one, the method recurses with the
	            // chunk found under LocationX. If no chunk is found there, it returns a fresh
	            // empty list and the cache is left as it was.
	            if (Chunk == null || (ChunkToScanFor != null && ChunkToScanFor.X != Chunk.X))
	            {
	                if (ChunkToScanFor != null) return GetClosestCollisions(ChunkToScanFor);

	                return new List<Collision>();
	            }

	            var locX = Chunk.GetLocalX(LocationX);
	            // A range of 3 scans 7x7 = 49 cells; particles use 1, which gives 3x3 = 9.
	            var range = 3;
	            if (this is global::Fenvivel.Shared.Entities.Particle) range = 1;
	            var xMin = locX - range;
	            var xMax = locX + range;
	            var yMin = LocationY - range;
	            var yMax = LocationY + range;

	            // A new list replaces the cache, so any list a caller already holds stays as it
	            // was.
	            closestCollisions = new List<Collision>();
	            for (int pX = xMin; pX <= xMax; pX++)
	            {
	                for (int pY = yMin; pY <= yMax; pY++)
	                {
	                    var colAtPos = Chunk.GetCollisionAt(pX, pY, Chunk);
	                    if (colAtPos != null)
	                        closestCollisions.Add(colAtPos);
	                }
	            }
	            // The counter is reset only when the scan was triggered by the count, not when it
	            // was triggered by a null cache.
	            if (closestCollisionsFrameskip > 16) closestCollisionsFrameskip = 0;
	        }

	        return closestCollisions;
	    }

		private void DetectCollision(float seconds)
		{
            if (ApplyPhysics && MC.Curr.World != null)
            {
                // The node's position is saved so the push applied by PerformCollisionAgainst can
                // be measured afterwards.
                var positionBefore = Node.Position;
                var reposition = CCPoint.Zero;
                if (MC.Curr.World.CurrentChunk.Collisions.PerformCollisionAgainst(this))
                {
                    collisionsDetectedCounter++;
                    ImpactVelocityX = VelocityX;
                    ImpactVelocityY = VelocityY;

                    // Example: the node at (100,50) is pushed to (100,52), giving a reposition of
                    // (0,2), which marks the entity as on ground.
                    reposition = Node.Position - positionBefore;
                }

                // This runs even without a hit, and a zero vector then clears IsOnGround.
                ReactToCollision(reposition);
			}
		}

		protected void ApplyPhysicsMovement(float seconds)
		{
			PreviousLocation = new Location(Node.Position);
			// Uses the constant-acceleration step s = v·t + a·t²/2. With v=10, a=-20 and t=0.1,
			// the node moves 1 - 0.1 = 0.9 and v becomes 8.
			var halfSecondsSquared = seconds * seconds / 2;
			Node.PositionX += (VelocityX * seconds) + (AccelerationX * halfSecondsSquared);
			Node.PositionY += (VelocityY * seconds) + (AccelerationY * halfSecondsSquared);

			VelocityX = VelocityX + AccelerationX * seconds;
			VelocityY = VelocityY + AccelerationY * seconds;
		}

        /// <summary>
        /// Scans columns x-1 to x+1 at row y from left to right and returns the first Ladder among
        /// each tile's entities, or null.
        /// </summary>
        protected Ladder ReturnLadder(int x, int y)
	    {
            for (int l = x - 1; l <= x + 1; l++)
            {
                Tile tile = MC.Curr.World.GetTileAt(l, y);
                if (tile != null)
                {
                    var ladder = tile.Entities.FirstOrDefault(e => e is Ladder) as Ladder;
                    if (ladder != null) return ladder;
                }
            }

            return null;
        }

        public bool IsOnLadder(CCPoint position)
		{
			// Searches the rows from one below to one above the entity's own tile, but measures
			// distance from the given position.
			for (int i = LocationY + 1; i >= LocationY - 1; i--)
			{
			    var ladder = ReturnLadder(LocationX, i);
			    if (ladder != null)
			    {
			        float distanceX = Math.Abs(position.X - ladder.Node.Position.X);
			        float distanceY = Math.Abs(position.Y - ladder.Node.Position.Y);
			        // Accepts a ladder within 16 horizontally and 48 vertically, or within 32 on
			        // both axes. For example, dx 20 with dy 30 passes, while dx 20 with dy 40
			        // fails.
			        if (distanceY <= 48f && ((distanceY <= 48f && distanceX <= 16f) || (distanceY <= 32f && distanceX <= 32f)))
                        return true;
			    }
			}

			return false;
		}

		private bool applyLavaForce;

		public bool CheckIsInLava()
		{
			checkIsInLavaFrameskip++;

			if (checkIsInLavaFrameskip > 8)
			{
				checkIsInLavaFrameskip = 0;
				var isFullyCoveredByLava = false;
				var locationY = HeadPositionY;

				var isTopTileFilled = false;
                var isLowerTileFilled = false;

                var middleTile = MC.Curr.World.GetTileAt(LocationX, LocationY);
				// The entity's own tile counts only when it is more than a third full of lava.
				if (middleTile != null && middleTile.TileType == Blocks.Lava && middleTile.FilledState > 0.33f)
				{
					isTopTileFilled = true;
				}

                var lowerTile = MC.Curr.World.GetTileAt(LocationX, LocationY + 1);
                if (lowerTile != null && lowerTile.TileType == Blocks.Lava)
				{
				    if (lowerTile.FilledState == 1f)
                        isLowerTileFilled = true;
                    else
				    {
				        // Estimates the liquid surface of a partly filled tile 32 units tall. With
				        // PositionY 200 and FilledState 0.5, the surface is 184; a head at 190
				        // gives diff 6, under 32·0.5·0.5 = 8, so the tile counts as filled.
				        var tolerance = (lowerTile.PositionY - (32f * (1 - lowerTile.FilledState)));
				        var diff = locationY - tolerance;
				        if (diff < 0 || Math.Abs(diff) < 32 * lowerTile.FilledState * 0.5)
				        {
				            isLowerTileFilled = true;
				        }
				    }
				}

				if (isTopTileFilled & isLowerTileFilled)
					IsFullyInLava = true;
				else
					IsFullyInLava = false;

				// Any lava contact sets IsOnFire, and nothing in this method clears it.
				if (isTopTileFilled | isLowerTileFilled)
				{
					IsInLava = true;
					IsOnFire = true;
				}
				else
					IsInLava = false;


				if (IsInLava)
				{
					IsFloating = true; // Lava is so hot... it causes the player fly off into the air...
					if (IsFloating)
					{
						float diff = 0;
						if (middleTile != null)
						{
                            diff = locationY - (middleTile.PositionY - (32f * (1 - middleTile.FilledState)));
							if (diff < 0 || Math.Abs(diff) < 32 * middleTile.FilledState * 0.9f)
							{
								isFullyCoveredByLava = true;
							}
						}
						if (isFullyCoveredByLava == false && lowerTile != null && lowerTile.TileType == Blocks.Lava)
						{
							diff = locationY - (lowerTile.PositionY + 32f * (1 - lowerTile.FilledState));
							if (diff < 0 || Math.Abs(diff) < 32 * lowerTile.FilledState)
							{
								isFullyCoveredByLava = true;
							}
						}
					}
				}
				// Between refreshes the method returns this stored value.
				applyLavaForce = isFullyCoveredByLava;
			}

			return applyLavaForce;
		}

		private bool applyWaterForce;
		private float waterForce;

		public bool CheckIsInWater()
		{
			checkIsInWaterFrameskip++;

			// The counter is reset to 0 and then incremented to 1, so this test passes on every
			// call and water is rechecked each time.
			if (checkIsInWaterFrameskip > 0)
			{
				checkIsInWaterFrameskip = 0;
				// Cleared before each recheck so a stale push from an earlier call does not carry
				// over.
				this.applyWaterForce = false;
				var locationY = HeadPositionY;

				var isTopTileFilled = false;
                var isLowerTileFilled = false;

                var middleTile = MC.Curr.World.GetTileAt(LocationX, LocationY);
				if (middleTile != null && middleTile.TileType == Blocks.Water && middleTile.FilledState > 0.33f)
				{
					isTopTileFilled = true;
				}

                var lowerTile = MC.Curr.World.GetTileAt(LocationX, LocationY + 1);
                if (lowerTile != null && lowerTile.TileType == Blocks.Water)
				{
				    if (lowerTile.FilledState == 1f)
                        isLowerTileFilled = true;
                    else
				    {
				        var tolerance = (lowerTile.PositionY - (32f * (1 - lowerTile.FilledState)));
				        var diff = locationY - tolerance;
				        if (diff < 0 || Math.Abs(diff) < 32 * lowerTile.FilledState * 0.5)
				        {
				            isLowerTileFilled = true;
				        }
				    }
				}

				if (isTopTileFilled & isLowerTileFilled)
					IsFullyInWater = true;
				else
					IsFullyInWater = false;

				if (isTopTileFilled | isLowerTileFilled)
				{
				    IsInWater = true;
				    IsOnFire = false;
				}
				else
					IsInWater = false;

				if (IsInWater)
				{
					IsFloating = true; // Prevent you from walking on water.
					if (IsFloating)
					{
						float diffY = 0;
						if (middleTile != null)
						{
							diffY = locationY - (middleTile.PositionY - (32f * (1 - middleTile.FilledState)));
							if (diffY < 0 || Math.Abs(diffY) < 32 * middleTile.FilledState * 0.9f)
							{
								applyWaterForce = true;
							}
						}
						if (applyWaterForce == false && lowerTile != null && lowerTile.TileType == Blocks.Water)
						{
							diffY = locationY - (lowerTile.PositionY + 32f * (1 - lowerTile.FilledState));
							if (diffY < 0 || Math.Abs(diffY) < 32 * lowerTile.FilledState)
							{
								applyWaterForce = true;
							}
						}

						// diffY holds the last difference computed: the lower tile's if it was
						// checked, otherwise the middle tile's. With diffY 8 the force is 1 - 0.25
						// = 0.75. With diffY 24 it is 0.25, which falls below 0.3 and becomes 0.
						// With diffY -16 it is 0.5.
						if (IsFullyInWater)
							waterForce = 1;
						else
						{
							if (diffY >= 0)
								waterForce = 1f - Math.Abs(diffY) / 32f;
							else
								waterForce = Math.Abs(diffY) / 32f;

							if (waterForce > 1)
								waterForce = 1;
							else if (waterForce < 0.3)
								waterForce = 0;
						}
					}
				}
			}

			return applyWaterForce;
		}

        /// <summary>
        /// Removes the part of the velocity that points into the surface along the push direction.
        /// With a push of (0,2) (normalized to (0,1)) and velocity (5,-10), the dot product is -10,
        /// so velocity becomes (5,0). Velocity already moving away from the surface is left
        /// unchanged.
        /// </summary>
        protected void ProjectVelocityOnSurface(CCPoint reposition)
        {
            if (reposition.X != 0 || reposition.Y != 0)
            {
                var normRepos = reposition;
                normRepos.Normalize();

                var currentVelocity = new CCPoint(VelocityX, VelocityY);
                var velocityAlongRepos = CCPoint.Dot(currentVelocity, normRepos);

                if (velocityAlongRepos < 0)
                {
                    currentVelocity -= normRepos * velocityAlongRepos;
                    VelocityX = currentVelocity.X;
                    VelocityY = currentVelocity.Y;
                }
            }
		}

        public void ReactToCollision(CCPoint reposition)
        {
            // Only an upward push counts as ground, so side or ceiling hits leave the entity
            // airborne.
            IsOnGround = (reposition.Y > 0);
            ProjectVelocityOnSurface(reposition);

            // Pushes below 0.0001 are ignored. A real sideways push turns the entity to face away
            // from the obstacle it was pushed off.
            if (Math.Abs(reposition.X) > 0.0001f)
            {
                if (reposition.X > 0 && directionFacing == Direction.Left)
                {
                    directionFacing = Direction.Right;
                }
                else if (reposition.X < 0 && directionFacing == Direction.Right)
                {
                    directionFacing = Direction.Left;
                }
            }
        }

    }
}
