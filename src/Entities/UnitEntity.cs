/*
 * Defines a map unit that walks a tile path, fights, builds terrain improvements, boards and
 * leaves carrier units, and makes AI turn decisions. GoToPoint sets Destination and runs FindPath,
 * either inline or on the thread pool, and FindPath fills CurrentPath with tile points. Each frame
 * PerformActivity calls PerformMoving, which steers velocity toward DesiredLocation, and on every
 * third frame PerformPathfinding, which loads the next path node into DesiredLocation, attaches
 * the unit to that tile on arrival and charges movement cost. The state these methods share is
 * DesiredLocation ((0,0) means unset), CurrentPath and CurrentPathNode, MovesLeft, TargetedUnit
 * and CarryOffTile. ProcessAIState runs a state machine over AIUnitState and often calls itself
 * again after switching to a fallback state. Initialize creates the nodes that UpdateUnitBar,
 * Select and UnSelect draw on.
 */
namespace Fenvivel.Entities
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Reflection;
	using System.Threading;
	using System.Threading.Tasks;
	using CocosSharp;

	using Microsoft.Xna.Framework;

	using Fenvivel;
	using Fenvivel.ContentRuntime.Animations;
	using Fenvivel.Entities.GameEntities;
	using Fenvivel.Scenes;
	using Fenvivel.Shared;
	using Fenvivel.Shared.Entities;
	using Fenvivel.Shared.Entities.GameEntities;
	using Fenvivel.Utils;
	using Fenvivel.Entities.UI;
	using Fenvivel.Utils.Collisions;
	using Fenvivel.Utils.Pathfinder;

	/// <summary>
	/// Fields marked NonSerialized, such as scene nodes, the current path and the pathfinding flag,
	/// are left out when the object is serialized and come back as defaults, so they must be
	/// rebuilt after loading.
	/// </summary>
	[Serializable]
	public class UnitEntity : PhysicsEntity
	{
		protected float timeSinceLastAttack = 100f;
		public Type BuildingRequired;
		[NonSerialized]
		public CCNode UnitBar;
		[NonSerialized]
		public CCDrawNode UnitDrawBar;
		[NonSerialized]
		public CCSprite UnitCivMarker;
		[NonSerialized]
		private CCDrawNode selectedDrawNode;
		public bool CoastRequired { get; set; }
		public Inventory Inventory { get; set; }
		public int AttackRange;
		[NonSerialized]
		protected CCPoint ActionPoint;
		public bool IsPunching { get; set; }
		protected Animation punchLeftAnimation, punchRightAnimation;
		/// <summary>
		/// This throttles FindPath, which refuses to search while the value is below 1. The class
		/// never counts it up; it only sets it: 100 here, so the first search runs; 0 after each
		/// search; and 6 once PerformPathfinding sees a finished path.
		/// </summary>
		protected float timeSinceLastPathfinding = 100f;
		public float MaxSpeed;
		/// <summary>
		/// This is a pixel target, a path node's tile coordinates times 32. DesiredLocationSet
		/// treats it as set only when both X and Y are non-zero, so (0,0) is the "no target" marker
		/// that ResetDesiredLocation writes.
		/// </summary>
		[NonSerialized]
		public CCPoint DesiredLocation;
		protected float hitAnimationTime;
		protected bool ApplyFallDamage;
		protected Animation idleLeftAnimation, idleRightAnimation;
		protected Animation walkLeftAnimation, walkRightAnimation;
		protected Animation swimLeftAnimation, swimRightAnimation;
		public bool IsHit { get; set; }
		public bool Enabled = true;
		/// <summary>
		/// On a change of tile type under the unit this is forced to 10, so the next footstep sound
		/// plays at once instead of waiting for the interval.
		/// </summary>
		float footstepsTimer;
		/// <summary>
		/// This is the interval in seconds between footstep sounds. PlayFootstepsSound raises it to
		/// 2 once the unit is in water.
		/// </summary>
		float footstepsFreq = 0.4f;
		float timeSinceIdle, timeTravelling;
		protected bool DoingAction;
		protected bool DestinationSet;
		float timeSinceLastItemUpdate = 100f;
		[NonSerialized]
		public List<Point> CurrentPath;
		/// <summary>
		/// This is the index in CurrentPath of the node being walked to. PerformPathfinding
		/// advances it on each arrival, and FindPath and ResetPathfinding reset it to 0.
		/// </summary>
		public int CurrentPathNode;
		[NonSerialized]
		public bool PathfindingInProgress;
		public bool IsIdle;
		public AIUnitState AIUnitState;
		public bool AIProcessed;
		/// <summary>
		/// CanDoAction measures the 375 ms cooldown from this time.
		/// </summary>
		public DateTime LastTimeAction = DateTime.Now;
		[NonSerialized]
		public CCNode equippedNode;
		[NonSerialized]
		public GameEntity EquipedItem;
		Blocks lastFootstepBlockType;
		/// <summary>
		/// Counts PerformActivity calls so that pathfinding steps run on every third frame only.
		/// </summary>
		int activityFrameskip;
		public bool CanSwim;
		float underWaterBreathingTimer;
		public bool CanWalk = true;
		public bool Visible = true;
		[NonSerialized]
		CCDrawNode drawDebug;
		public bool Fleeing { get; set; }
		/// <summary>
		/// This sums the horizontal pixels moved toward DesiredLocation. PerformMoving checks it
		/// once a second and drops the target when the total is 5 pixels or less.
		/// </summary>
		protected float DistanceTravelledLastSecond;
		float distanceTravelledSecondCounter;
		[NonSerialized]
		CCPoint PreviousPosition;

		/// <summary>
		/// The field target puts NonSerialized on the event's backing field, so subscribers are not
		/// serialized along with the unit.
		/// </summary>
		[field: NonSerialized]
		public event FindPathHandler LookForDestination;
		/// <summary>
		/// Raises LookForDestination with this unit as sender, and only when at least one handler
		/// is attached.
		/// </summary>
		protected virtual void OnFindPath(EventArgs e)
		{
			if (LookForDestination != null)
				LookForDestination(this, e);
		}

		protected float punchAnimationTimer;
		protected float idleTime;
		/// <summary>
		/// The debug draw node is created only when debug collisions or debug info are on. CanReach
		/// creates one on demand if debug info is turned on later.
		/// </summary>
		public UnitEntity()
		{
			IsAttached = true;
			ApplyPhysics = false;
			ApplyFallDamage = true;
			DesiredLocation = new CCPoint(0, 0);
			IsSleeping = false;

			if (MC.Curr.ShowDebugCollisions || MC.Curr.ShowDebugInfo)
			{
				this.drawDebug = new CCDrawNode();
				this.Node.AddChild(this.drawDebug, 11000000);
			}
		}

		/// <summary>
		/// Compares tile coordinates, not pixel positions, so two units anywhere within the same
		/// tile count as the same position.
		/// </summary>
		internal bool SamePosition(UnitEntity u)
		{
			if (u.LocationX == LocationX && u.LocationY == LocationY)
				return true;
			return false;
		}

		public Civilization AssignedCivilization;
		public float Strength;
		public int InitialCharges;
		public int ChargesLeft;
		public bool IsCarrier;
		public bool IsSleeping;

		/// <summary>
		/// Builds the unit's scene graph only when the base initialization succeeds. It adds an
		/// empty holder for the equipped item, a unit bar 16 pixels up with a health draw node and
		/// a civilization marker sprite, and a hidden 32x32 yellow selection outline. Every call
		/// resets AttackRange and Strength to 1, but an existing Inventory is kept. ZOrder is
		/// assigned twice, and the later value, 999999992, is the one that remains.
		/// </summary>
		public override bool Initialize()
		{
			if (base.Initialize())
			{
				if (this.Inventory == null)
					this.Inventory = new Inventory(this);
				Node.ZOrder = 999999990;
				equippedNode = new CCNode();
				equippedNode.AnchorPoint = new CCPoint(0, 0);
				Node.AddChild(equippedNode, 999);
				AttackRange = 1;
				Strength = 1;
				UnitBar = new CCNode();
				UnitBar.PositionY = 16;
				Node.AddChild(UnitBar, 9999);
				Node.ZOrder = 999999992;
				UnitDrawBar = new CCDrawNode();
				UnitBar.AddChild(UnitDrawBar, 9999);
				// The marker sprite is taken from the shared sprite sheet by matching its texture
				// file name.
				var markerFrame = GameController.SpriteSheet.Frames.Find(f => f.TextureFilename == "UnitCivMarker.png");
				UnitCivMarker = new CCSprite(markerFrame);
				UnitCivMarker.BlendFunc = CCBlendFunc.AlphaBlend;
				UnitCivMarker.AnchorPoint = new CCPoint(0, 0);
				UnitCivMarker.PositionX = -15;
				UnitCivMarker.PositionY = -11;
				UnitBar.AddChild(UnitCivMarker, 99999);
				UpdateUnitBar();
				// The null check keeps a repeated Initialize from stacking a second selection
				// outline on the node.
				if (selectedDrawNode == null)
				{
					selectedDrawNode = new CCDrawNode();
					selectedDrawNode.DrawRect(new CCRect(0, 0, 32, 32), CCColor4B.Transparent, 1, new CCColor4B(255, 255, 0, 140));
					Node.AddChild(selectedDrawNode, -1);
					selectedDrawNode.AnchorPoint = new CCPoint(0.5f, 0.5f);
					selectedDrawNode.Visible = false;
				}
				return true;
			}
			return false;
		}

		public bool DesiredLocationSet()
		{
			if (DesiredLocation.X != 0)
				return DesiredLocation.Y != 0;
			return false;
		}

		/// <summary>
		/// Redraws the unit bar after the base HP update, and for a city also redraws its city bar.
		/// </summary>
		public override void UpdateHP(UnitEntity attacker, bool explodeOnDeath = false)
		{
			base.UpdateHP(attacker, explodeOnDeath);
			UpdateUnitBar();
			if (this is City)
				(this as City).UpdateCityBar();
		}

		/// <summary>
		/// Only plays for the game cursor or for units within 400 pixels of it, and never for fish.
		/// Volume falls linearly with distance: 0.6 minus distance/400, clamped at 0. At 120 pixels
		/// it is 0.3, and at 240 pixels or more it is silent. The sound is chosen in this order:
		/// fully under water, partly in water, and then by the type of the tile directly below
		/// (LocationY - 1).
		/// </summary>
		private void PlayFootstepsSound(float seconds, bool force = false)
		{
			if (this is Fish)
				return;
			if (this is GameCursor || PlayerCanHearMe())
			{
				float distance = CCPoint.Distance(Center, MC.Curr.World.GameCursor.Center);
				float volume = 0.6f - distance / 400f;
				if (volume < 0)
					volume = 0;
				if (IsInWater)
					footstepsFreq = 2f;
				Tile below = MC.Curr.World.CurrentChunk.GetTileAt(LocationX, LocationY - 1);
				if (lastFootstepBlockType == 0 || below.TileType != lastFootstepBlockType)
					footstepsTimer = 10;
				lastFootstepBlockType = below.TileType;
				if (footstepsTimer > footstepsFreq || force)
				{
					footstepsTimer = 0;
					if (IsFullyInWater)
						MC.Curr.PlaySound("underwater", volume);
					else if (IsInWater)
						MC.Curr.PlaySound("42958__soundsampler__pool-sound-2", volume);
					else if (below != null && below.IsPassable)
					{
						if (below.TileType == Blocks.Mountain || below.TileType == Blocks.Desert)
							MC.Curr.PlaySound("footsteps", volume);
						else if (below.TileType == Blocks.GrassLand)
							MC.Curr.PlaySound("footsteps-grass", volume);
						else if (below.TileType == Blocks.Stone || below.TileType == Blocks.CobbleStone)
							MC.Curr.PlaySound("footsteps-stone", volume);
						else
							MC.Curr.PlaySound("footsteps", volume);
					}
				}
			}
		}

		/// <summary>
		/// Spends every remaining move and places a Road entity on the unit's tile. It then redraws
		/// that road and every road on the eight surrounding tiles so they are drawn with the new
		/// one present. Unlike BuildImprovement, it uses no charge.
		/// </summary>
		public void BuildRoad()
		{
			if (AttachedToTile != null)
			{
				SubstractMoves(MovesLeft);
				Road road = new Road();
				MC.Curr.World.AddEntity(road, LocationX, LocationY, false, true);
				road.Attach(AttachedToTile, false);
				road.Draw(false);
				foreach (Tile t in MC.Curr.World.GetSurroundingTilesDiagonal(LocationX, LocationY, 1, false, false))
				{
					var neighbourRoad = (Road)t.GetFeature(typeof(Road));
					if (neighbourRoad != null)
						neighbourRoad.Draw(false);
				}
			}
		}

		internal void BuildCamp()
		{
			this.BuildImprovement(typeof(Deer));
		}

		/// <summary>
		/// Clears HasOrders before anything else, whatever the outcome. It needs a worker or
		/// fishing boat with moves and charges left, unless force is set. It looks up a terrain
		/// feature of the given type on the attached tile; if there is one, it marks it improved,
		/// refreshes its state and spends all moves plus one charge. It returns false when no such
		/// feature exists, which lets BuildMine try feature types in turn.
		/// </summary>
		internal bool BuildImprovement(Type improvementType, bool force = false)
		{
			HasOrders = false;
			if (GetCanBuildAnyImprovement() || force)
			{
				var feature = (TerrainFeature)MC.Curr.World.GetTerrainFeature(improvementType, AttachedToTile);
				if (feature != null)
				{
					SubstractMoves(MovesLeft);
					feature.IsImproved = true;
					feature.UpdateState();
					UseCharge(1);
					return true;
				}
			}
			return false;
		}

		internal void BuildCattleFarm()
		{
			this.BuildImprovement(typeof(Cattle));
		}

		internal void BuildHorsePasture()
		{
			this.BuildImprovement(typeof(Horse));
		}

		/// <summary>
		/// Searches the tiles within radius (diagonals included) plus the unit's own tile, and
		/// returns the city of the first tile in list order that has one. That is the first match,
		/// not necessarily the nearest. It returns null when none is found.
		/// </summary>
		internal City GetClosestCity(int radius)
		{
			var tiles = MC.Curr.World.GetSurroundingTilesDiagonal(AttachedToTile.LocalX, AttachedToTile.LocalY, radius, false, false);
			tiles.Add(AttachedToTile);
			Tile cityTile = tiles.FirstOrDefault(t => t.HasCity);
			if (cityTile != null)
				return cityTile.City;
			return null;
		}

		internal void BuildFarm()
		{
			this.BuildImprovement(typeof(Wheat));
		}

		/// <summary>
		/// Zeroes the remaining moves and takes the cost from ChargesLeft. When exactly zero
		/// charges remain, the unit is unselected and removed from its civilization. For example,
		/// with 2 charges a worker completes two improvements and disappears after the second.
		/// </summary>
		private void UseCharge(int chargeCost)
		{
			MovesLeft = 0;
			ChargesLeft -= chargeCost;
			if (ChargesLeft == 0)
			{
				UnSelect();
				AssignedCivilization.RemoveUnit(this);
			}
		}

		/// <summary>
		/// Because &amp;&amp; short-circuits, the resource features are tried in the order gold,
		/// iron, silver, stone, and the first successful build ends the chain. Only when none of
		/// them is present does the unit fall back to hills: it marks them improved, places a new
		/// Mine entity on the tile and uses one charge.
		/// </summary>
		internal void BuildMine()
		{
			if (!BuildImprovement(typeof(GoldFeature)) && !BuildImprovement(typeof(IronFeautre)) && !BuildImprovement(typeof(SilverFeature)) && !BuildImprovement(typeof(StoneFeautre)))
			{
				var hills = (Hills)MC.Curr.World.GetTerrainFeature(typeof(Hills), AttachedToTile);
				if (hills != null)
				{
					hills.IsImproved = true;
					Mine mine = new Mine();
					mine.Initialize();
					MC.Curr.World.AddEntity(mine, AttachedToTile.LocalX, AttachedToTile.LocalY, false, true);
					mine.Attach(AttachedToTile, false);
					UseCharge(1);
				}
			}
		}

		private bool PlayerCanHearMe()
		{
			if (CCPoint.Distance(Center, MC.Curr.World.GameCursor.Center) < 400)
				return true;
			return false;
		}

		/// <summary>
		/// Runs once per frame, and only while the game is playing and the node exists. The order
		/// is: base activity, steering, equipped item, path stepping (every third frame), counting
		/// down the hit timer, and then physics if the unit may move. Exceptions are logged rather
		/// than rethrown to the frame loop.
		/// </summary>
		public override void PerformActivity(float seconds)
		{
			if (!GameController.Scene.GamePlaying)
				return;
			if (Node == null)
				return;
			try
			{
				activityFrameskip++;
				base.PerformActivity(seconds);
				PerformMoving(seconds);
				UpdateEquippedItem(seconds);
				if (activityFrameskip > 2)
				{
					PerformPathfinding(seconds);
					activityFrameskip = 0;
				}
				if (IsHit)
				{
					hitAnimationTime -= seconds;
					if (hitAnimationTime < 0)
						IsHit = false;
				}
				if (CanUnitMove)
					ApplyPhysicsMovement(seconds);
			}
			catch (Exception ex)
			{
				MC.Curr.LogException(ex);
			}
		}

		/// <summary>
		/// Advances the unit along CurrentPath, but only when it is not doing an action, boarding a
		/// unit or leaving a carrier. A node's tile (x, y) maps to pixel (x*32, y*32), so node (5,
		/// 3) gives DesiredLocation (160, 96). Within 28.8 pixels of a node held by an enemy, the
		/// unit fights instead of entering. Within 9.6 pixels it enters the tile and pays the
		/// movement cost. When the path is used up, it clears the path state so a new search can
		/// run.
		/// </summary>
		private void PerformPathfinding(float seconds)
		{
			if (!DoingAction && this.TargetedUnit == null && this.CarryOffTile == null)
			{
				if (CanUnitMove && Destination != null && CurrentPath != null && CurrentPath.Count > 0 && CurrentPathNode >= 0 && CurrentPathNode < CurrentPath.Count)
				{
					IsIdle = false;
					Point pathNode = CurrentPath[CurrentPathNode];
					if (MC.Curr.ShowDebugPathfinding)
						MC.Curr.World.GetChunkAt(LocationX);
					float diffX = pathNode.X * 32 - Node.Position.X;
					if (diffX < 0)
						CurrentFacingDir = Direction.Left;
					else if (diffX > 0)
						CurrentFacingDir = Direction.Right;
					DesiredLocation.X = pathNode.X * 32;
					DesiredLocation.Y = pathNode.Y * 32;
					CCPoint nodePosition = new CCPoint(pathNode.X * 32, pathNode.Y * 32);
					float distance = CCPoint.Distance(Node.Position, nodePosition);
					Location nodeLocation = new Location(nodePosition);
					Tile nodeTile = MC.Curr.World.GetTileAt(nodeLocation.X, nodeLocation.Y);
					// Combat path: the unit snaps back to its own tile, drops the path and target,
					// shows only itself on the enemy tile, and hits and is hit in turn, the enemy
					// first.
					if (distance <= 28.8f && nodeTile.HasEnemyOf(AssignedCivilization.ID))
					{
						SetLoc(AttachedToTile.LocalX, AttachedToTile.LocalY);
						Stop();
						CurrentPath = null;
						ResetDesiredLocation();
						nodeTile.HideAllUnitsExcept(this);
						UnitEntity enemy = nodeTile.GetEnemyOf(AssignedCivilization.ID);
						PlayFightSound();
						enemy.Hit(this, null, false);
						Hit(enemy, null, false);
						HasOrders = false;
					}
					else if (distance <= 9.6f)
					{
						CarryOff();
						if (AttachedToTile != null)
						{
							Tile previousTile = AttachedToTile;
							Detatch(AttachedToTile);
							previousTile.ShowFirstInStack();
						}
						Stop();
						nodeTile.HideAllUnitsExcept(this);
						Attach(nodeTile, false);
						HideNearbyCityBar();
						// The cost is the tile's movement cost, or 1 for units that ignore
						// terrain, halved on a road or river. A cost of 2 on a road becomes 1.
						float movementCost = nodeTile.MovementCost;
						if (IgnoresTerrainCost)
							movementCost = 1;
						if (nodeTile.HasRoad || nodeTile.HasRiver)
							movementCost /= 2;
						SubstractMoves(movementCost);
						MC.Curr.World.Overlay.ShowSelectedUnitStats();
						if (!(this is GameCursor))
						{
							// The cursor reveals no fog. Other units reveal their visibility range
							// plus the tile's own visibility bonus.
							int range = VisibilityRange + nodeTile.VisibilityBonus;
							CurrentChunk.RevealFogOfWar(nodeLocation.X, nodeLocation.Y, range, AssignedCivilization);
						}
						timeTravelling = 0;
						CurrentPathNode++;
						// The walk stops when moves run out, which also dims the unit, or when the
						// last node is reached. After that the human player moves on to the next
						// unit, while an AI civilization continues its AI pass.
						if (MovesLeft == 0 || CurrentPathNode >= CurrentPath.Count)
						{
							if (MovesLeft == 0)
								Disable();
							Node.Position = DesiredLocation;
							if (CurrentPathNode >= CurrentPath.Count)
								CurrentPath = null;
							Stop();
							ResetDesiredLocation();
							HasOrders = false;
							if (MC.Curr.World.CurrentCivTurn.PlayerType == PlayerType.Human)
								MC.Curr.World.CurrentCivTurn.GetNextUnit();
							else
								ProcessAI();
						}
					}
					timeTravelling += seconds;
				}

				// After a finished search leaves no path or an exhausted one, the orders are
				// cleared. The throttle is set to 6 so the next FindPath is not refused.
				if (!PathfindingInProgress)
					if (CurrentPath == null || CurrentPathNode >= CurrentPath.Count)
					{
						CurrentPath = null;
						DestinationSet = false;
						timeSinceLastPathfinding = 6;
						HasOrders = false;
					}

				if (IsIdle)
				{
					timeSinceIdle += seconds;
					if (IsOnFire)
						IsIdle = false;
				}
				// An idle unit stays idle for 10 seconds, or 1 second for an Enemy, before the
				// flag is cleared. Catching fire clears it at once.
				float idleLimit = 10;
				if (this is Enemy)
					idleLimit = 1;
				if (timeSinceIdle > idleLimit)
				{
					timeSinceIdle = 0;
					IsIdle = false;
				}
			}
		}

		/// <summary>
		/// Returns the first City entity on the attached tile, or null. The unit must be attached
		/// to a tile.
		/// </summary>
		internal City GetCityStandingOn()
		{
			return (City)AttachedToTile.Entities.FirstOrDefault(e => e is City);
		}

		/// <summary>
		/// Wakes the unit and sets Destination. A destY of -1 means the surface of that column, its
		/// height plus 1. In async mode the search is queued on the thread pool and the method
		/// returns false at once; the result only shows up later in CurrentPath. In sync mode it
		/// returns FindPath's result. It returns false when no chunk exists at destX.
		/// </summary>
		public bool GoToPoint(int destX, int destY = -1, bool async = true)
		{
			Wake();
			var c = MC.Curr.World.GetChunkAt(destX);
			if (c != null)
			{
				if (destY == -1)
					destY = c.GetHeightAt(c.GetLocalX(destX)) + 1;
				Destination = new Location(destX, destY);

				if (async)
				{
					ThreadPool.QueueUserWorkItem(new WaitCallback(
						delegate
						{
							try
							{ FindPath(); }
							catch (Exception ex) { MC.Curr.ShowException(ex); }
						}));
				}
				else
					return FindPath();
			}
			return false;
		}

		public Location Destination { get; set; }

		/// <summary>
		/// With the throttle at 0, FindPath refuses to search until something raises the value to
		/// at least 1.
		/// </summary>
		protected void ResetPathfinding()
		{
			Destination = null;
			CurrentPath = null;
			timeSinceLastPathfinding = 0;
			CurrentPathNode = 0;
		}

		/// <summary>
		/// Stores the light and, while the unit is in water or lava, remembers its z order; once
		/// out again it restores that z order, with 0 meaning nothing stored. For the cursor it
		/// also moves the player node to 202 while submerged and back to 999999 afterwards. The
		/// sprite colour is only rewritten when ColorChanged reports a difference, and the first
		/// call forces black if no colour was set yet.
		/// </summary>
		public override void ApplyLight(Light light)
		{
			try
			{
				if (!GameController.Scene.GamePlaying)
					return;
				if (Node.Visible && light != null)
				{
					CurrentLight = light;
					CCColor3B spriteColor = CCColor3B.Black;
					if (Sprite != null && light != null)
						spriteColor = light.GetColorForEntity();

					if (this.IsInWater || this.IsInLava)
					{
						this.zOrderBeforeInWater = Node.ZOrder;
						if (this is GameCursor)
							MC.Curr.World.PlayerNode.ZOrder = 202;
					}
					else
					{
						if (zOrderBeforeInWater != 0)
						{
							Node.ZOrder = zOrderBeforeInWater;
							if (this is GameCursor)
								MC.Curr.World.PlayerNode.ZOrder = 999999;
						}
					}

					if (ColorChanged(spriteColor))
					{
						this.SpriteColor = spriteColor;
						Sprite.Color = this.SpriteColor;
						colorSet = true;
					}

					if (!colorSet)
					{
						colorSet = true;
						SpriteColor = new CCColor3B(0, 0, 0);
						Sprite.Color = SpriteColor;
					}

					lightAppliedAtLeastOnce = true;
				}
			}
			catch (Exception ex)
			{
				MC.Curr.LogException(ex);
			}
		}

		/// <summary>
		/// Clamps a map point in place: X to 0..mapWidth-1 and Y to 0..41. For example, (-3, 50)
		/// becomes (0, 41).
		/// </summary>
		private void FixLocation(ref Point location, int mapWidth)
		{
			if (location.X >= mapWidth)
				location.X = mapWidth - 1;
			else if (location.X < 0)
				location.X = 0;
			if (location.Y > 41)
			{
				location.Y = 41;
				return;
			}
			if (location.Y < 0)
				location.Y = 0;
		}

		/// <summary>
		/// Sets the in-progress flag first and the finally block clears it, even on the throttle's
		/// early return. It gets a pathfinding map for the unit's column that matches its swimming
		/// and walking abilities. It converts world X to map-local X by subtracting the map's
		/// start: a unit at X 130 on a map starting at 100 searches from 30. Both endpoints are
		/// clamped to the map before the search. It returns DestinationSet, which is left as it was
		/// when no map is available.
		/// </summary>
		public bool FindPath()
		{
			try
			{
				PathfindingInProgress = true;
				if (timeSinceLastPathfinding < 1.0f)
					return false;
				timeSinceLastPathfinding = 0;

				var map = MC.Curr.World.GetPathfindingmap(LocationX, this.CanSwim, this.CanWalk, this);
				if (map != null)
				{
					int chunkMapStartX = map.MapStartWorldX;

					Point start = new Point(LocationX - chunkMapStartX, LocationY);
					Point finish = new Point(Destination.X - chunkMapStartX, Destination.Y);
					int mapWidth = Consts.MapW;
					FixLocation(ref start, mapWidth);
					FixLocation(ref finish, mapWidth);
					MyPathFinder pf = new MyPathFinder(new SearchParameters(start, finish, map.Map, chunkMapStartX));
					CurrentPath = pf.FindPath();
					// An empty result leaves DestinationSet false, so PerformPathfinding treats
					// the unit as having no route.
					if (CurrentPath.Count > 0)
						DestinationSet = true;
					else
						DestinationSet = false;

					CurrentPathNode = 0;
				}

				if (DestinationSet)
					return true;
			}
			catch (Exception ex)
			{ MC.Curr.LogException(ex); }
			finally
			{
				PathfindingInProgress = false;
			}
			return false;
		}

		/// <summary>
		/// Selects the unit and acts on its AIUnitState. When a search finds nothing, several
		/// states switch to a fallback and run again: FindNearestLand and FindNearestLandToSettle
		/// fall back to Explore, GoToWorkableTile and AttackNearestEnemy fall back to
		/// GoToNearestCity, and GoToNearestCity falls back to Sentry, which skips the turn. Explore
		/// with nothing left to explore also skips the turn instead of recursing.
		/// </summary>
		internal void ProcessAIState()
		{
			this.Select();
			if (this.AIUnitState == AIUnitState.ChooseProduction)
			{
				// The city's production is chosen by the first rule that holds: a knight when at
				// war with fewer knights than cities; an explorer when there is none; a worker
				// when land can be improved and workers are fewer than cities; a fishing boat when
				// water can be improved and there is none; a granary, a harbor for a coastal city,
				// a settler when there is none; otherwise a knight. For example, at peace with 2
				// cities, 1 worker and an explorer, and improvable land, the city builds a worker.
				var currentUnitProduced = (UnitEntity)AssignedCivilization.AvailableProduction[0];
				var city = (City)this;

				int totalExplorers = AssignedCivilization.Units.Count(u => u is Explorer);
				int totalWorkers = AssignedCivilization.Units.Count(u => u is Worker);
				int totalFishingBoats = AssignedCivilization.Units.Count(u => u is FishingBoat);
				int totalKnights = AssignedCivilization.Units.Count(u => u is Knight);
				int totalSettlers = AssignedCivilization.Units.Count(u => u is Settler);
				bool hasGranary = city.Buildings.Any(b => b is Granary);
				bool hasHarbor = city.Buildings.Any(b => b is Harbor);

				if (AssignedCivilization.IsAtWar && totalKnights < AssignedCivilization.Cities.Count())
					currentUnitProduced = (UnitEntity)AssignedCivilization.AvailableProduction.FirstOrDefault(u => u is Knight);
				else if (totalExplorers == 0)
					 currentUnitProduced = (UnitEntity)AssignedCivilization.AvailableProduction.FirstOrDefault(u => u is Explorer);
				else if (city.CanImproveLand && totalWorkers < AssignedCivilization.Cities.Count())
					currentUnitProduced = (UnitEntity)AssignedCivilization.AvailableProduction.FirstOrDefault(u => u is Worker);
				else if (city.CanImproveWater && totalFishingBoats <= 0)
					currentUnitProduced = (UnitEntity)AssignedCivilization.AvailableProduction.FirstOrDefault(u => u is FishingBoat);
				else if (!hasGranary)
					currentUnitProduced = (UnitEntity)AssignedCivilization.AvailableProduction.FirstOrDefault(u => u is Granary);
				else if (!hasHarbor && city.IsCoastal)
					currentUnitProduced = (UnitEntity)AssignedCivilization.AvailableProduction.FirstOrDefault(u => u is Harbor);
				else if (totalSettlers == 0)
					currentUnitProduced = (UnitEntity)AssignedCivilization.AvailableProduction.FirstOrDefault(u => u is Settler);				
				else
					currentUnitProduced = (UnitEntity)AssignedCivilization.AvailableProduction.FirstOrDefault(u => u is Knight);

				// A new instance is created from the chosen entry's full type name in this
				// assembly, so the city gets its own object rather than the shared entry from the
				// production list.
				GameEntity newEntity = (GameEntity)Activator.CreateInstance(Assembly.GetExecutingAssembly().GetName().Name, currentUnitProduced.GetType().ToString()).Unwrap();
				city.ChangeProduction(newEntity);
				city.AIProcessed = true;
				MC.Curr.World.CurrentCivTurn.ProcessAI();
			}
			else if (this.AIUnitState == AIUnitState.FindNearestLand)
			{
				Tile destination = AI.FindNearestWaterTileToLand(this);
				if (destination != null)
				{
					this.AIDestinationPoint = new Location(destination.LocalX, destination.LocalY);
					this.GoToPoint(destination.LocalX, destination.LocalY, false);
				}
				else
				{
					this.AIUnitState = AIUnitState.Explore;
					this.ProcessAIState();
				}
			}
			else if (this.AIUnitState == AIUnitState.FindNearestLandToSettle)
			{
				Tile destination = AI.FindNearestTileToSettle(this, 3);
				if (destination != null)
				{
					this.AIDestinationPoint = new Location(destination.LocalX, destination.LocalY);
					this.GoToPoint(destination.LocalX, destination.LocalY, false);
				}
				else
				{
					this.HasOrders = true;
					this.AIUnitState = AIUnitState.Explore;
					this.ProcessAIState();
				}
			}
			else if (this.AIUnitState == AIUnitState.CarryOffUnit && Inventory != null && Inventory.Items.Count > 0)
			{
				Tile destination = AI.FindNearestLand(this);
				if (destination != null)
				{
					var unit = (UnitEntity)this.Inventory.Items[0].Entity;
					unit.Node.Position = this.Node.Position;
					unit.AssignedCivilization.CurrAIUnit = unit;
					unit.CarryOff();
					unit.IsAttached = false;
					unit.CarryOffTile = destination;
					unit.AIDestinationPoint = new Location(destination.LocalX, destination.LocalY);
					unit.DesiredLocation = new CCPoint(unit.CarryOffTile.PositionX, unit.CarryOffTile.PositionY);
				}
				else
				{
					this.AIUnitState = AIUnitState.Explore;
				}
			}
			else if (this.AIUnitState == AIUnitState.GoToWorkableTile)
			{
				Tile destination = AI.FindNearestWorkableTile(this, 1);
				if (destination != null)
				{
					this.GoToTile(destination);
				}
				else
				{
					this.AIUnitState = AIUnitState.GoToNearestCity;
					this.HasOrders = true;
					this.ProcessAIState();
				}
			}
			else if (this.AIUnitState == AIUnitState.AttackNearestEnemy)
			{
				Tile destination = AI.FindNearestEnemy(this, 1);
				if (destination != null)
				{
					this.GoToTile(destination);
				}
				else
				{
					this.AIUnitState = AIUnitState.GoToNearestCity;
					this.HasOrders = true;
					this.ProcessAIState();
				}
			}
			else if (this.AIUnitState == AIUnitState.GoToNearestCity)
			{
				Tile destination = AI.FindNearestHomeCity(this);
				if (destination != null)
				{
					this.GoToTile(destination);
				}
				else
				{
					this.AIUnitState = AIUnitState.Sentry;
					this.ProcessAIState();
				}
			}
			else if (this.AIUnitState == AIUnitState.WorkTile)
			{
				// Workers and fishing boats with moves left build a road first if the tile is
				// flagged for one. Otherwise, on an unimproved tile they build the first
				// improvement that applies, in the order camp, cattle farm, horse pasture, farm,
				// mine, fish. On an improved tile they drop their orders and AI state.
				if (this is Worker || this is FishingBoat)
				{
					if (MovesLeft > 0)
					{
						if (AttachedToTile.AIBuildRoadHere && CanBuildRoad)
							this.BuildRoad();
						else if (!AttachedToTile.IsImproved)
						{
							if (CanBuildCamp)
								BuildCamp();
							else if (CanBuildCattleFarm)
								BuildCattleFarm();
							else if (CanBuildHorsePasture)
								BuildHorsePasture();
							else if (CanBuildFarm)
								BuildFarm();
							else if (CanBuildMine)
								BuildMine();
							else if (CanBuildFish)
								BuildFish();
						}
						else
						{
							this.HasOrders = false;
							this.AIUnitState = AIUnitState.None;
						}
					}
				}
			}
			else if (this.AIUnitState == AIUnitState.Explore)
			{
				Tile destination = AI.FindNearestUnexploredTile(this, 2);
				if (destination != null)
				{
					this.GoToTile(destination);
				}
				else
				{
					this.AIUnitState = AIUnitState.GoToNearestCity;
					this.HasOrders = true;
					this.SkipTurn();
				}
			}
			else if (this.AIUnitState == AIUnitState.FoundCity)
			{
				if (this is Settler && AttachedToTile != null)
				{
					if (MovesLeft > 0)
					{
						if (CanFoundCity)
						{
							AssignedCivilization.FoundCity(this);

							if (AssignedCivilization.AICivState == AICivState.None)
								AssignedCivilization.AICivState = AICivState.Peace;

							MC.Curr.World.CurrentCivTurn.ProcessAI();
						}
						else
						{
							// The site was taken (a city stands within 3 tiles): the settler looks
							// for another one.
							this.AIUnitState = AIUnitState.FindNearestLandToSettle;
							this.ProcessAIState();
						}
					}
				}
			}
			else if (this.AIUnitState == AIUnitState.Sentry)
			{
				this.HasOrders = false;
				this.SkipTurn();
			}
		}

		/// <summary>
		/// Records the AI destination and searches for a path synchronously, so CurrentPath is
		/// ready when the call returns.
		/// </summary>
		private void GoToTile(Tile destination)
		{
			this.AIDestinationPoint = new Location(destination.LocalX, destination.LocalY);
			this.GoToPoint(destination.LocalX, destination.LocalY, false);
		}

		/// <summary>
		/// Outside its own civilization's turn, a unit can only move while leaving a carrier
		/// (CarryOffTile set). During its turn it also needs moves left. An AI unit during a human
		/// turn with no CarryOffTile therefore cannot move.
		/// </summary>
		public bool CanUnitMove
		{
			get
			{
				if (MC.Curr.World.CurrentCivTurn.ID != this.CivilizationID)
					return this.CarryOffTile != null;
				if (MovesLeft > 0)
					return true;

				return this.CarryOffTile != null;
			}
		}

		/// <summary>
		/// Marks the unit selected and brings it to the top of its tile's stack with the other
		/// units hidden. It then wakes the unit and registers it as the current civilization's
		/// selected unit. A human-owned city clears its tile-yield display and hides its bar, then
		/// regenerates its yields; other units show the selected city's bar. Units of any
		/// civilization reveal fog around themselves.
		/// </summary>
		public void Select()
		{
			IsSelected = true;
			var isCity = this is City;
			if (isCity && MC.Curr.World.CurrentCivTurn.PlayerType == PlayerType.Human)
			{
				MC.Curr.World.CurrentChunk.TileYieldsNode.RemoveAllChildren(true);
				MC.Curr.World.CurrentChunk.TileYieldsNode.Visible = true;	
				(this as City).HideBar();
			}
			if (AttachedToTile != null)
				AttachedToTile.HideAllUnitsExcept(this);			

			if (this.AttachedToTile != null)
			{
				this.AttachedToTile.PutUnitAtTheEndOfEntityList(this);
				AttachedToTile.HideAllUnitsExcept(this);
			}

			this.Visible = true;
			
			Wake();

			if (isCity)			
				(this as City).RegenerateTileYields();			
			else
				UpdateCityBar();
			
			MC.Curr.World.CurrentCivTurn.SelectedUnit = this;			
			if (AssignedCivilization != null && AssignedCivilization.PlayerType == PlayerType.Human)
			{
				// The outline is scaled by the inverse of the unit's scale so it stays 32x32 in
				// parent space. At ScaleX 0.5 it is scaled by 2 and offset by -32, which is -16
				// after the unit's scale, centring it on the unit.
				this.selectedDrawNode.Scale = 1 / Node.ScaleX;
				this.selectedDrawNode.PositionX = -16 / Node.ScaleX;
				this.selectedDrawNode.PositionY = -16 / Node.ScaleX;
				this.selectedDrawNode.Visible = true;
				MC.Curr.World.Overlay.Update();
			}
			if (AssignedCivilization != null)
				CurrentChunk.RevealFogOfWar(LocationX, LocationY, VisibilityRange, AssignedCivilization);
		}

		internal void BuildFish()
		{
			this.BuildImprovement(typeof(Fishes));
		}

		/// <summary>
		/// Makes the bar of the player civilization's selected city visible. Any exception raised
		/// while doing so is ignored.
		/// </summary>
		private void UpdateCityBar()
		{
			if (MC.Curr.World.PlayerCiv.SelectedUnit != null && MC.Curr.World.PlayerCiv.SelectedUnit is City)
			{
				try
				{
					(MC.Curr.World.PlayerCiv.SelectedUnit as City).CityBar.Visible = true;
				}
				catch
				{
				}
			}
		}

		internal virtual bool IsAtWarWith(int civId)
		{
			return AssignedCivilization.IsAtWarWith(civId);
		}

		/// <summary>
		/// Makes up to 10 attempts at a random column within 10 tiles of the unit, at that column's
		/// surface. A candidate must lie within 128 columns of the cursor and must have a tile, and
		/// units that cannot swim also need that tile not to be fluid. The first acceptable column
		/// starts an async GoToPoint. If every attempt fails, nothing happens.
		/// </summary>
		protected virtual void WanderAround()
		{
			int x = LocationX;
			for (int i = 0; i < 10; i++)
			{
				x = LocationX + CCRandom.GetRandomInt(-10, 10);
				int y = MC.Curr.World.GetHeightAt(x) + 1;
				if(x <= MC.Curr.World.GameCursor.LocationX + 128 && x >= MC.Curr.World.GameCursor.LocationX - 128)
				{
					Tile t = MC.Curr.World.GetTileAt(x, y);
					if (t != null)
						if (CanSwim || !t.IsFluid)
						{
							GoToPoint(x);
							return;
						}
				}
			}
		}

		/// <summary>
		/// During a human turn this clears the turn's selected unit and, for a city, hides tile
		/// yields and shows its bar. The outline is hidden only for human-owned units.
		/// AssignedCivilization must be set, because it is read without a null check.
		/// </summary>
		internal void UnSelect()
		{
			this.IsSelected = false;

			if (MC.Curr.World.CurrentCivTurn.PlayerType == PlayerType.Human)
			{
				MC.Curr.World.CurrentCivTurn.SelectedUnit = null;
				if (this is City)
				{
					MC.Curr.World.CurrentChunk.TileYieldsNode.Visible = false;
					(this as City).ShowBar();
				}				
			}
			if (this.AssignedCivilization.PlayerType == PlayerType.Human)
			{
				this.selectedDrawNode.Visible = false;
				MC.Curr.World.Overlay.Update();
			}
		}

		/// <summary>
		/// Puts the unit to sleep, unselected and dimmed. If it stands on a city tile, that city's
		/// bar and the tile-yield display are restored to their unselected look.
		/// </summary>
		internal void GoSleeping()
		{
			this.IsSleeping = true;
			this.UnSelect();
			this.Disable();
			if (this.IsOnCityTile)
			{
				MC.Curr.World.CurrentChunk.TileYieldsNode.Visible = false;
				AttachedToTile.City.ShowBar();
			}
		}

		/// <summary>
		/// An AI unit also loses its remaining moves and is marked processed, so the AI pass moves
		/// past it. Every unit is flagged as skipping, unselected and dimmed.
		/// </summary>
		internal void SkipTurn()
		{
			if (AssignedCivilization.PlayerType == PlayerType.AI)
			{
				MovesLeft = 0;
				AIProcessed = true;
			}
			IsSkippingTurn = true;
			UnSelect();
			Disable();
		}

		/// <summary>
		/// Clears sleeping in every case, but only re-enables and brightens the unit if it has
		/// moves left.
		/// </summary>
		public void Wake()
		{
			IsSleeping = false;
			if (MovesLeft > 0)
				Enable();
		}

		/// <summary>
		/// Dims the sprite to opacity 100 of 255, except for cities, whose sprite is left as it is.
		/// </summary>
		public void Disable()
		{
			Enabled = false;
			if(!(this is City))
				Sprite.Opacity = 100;
		}

		public void Enable()
		{
			Enabled = true;
			Sprite.Opacity = 255;
		}

		public int CivilizationID { get; set; }

		public UnitEntity CarriedOn { get; private set; }

		/// <summary>
		/// Only a settler that can move qualifies; after that the attached tile's own CanFoundCity
		/// rule decides.
		/// </summary>
		public bool CanFoundCity
		{
			get
			{
				bool isMovableSettler =  this.CanUnitMove && this is Settler;
				if (isMovableSettler)
					return this.AttachedToTile.CanFoundCity;
				return isMovableSettler;
			}
		}

		/// <summary>
		/// Needs an improvement unit with moves and charges, standing inside its own civilization's
		/// borders, on a tile with an unimproved Wheat feature. The cattle, horse, camp and fish
		/// checks below follow the same pattern with their own feature types.
		/// </summary>
		public bool CanBuildFarm
		{
			get
			{
				if (this.GetCanBuildAnyImprovement() && this.IsInsideFriendlyBorders)
				{
					Tile t = MC.Curr.World.GetTileAt(LocationX, LocationY);
					if (t != null)
					{
						var f = (Wheat)t.Entities.FirstOrDefault(e => e is Wheat);
						if (f != null && !f.IsImproved)
							return true;
					}
				}
				return false;
			}
		}

		public bool CanBuildCattleFarm
		{
			get
			{
				if (this.GetCanBuildAnyImprovement() && this.IsInsideFriendlyBorders)
				{
					Tile t = MC.Curr.World.GetTileAt(LocationX, LocationY);
					if (t != null)
					{
						var f = (Cattle)t.Entities.FirstOrDefault(e => e is Cattle);
						if (f != null && !f.IsImproved)
							return true;
					}
				}
				return false;
			}
		}

		public bool CanBuildHorsePasture
		{
			get
			{
				if (this.GetCanBuildAnyImprovement() && this.IsInsideFriendlyBorders)
				{
					Tile t = MC.Curr.World.GetTileAt(LocationX, LocationY);
					if (t != null)
					{
						var f = (Horse)t.Entities.FirstOrDefault(e => e is Horse);
						if (f != null && !f.IsImproved)
							return true;
					}
				}
				return false;
			}
		}

		public bool CanBuildCamp
		{
			get
			{
				if (this.GetCanBuildAnyImprovement() && this.IsInsideFriendlyBorders)
				{
					Tile t = MC.Curr.World.GetTileAt(LocationX, LocationY);
					if (t != null)
					{
						var f = (Deer)t.Entities.FirstOrDefault(e => e is Deer);
						if (f != null && !f.IsImproved)
							return true;
					}
				}
				return false;
			}
		}

		/// <summary>
		/// Only workers and fishing boats that can move and have at least one charge left can build
		/// improvements.
		/// </summary>
		private bool GetCanBuildAnyImprovement()
		{
			if (CanUnitMove && ChargesLeft > 0)
			{
				if (this is Worker || this is FishingBoat)
					return true;
			}
			return false;
		}

		/// <summary>
		/// Resource features are checked in the order gold, iron, silver, stone, and the first one
		/// present decides. An already improved gold feature returns false even if iron is also on
		/// the tile. Unimproved hills count only when none of the four is present.
		/// </summary>
		public bool CanBuildMine
		{
			get
			{
				if (this.GetCanBuildAnyImprovement() && this.IsInsideFriendlyBorders)
				{
					Tile t = MC.Curr.World.GetTileAt(LocationX, LocationY);
					if (t != null)
					{
						var gold = (GoldFeature)t.Entities.FirstOrDefault(e => e is GoldFeature);
						if (gold != null && !gold.IsImproved)
							return true;
						else if (gold != null && gold.IsImproved)
							return false;

						var iron = (IronFeautre)t.Entities.FirstOrDefault(e => e is IronFeautre);
						if (iron != null && !iron.IsImproved)
							return true;
						else if (iron != null && iron.IsImproved)
							return false;

						var silver = (SilverFeature)t.Entities.FirstOrDefault(e => e is SilverFeature);
						if (silver != null && !silver.IsImproved)
							return true;
						else if (silver != null && silver.IsImproved)
							return false;

						var stone = (StoneFeautre)t.Entities.FirstOrDefault(e => e is StoneFeautre);
						if (stone != null && !stone.IsImproved)
							return true;
						else if (stone != null && stone.IsImproved)
							return false;

						var hills = (Hills)t.Entities.FirstOrDefault(e => e is Hills);
						if (hills != null && !hills.IsImproved)
							return true;
					}
				}
				return false;
			}
		}

		/// <summary>
		/// A carrier qualifies only while its inventory has fewer entries than Capacity.
		/// </summary>
		public bool CanCarryUnits
		{
			get
			{
				if (IsCarrier)
					if (this.IsSpaceLeft)
						return true;
				return false;
			}
		}

		public bool IsOnCityTile
		{
			get
			{
				if (AttachedToTile != null)
					return AttachedToTile.Entities.Any(e => e is City);
				return false;
			}
		}

		/// <summary>
		/// Counts inventory entries, not the item counts stored in them, so each carried unit takes
		/// one slot.
		/// </summary>
		public int CurrentCapacity { get { return this.Inventory.Items.Count; } }
		public bool IsSpaceLeft { get { return CurrentCapacity < Capacity; } }

		public UnitEntity TargetedUnit { get; internal set; }
		public Tile CarryOffTile { get; internal set; }
		public City HidedCityBar { get; internal set; }

		/// <summary>
		/// Compares the tile owner's ID with CivilizationID, not with the AssignedCivilization
		/// reference, so both must be kept in step, as AssignCivilization does.
		/// </summary>
		public bool IsInsideFriendlyBorders
		{
			get
			{
				return (AttachedToTile != null && AttachedToTile.CivilizationOwner != null && AttachedToTile.CivilizationOwner.ID == this.CivilizationID);
			}
		}

		public bool IsSkippingTurn { get; set; }

		/// <summary>
		/// For example, HP 5 out of InitialHP 20 gives 0.25, which UpdateUnitBar draws red.
		/// </summary>
		public float HealthRatio { get { return this.HP / InitialHP; } }

		public Boolean HasPath
		{
			get
			{
				if (CurrentPath != null && CurrentPathNode < CurrentPath.Count)
					return true;
				return false;
			}
		}

		/// <summary>
		/// Also true when no AI destination is set.
		/// </summary>
		public bool AIDestinationReached
		{
			get
			{
				if (AIDestinationPoint == null || ((LocationX == AIDestinationPoint.X) && (LocationY == AIDestinationPoint.Y)))
					return true;

				return false;
			}
		}
		public Location AIDestinationPoint { get; internal set; }
		public bool HasOrders { get; internal set; }

		/// <summary>
		/// Unlike the other build checks, this needs no friendly borders, only a tile without a
		/// road or city.
		/// </summary>
		public bool CanBuildRoad
		{
			get
			{
				if (this.GetCanBuildAnyImprovement())
				{
					if (AttachedToTile.HasRoad || AttachedToTile.HasCity)
						return false;
					return true;
				}
				return false;
			}
		}

		public bool CanBuildFish
		{
			get
			{
				if (this.GetCanBuildAnyImprovement() && this.IsInsideFriendlyBorders)
				{
					Tile t = MC.Curr.World.GetTileAt(LocationX, LocationY);
					if (t != null)
					{
						var f = (Fishes)t.Entities.FirstOrDefault(e => e is Fishes);
						if (f != null && !f.IsImproved)
							return true;
					}
				}
				return false;
			}
		}

		/// <summary>
		/// Boards carryUnit when the carrier has a free slot, this unit is not a city and is not
		/// the carrier itself. It costs 1 move, hides the unit, stores it in the carrier's
		/// inventory, detaches it from its tile and moves it to the carrier's position. It returns
		/// false and changes nothing if any condition fails.
		/// </summary>
		internal bool CarryOn(UnitEntity carryUnit)
		{
			if (carryUnit.CanCarryUnits)
				if (!(this is City))
					if (carryUnit != this)
					{
						SubstractMoves(1);
						this.Sprite.Visible = false;
						this.Visible = false;
						this.CarriedOn = carryUnit;
						carryUnit.Inventory.AddItem(this, 1, -1, false);
						if (AttachedToTile != null)
							Detatch(AttachedToTile);
						this.Node.Position = carryUnit.Node.Position;
						return true;
					}
			return false;
		}

		/// <summary>
		/// Does nothing unless the unit is being carried. Otherwise it wakes the unit, takes it out
		/// of the carrier's inventory, charges 1 move, shows it again and reveals fog at its
		/// current tile.
		/// </summary>
		internal void CarryOff()
		{
			if (CarriedOn != null)
			{
				Wake();
				CarriedOn.Inventory.RemoveItem(this, 1, false);
				this.IsSelected = false;
				SubstractMoves(1);
				CarriedOn = null;
				this.Visible = true;
				this.Sprite.Visible = true;
				MC.Curr.World.CurrentChunk.RevealFogOfWar(LocationX, LocationY, VisibilityRange, AssignedCivilization);
			}
		}

		/// <summary>
		/// Subtracts moves and clamps the result at 0: 1 move minus a cost of 2 leaves 0, not -1.
		/// </summary>
		private void SubstractMoves(float v)
		{
			MovesLeft -= v;
			if (MovesLeft < 0)
				MovesLeft = 0;
		}

		/// <summary>
		/// The unit's own Visible flag overrides whatever visibility the base computed, so hidden
		/// stacked or carried units stay hidden.
		/// </summary>
		internal override void UpdateVisibility(float minX, float maxX, float minY, float maxY)
		{
			base.UpdateVisibility(minX, maxX, minY, maxY);
			this.Node.Visible = this.Visible;
			UpdateUnitBar();
		}

		public void ResetDesiredLocation()
		{
			DesiredLocation = new CCPoint(0, 0);
		}

		public void Stop()
		{
			VelocityX = 0;
			VelocityY = 0;
			AccelerationY = 0;
			AccelerationX = 0;
		}

		public void ApplyInput(bool jumpPressed)
		{
			if (jumpPressed && IsOnGround)
				PerformJump();
		}

		/// <summary>
		/// Fish never jump. A JumpVelocity of 0 means the default upward velocity of 300.
		/// </summary>
		public virtual void PerformJump()
		{
			if(this is Fish)
				return;
			if (JumpVelocity == 0)
				VelocityY = 300;
			else
				VelocityY = JumpVelocity;

			IsJumping = true;
			IsFalling = true;
		}

		public bool IsFalling
		{
			get;
			set;
		}
		public int JumpVelocity
		{
			get;
			set;
		}

		/// <summary>
		/// Casts a line from the unit's position plus the from offset to the target tile's pixel
		/// position (loc*32). It checks the eight neighbours and the current tile, leaving out the
		/// target tile. Each tile covers a 32x32 square centred on its node. The first passable,
		/// non-background tile the line crosses makes the result false. Debug info draws the line
		/// in red and tints crossed tiles. Any exception also yields false.
		/// </summary>
		internal bool CanReach(CCPoint from, Location loc)
		{
			var reachable = true;
			try
			{
				Tile targetTile = MC.Curr.World.GetTile(loc.X, loc.Y);

				Point start = new Point((int)(Node.Position.X + from.X), (int)(Node.Position.Y + from.Y));
				Point finish = new Point(loc.X * 32, loc.Y * 32);
				if (MC.Curr.ShowDebugInfo)
				{
					CCPoint startCC = new CCPoint(start.X, start.Y) - Node.PositionWorldspace;
					CCPoint finishCC = new CCPoint(finish.X, finish.Y) - Node.PositionWorldspace;

					if (drawDebug == null)
					{
						drawDebug = new CCDrawNode();
						Node.AddChild(drawDebug, 0);
					}

					this.drawDebug.Clear();
					this.drawDebug.DrawLine(startCC, finishCC, 1, new CCColor4B(255, 0, 0, 255));
				}

				var list = MC.Curr.World.GetSurroundingTilesDiagonal(LocationX, LocationY, 1, false, false);
				list.Remove(targetTile);
				var current = MC.Curr.World.GetTileAt(LocationX, LocationY);
				if (current != null)
					list.Add(current);

				byte total = 0;
				foreach (var t in list)
				{
					if (t.IsPassable && !t.IsBackground)
					{
						Rectangle rec = new Rectangle((int)t.Node.Position.X - 16, (int)t.Node.Position.Y - 16, 32, 32);
						if (Geometry.LineIntersectsRect(start, finish, rec))
						{
							total++;
							if (MC.Curr.ShowDebugInfo)
								t.Sprite.Color = new CCColor3B(255, 0, 0);
						}
						if (total > 0)
							return false;
					}
				}
			}
			catch (Exception ex) { MC.Curr.LogException(ex); reachable = false; }

			return reachable;
		}

		/// <summary>
		/// Casts a line from the offset start along twice the vector and looks at tiles within two
		/// tiles. It keeps destroyable tiles that are either foreground or non-natural background,
		/// and that the line crosses. Of those, it returns the closest that is more than 32 pixels
		/// away and passes CanReach. A straight neighbour at exactly 32 pixels is excluded, while a
		/// diagonal one at about 45 pixels is allowed. It returns null when nothing qualifies or on
		/// an exception.
		/// </summary>
		internal Tile GetRaytracedTile(CCPoint from, CCVector2 vector)
		{
			try
			{
				Point start = new Point((int)(Node.Position.X + from.X), (int)(Node.Position.Y + from.Y));
				Point end = new Point((int)(Node.Position.X + from.X + vector.X * 2f), (int)(Node.Position.Y + from.Y + vector.Y * 2f));

				var list = MC.Curr.World.GetSurroundingTilesDiagonal(LocationX, LocationY, 2, false, false);
				Tile target = null;
				float previousDistance = 99999;
				foreach (var t in list)
				{
					if(t.Node != null)
					if (t.IsDestroyable)
						if (!t.IsBackground || t.IsBackground && !t.IsNatural)
					{
						Rectangle rec = new Rectangle((int)t.Node.Position.X - 16, (int)t.Node.Position.Y - 16, 32, 32);
						if (Geometry.LineIntersectsRect(start, end, rec))
						{
							float dist = CCPoint.Distance(this.Node.Position, t.Node.Position);
							Location to = new Location(t.Node.Position);
							if (dist < previousDistance && dist > 32 && CanReach(new CCPoint(0, 0), to))
							{
								target = t;
								previousDistance = dist;
							}
						}
					}
				}
				return target;
			}
			catch (Exception ex) { MC.Curr.LogException(ex); }
			return null;
		}

		/// <summary>
		/// Plays only while the unit has moves left; units that can swim use a different sound.
		/// </summary>
		public void PlayFightSound()
		{
			if (MovesLeft > 0)
			{
				if (this.CanSwim)
					MC.Curr.PlaySound("explodemini", 0.7f);
				else
					MC.Curr.PlaySound("Soundmaker - new_hits_4", 0.7f);
			}
		}

		/// <summary>
		/// Only on human turns. If the unit stands in the area a nearby city's bar covers, that bar
		/// is hidden and remembered; a bar hidden earlier is shown again once the unit is no longer
		/// under one.
		/// </summary>
		public void HideNearbyCityBar()
		{
			if (MC.Curr.World.CurrentCivTurn.PlayerType == PlayerType.AI)
				return;
			var c = GetClosestCity(2);
			bool isUnderCity = false;
			if (c != null)
				isUnderCity = IsUnderCityBar(c);
			if (HidedCityBar != null && !isUnderCity)
			{
				HidedCityBar.ShowBar();
				HidedCityBar = null;
			}

			if (isUnderCity)
			{
				c.HideBar();
				HidedCityBar = c;
			}
		}

		/// <summary>
		/// The area covered is the city's row and the row above, within 2 columns either side. A
		/// city at (10, 5) covers (12, 6) but not (13, 6).
		/// </summary>
		private bool IsUnderCityBar(City city)
		{
			int x = AttachedToTile.LocalX;
			int y = AttachedToTile.LocalY;
			int cx = city.LocationX;
			int cy = city.LocationY;
			if (y == cy + 1 || y == cy)
				if (x >= cx - 2 && x <= cx + 2)
					return true;
			return false;
		}

		/// <summary>
		/// Fish are skipped. Once a second while fully in lava it emits a short smoke burst 26
		/// pixels ahead of the unit's facing direction; with Center facing the burst goes to the
		/// scene origin.
		/// </summary>
		private void PerformUnderwaterBreathing(float seconds)
		{
			if(this is Fish)
				return;
			underWaterBreathingTimer += seconds;
			if (IsFullyInLava && underWaterBreathingTimer > 1)
			{
				underWaterBreathingTimer = 0;

				CCPoint position = CCPoint.Zero;
				if (CurrentFacingDir == Direction.Left)
					position = Node.Position + new CCPoint(-26, 0);
				if (CurrentFacingDir == Direction.Right)
					position = Node.Position + new CCPoint(26, 0);

				CCParticleSmoke pe = new CCParticleSmoke(position);
				pe.Duration = 1f;
				pe.StartSize = 0.1f;
				pe.EndSize = 0.5f;
				pe.Speed = 40;
				pe.StartRadius = 0.1f;
				pe.EndRadius = 1f;
				pe.EndRadius = 16;
				pe.Life = 0.1f;
				pe.EndColor = new CCColor4F(50f, 47f, 226f, 255f);
				pe.StartColor = new CCColor4F(50f, 47f, 226f, 255f);
				pe.TotalParticles = 10;
				pe.AutoRemoveOnFinish = true;
				GameplayLayer.AddChild(pe, 0);
			}
		}

		/// <summary>
		/// Only the cursor and non-animal friendly NPCs collect items. Unattached takeable non-unit
		/// entities within 32 pixels on both axes are taken whole into the inventory. Physics
		/// entities within 57.6 pixels have twice the offset toward the collector added to their
		/// velocity: an item 40 pixels to the left gains +80 X velocity. Removal happens after the
		/// loop so the world's entity collection is not changed while it is enumerated. The
		/// lightmap is rebuilt once if any taken item emitted light.
		/// </summary>
		private void TakeNearbyEntities()
		{
			if (this is GameCursor || (this is FriendlyNPC && !(this as FriendlyNPC).IsAnimal))
			{
				var toDestroy = new List<GameEntity>();
				foreach (var e in MC.Curr.World.CurrentEntities)
				{
					if (!(e is UnitEntity))
						if (e.IsTakeable)
							if (!e.IsAttached)
							{
								float distX = Math.Abs(e.Node.PositionX - this.Node.PositionX);
								float distY = Math.Abs(e.Node.PositionY - this.Node.PositionY);

								if (distX < 32 && distY < 32)
								{
									if (this is GameCursor)
										MC.Curr.PlaySound("mypop", 0.7f);
									toDestroy.Add(e);
									Inventory.AddItem(e, (int)e.Count, -1, true);
								}
								else
									if (e is PhysicsEntity && distX < 57.6 && distY < 57.6)
								{
									var coll = this.Node.Position - e.Node.Position;
									var phys = (PhysicsEntity)e;
									phys.VelocityX += coll.X * 2f;
									phys.VelocityY += coll.Y * 2f;
								}
							}
					
				}
				bool needsLightmapUpdate = false;
				for (int i = 0; i < toDestroy.Count; i++)
				{
					if (toDestroy[i].LightEmitting.LightValue > 0)
						needsLightmapUpdate = true;
					MC.Curr.World.RemoveEntity(toDestroy[i]);
				}

				if (needsLightmapUpdate)
					MC.Curr.World.CurrentChunk.UpdateLightmap();
			}
		}

		/// <summary>
		/// If the unit is not yet on a ladder, it looks for one on its tile or the tile below. If
		/// the unit's direction relative to the ladder matches the ladder's direction, it snaps to
		/// the ladder's column, or the column beside it for side ladders, one row higher when
		/// approached from the top. It then picks the climbing direction from actionPoint: with
		/// LocationY 5, an action Y of 5 climbs up (6 &gt; 5), Y 4 holds in the centre and lower
		/// values climb down.
		/// </summary>
		public void Climb(Location actionPoint)
		{
			if (!IsClimbing && !IsOnLadder(Node.Position))
			{
				var l = (Ladder)MC.Curr.World.GetFirstEntityAt(LocationX, LocationY, typeof(Ladder));
				if (l == null)
					l = (Ladder)MC.Curr.World.GetFirstEntityAt(LocationX, LocationY - 1, typeof(Ladder));
				if (l != null)
				{
					var v = GetDirectionRelativeTo(l.LocationX, l.LocationY);
					if (l != null && l.Direction == v.Item1)
					{
						var y = l.LocationY;
						if (v.Item2 == Direction.Top)
							y++;
						if (l.Direction == Direction.Center)
							SetLoc(l.LocationX, y);
						else if (l.Direction == Direction.Left)
							SetLoc(l.LocationX - 1, y);
						else if (l.Direction == Direction.Right)
							SetLoc(l.LocationX + 1, y);						
						Stop();
					}
				}
			}

			if (IsOnLadder(Node.Position))
			{
				if (actionPoint.Y + 1 > LocationY)
				{
					ClimbingDirection = Direction.Top;
					IsClimbing = true;
				}
				else if (actionPoint.Y + 1 == LocationY)
				{
					ClimbingDirection = Direction.Center;
					IsClimbing = true;
				}
				else
				{
					ClimbingDirection = Direction.Bottom;
					IsClimbing = true;
				}
			}
		}

		/// <summary>
		/// Adds the restored amount and clamps at InitialHP, so healing never exceeds full health.
		/// </summary>
		internal void RestoreHP(float usageRestoresHP)
		{
			float hp = HP + usageRestoresHP;
			if (hp > InitialHP)
				hp = InitialHP;
			HP = hp;
		}

		/// <summary>
		/// Runs only when the unit can move or is boarding or leaving a carrier. It ends hit
		/// recoil, applies fall damage, then steers toward DesiredLocation, returning early when no
		/// target is set (except for a DPad-controlled cursor). Within 16 pixels on both axes it
		/// finishes boarding or unloading. It also detects being stuck or overshooting and drops
		/// the target in those cases.
		/// </summary>
		private void PerformMoving(float seconds)
		{
			if (CanUnitMove || TargetedUnit != null || CarryOffTile != null)						
			{
				if (IsHit && hitAnimationTime < 0.5)
				{
					IsLoopingAnimation = false;
					VelocityX *= 0.1f;
					AccelerationX = 0;
					IsHit = false;
				}

				IsJumping = false;

				#region Fall damage

				// Fall damage scales with landing speed: below -170 plays a step sound, below -390
				// one hit, below -500 a second, and at -600 or lower a third. A landing at -550
				// deals two hits. Hits without an attacker use the base damage.
				if (ApplyFallDamage && IsFalling)
				{
					if(ImpactVelocityY < -170)
						PlayFootstepsSound(seconds, true);
					if (ImpactVelocityY < -390)
					{
						Hit(null, null);
						if (ImpactVelocityY < -500)
							Hit(null, null, false);
						if (ImpactVelocityY <= -600)
							Hit(null, null, false);
					}
				}
				#endregion

				#region Pathfinding
				var controller = MC.Curr.Options.ControllerType == ControllerType.DPad && this is GameCursor;
				if (!DesiredLocationSet() && !controller)
					return;

				var diffX = DesiredLocation.X - Node.Position.X;
				var diffY = DesiredLocation.Y - Node.Position.Y;

				if (DesiredLocation.X < Node.Position.X && Node.Position.X < PreviousPosition.X)
					DistanceTravelledLastSecond += PreviousPosition.X - Node.Position.X;
				if (DesiredLocation.X > Node.Position.X && Node.Position.X > PreviousPosition.X)
					DistanceTravelledLastSecond += Node.Position.X - PreviousPosition.X;
				if (Math.Abs(diffX) < 16 && Math.Abs(diffY) < 16)
				{
					// A unit boards its target and hands selection to the carrier. Cities never
					// board, and only a Cog may board a city.
					if (this.TargetedUnit != null && !(this is City) && (this is Cog || !(this.TargetedUnit is City)))
					{
						CarryOn(TargetedUnit);
						UnSelect();
						TargetedUnit.Select();
						TargetedUnit = null;
						Stop();
						ResetDesiredLocation();
					}
					else if (CarryOffTile != null)
					{
						Attach(CarryOffTile);
						SetLoc(CarryOffTile.LocalX, CarryOffTile.LocalY);
						CarryOffTile = null;
						Stop();
						ResetDesiredLocation();
						this.HasOrders = false;
						ProcessAI();
					}
				}

				// When the unit moved away from the target since the last frame, progress is reset
				// and horizontal acceleration reversed.
				if ((DesiredLocation.X < Node.Position.X && PreviousPosition.X < Node.Position.X) ||
					(DesiredLocation.X > Node.Position.X && PreviousPosition.X > Node.Position.X))
				{ DistanceTravelledLastSecond = 0; AccelerationX = -AccelerationX; }
				int mod = diffX > 0 ? 1 : -1;

				var c = MC.Curr.World.GetChunkAt(LocationX + mod);
				distanceTravelledSecondCounter += seconds;
				if (distanceTravelledSecondCounter >= 1)
				{
					if (DistanceTravelledLastSecond <= 5)
						ResetDesiredLocation();
					DistanceTravelledLastSecond = 0;
					distanceTravelledSecondCounter = 0;
				}
				PreviousPosition = Node.Position;
				// Units steer until within 16 pixels of the target on an axis, or 4 pixels for
				// enemies and friendly NPCs, so those settle more precisely.
				float treeshold = 16;
				if (this is Enemy || this is FriendlyNPC)
					treeshold = 4;
				if (controller || DesiredLocationSet() && (Math.Abs(diffX) > treeshold || Math.Abs(diffY) > treeshold))
					if (!IsHit)
					{
						var facingDirection = CurrentFacingDir;
						float speed = this.MaxSpeed;

						// Every unit steers at 170 here, whatever its MaxSpeed.
						speed = 170;

						if (diffX < -treeshold)
							VelocityX = -speed;
						else if (diffX > treeshold)
							VelocityX = speed;
						else
							VelocityX = 0;

						if (diffY < -treeshold)
							VelocityY = -speed;
						else if (diffY > treeshold)
							VelocityY = speed;
						else
							VelocityY = 0;

						if (this is GameCursor)
						{
							VelocityX = 0;
							VelocityY = 0;
						}

						// Outside boarding and unloading, a blocked step in the facing direction
						// drops the target and halts horizontal motion.
						if(CarryOffTile == null)
						if (TargetedUnit == null)
							if (CurrentFacingDir != Direction.Center)
								if (!CanMove(CurrentFacingDir, true))
								{
									this.ResetDesiredLocation();
									VelocityX = 0;
									AccelerationX = 0;
									IsLoopingAnimation = false;
								}

						// Overshooting the target in the direction of travel stops the unit and
						// drops the target.
						if (!controller)
							if ((Node.Position.X > DesiredLocation.X && CurrentFacingDir == Direction.Right && VelocityX > 0.1) ||
								(Node.Position.X < DesiredLocation.X && CurrentFacingDir == Direction.Left && VelocityX < -0.1))
							{
								VelocityX = 0;
								ResetDesiredLocation();
							}
					}

				#endregion
			}
		}

		private void ProcessAI()
		{
			if(MC.Curr.World.CurrentCivTurn.PlayerType == PlayerType.AI)
				MC.Curr.World.CurrentCivTurn.ProcessAI();
		}

		/// <summary>
		/// Only left-side and right-side directions can ever pass; all other directions return
		/// false. A side is open when it has no tile at foot level or one above. A single tile at
		/// foot level with nothing at the next two levels is also open, as a step up. A tile at
		/// (x+1, y+1) blocks moving right.
		/// </summary>
		public bool CanMove(Direction direction, bool skipBackgroundTiles = false)
		{
			int x = LocationX;
			int y = LocationY;
			switch (direction)
			{
				case Direction.BottomLeft:
				case Direction.Left:
				case Direction.TopLeft:
					if (MC.Curr.World.IsThereSomeTile(x - 1, y, skipBackgroundTiles) || MC.Curr.World.IsThereSomeTile(x - 1, y + 1, skipBackgroundTiles))
					{
						if (!(MC.Curr.World.IsThereSomeTile(x - 1, y + 1, skipBackgroundTiles) || MC.Curr.World.IsThereSomeTile(x - 1, y + 2, skipBackgroundTiles)))
							return true;
						return false;
					}
					return true;
				case Direction.BottomRight:
				case Direction.Right:
				case Direction.TopRight:
					if (MC.Curr.World.IsThereSomeTile(x + 1, y, skipBackgroundTiles) || MC.Curr.World.IsThereSomeTile(x + 1, y + 1, skipBackgroundTiles))
					{
						if (!(MC.Curr.World.IsThereSomeTile(x + 1, y + 1, skipBackgroundTiles) || MC.Curr.World.IsThereSomeTile(x + 1, y + 2, skipBackgroundTiles)))
							return true;
						return false;
					}
					return true;
			}
			return false;
		}

		internal override void Hit(UnitEntity attacker, GameEntity weapon = null, bool playHitSound = true)
		{
			// A hit with no attacker (a fall or fire) does the plain damage of an untooled hit. A
			// unit without moves deals no damage; cities attack regardless of moves. The
			// attacker's remaining moves are always spent.
			if (attacker == null)
				base.Hit(attacker, weapon, playHitSound);
			else if (attacker.MovesLeft > 0 || attacker is City)
			{
				if (playHitSound && !string.IsNullOrEmpty(this.hitSound))
					MC.Curr.PlaySound(this.hitSound, MC.Curr.GetVolumeRelatedToPlayer(this.Node.Position));
				attacker.SubstractMoves(attacker.MovesLeft);
				// Damage is attacker Strength divided by defender Strength times the tile's
				// defence multiplier, then times a random 5 to 10. Attacker 2 against defender 1
				// on a 1.5 tile gives about 1.33, so 6.7 to 13.3 damage.
				float damage = ((attacker.ApplyAttackBonus(this) / ApplyDefendBonus(attacker)) * CCRandom.GetRandomFloat(5, 10));
				this.HP -= damage;
				CCParticleSmoke blood = new CCParticleSmoke(Node.Position);
				blood.BlendFunc = new CCBlendFunc(770, 771);
				blood.Duration = 0.5f;
				blood.Speed = 1f;
				blood.Life = 0.1f;
				blood.Scale = 0.25f;
				blood.TotalParticles = 5;
				blood.AutoRemoveOnFinish = true;
				MC.Curr.World.Node.AddChild(blood, 999999999);
				// A human-owned target that is hit is made visible and woken so the player sees
				// the attack.
				if (AssignedCivilization != null && AssignedCivilization.PlayerType == PlayerType.Human)
				{
					this.Visible = true;
					this.Node.Visible = true;
					Wake();
				}
				UpdateHP(attacker);

				UpdateUnitBar();
			}
		}

		private float ApplyDefendBonus(UnitEntity attacker)
		{
			float mult = GetDefenseMultiplier();
			float bonus = Strength * mult;
			return bonus;
		}

		/// <summary>
		/// An unattached unit defends at a multiplier of 1.
		/// </summary>
		private float GetDefenseMultiplier()
		{
			float val = 1;
			if (AttachedToTile != null)
				val = AttachedToTile.TotalDefenseMultiplier;
			return val;
		}

		private float ApplyAttackBonus(UnitEntity defender)
		{
			return Strength;
		}

		/// <summary>
		/// Starts a 0.2 second punch facing the dig point and selects the punch animation at once,
		/// without running the timer down.
		/// </summary>
		internal void Punch(CCPoint digPoint)
		{
			this.punchAnimationTimer = 0.2f;
			IsPunching = true;
			if (digPoint.X < Node.PositionX)
				CurrentFacingDir = Direction.Left;
			else
				CurrentFacingDir = Direction.Right;
			AssignAnimation(0);
		}

		public void UpdateUnitBar()
		{
			// The bar is drawn anew: the lines of an earlier health are cleared first.
			this.UnitDrawBar.Clear();
			// The grey background runs from -15 to 15. The health line ends at HealthRatio*31 -
			// 16: full health reaches 15, half health about -0.5. At 25% health or less it is
			// drawn red.
			this.UnitDrawBar.DrawLine(new CCPoint(-15, -2), new CCPoint(15, -2), 1, new CCColor4B(20, 20, 20, 255));

			var barLength = (this.HealthRatio * 31);
			var color = new CCColor4B(0, 200, 0, 150);
			if (HealthRatio <= 0.25)
				color = new CCColor4B(200, 0, 0, 150);
			this.UnitDrawBar.DrawLine(new CCPoint(-15, -2), new CCPoint(barLength - 16, -2), 1, color);

			// Cities never show the unit bar; other units show it only while Visible.
			if(this is City)
				this.UnitBar.Visible = false;
			else
				this.UnitBar.Visible = Visible;
			if (AssignedCivilization != null)
				this.UnitCivMarker.Color = new CCColor3B(this.AssignedCivilization.CivColor);
		}

		/// <summary>
		/// Units that cannot move are halted first. In water or lava, units with a swim animation
		/// swim. A running punch plays, and this call counts its timer down. Otherwise a speed
		/// above 4 in either direction walks, and anything slower shows the idle animation for the
		/// facing direction, keeping the current animation when the unit has no idle animations.
		/// </summary>
		public virtual void AssignAnimation(float seconds)
		{
			if (!CanUnitMove)
				Stop();
			if ((IsInWater || IsInLava) && this.swimLeftAnimation != null)
			{
				IsLoopingAnimation = true;
				if (CurrentFacingDir == Direction.Left)
					CurrentAnimation = swimLeftAnimation;
				else
					CurrentAnimation = swimRightAnimation;
			}
			else if (IsPunching)
			{
				if (CurrentFacingDir == Direction.Left)
					CurrentAnimation = punchLeftAnimation;
				else
					CurrentAnimation = punchRightAnimation;
				this.punchAnimationTimer -= seconds;
				if (this.punchAnimationTimer < 0)
					IsPunching = false;
				idleTime = 0;
			}
			else
			{
				if (VelocityX > 4)
				{
					CurrentAnimation = walkRightAnimation;
					IsLoopingAnimation = true;
				}
				else if (VelocityX < -4)
				{
					CurrentAnimation = walkLeftAnimation;
					IsLoopingAnimation = true;
				}
				else
				{
					if (this.idleRightAnimation != null || this.idleLeftAnimation != null)
						if (CurrentFacingDir == Direction.Right)
							CurrentAnimation = idleRightAnimation;
						else
							CurrentAnimation = idleLeftAnimation;
				}
			}
		}

		/// <summary>
		/// Enemies are skipped. The item is hidden while climbing or in water. Once a second the
		/// inventory's current item is compared by type name with the equipped one; a change builds
		/// a new entity of that type, scaled 0.25 when its sprite is larger than 32 pixels and 0.3
		/// otherwise, replacing the previous one. When nothing is held, only the cursor and
		/// settlers clear the holder. The position is updated every frame.
		/// </summary>
		private void UpdateEquippedItem(float seconds)
		{
			if (this is Enemy)
				return;
			if (IsClimbing || IsInWater || IsFullyInWater)
				equippedNode.Visible = false;
			else
				equippedNode.Visible = true;

			if (timeSinceLastItemUpdate > 1)
			{
				timeSinceLastItemUpdate = 0;
				if (this.Inventory.CurrentItem != null)
				{
					if ((EquipedItem != null && EquipedItem.GetType().ToString() != this.Inventory.CurrentItem.ItemType) || EquipedItem == null)
					{
						equippedNode.Visible = true;
						GameEntity newEntity = (GameEntity)Activator.CreateInstance(Assembly.GetExecutingAssembly().GetName().Name, this.Inventory.CurrentItem.ItemType).Unwrap();
						newEntity.IsInitialized = false;
						newEntity.Initialize();
						newEntity.IsAttached = true;
						if (newEntity.Sprite.ContentSize.Width > 32 || newEntity.Sprite.ContentSize.Height > 32)
							equippedNode.Scale = 0.25f;
						else
							equippedNode.Scale = 0.3f;
						equippedNode.RemoveAllChildren(false);
						equippedNode.AddChild(newEntity.Node, 999999999);

						this.EquipedItem = newEntity;
					}
				}
				else
				{
					EquipedItem = null;
					if (this is GameCursor || this is Settler)
						equippedNode.RemoveAllChildren(false);
				}
			}

			timeSinceLastItemUpdate += seconds;
			UpdateEquippedItemPosition();
		}

		/// <summary>
		/// Places the item at the frame's hand point, measured from the frame centre. When facing
		/// left in a non-idle animation the point is mirrored and the sprite flipped. With a
		/// 20-pixel frame and hand X 14, the offset is +4 facing right and -4 facing left. Items
		/// larger than 32 pixels are shifted 10 pixels further right.
		/// </summary>
		private void UpdateEquippedItemPosition()
		{
			if (EquipedItem != null)
			{
				var frame = CurrentAnimation.CurrentFrame;
				if (frame == null)
					return;
				float x = frame.HandPositionX;
				float y = frame.HandPositionY;

				var sourceRectangleHalfWidth = frame.SourceRectangle.Size.Width * 0.5f;
				var sourceRectangleHalfHeight = frame.SourceRectangle.Size.Height * 0.5f;

				var vectorToCenterX = EquipedItem.Sprite.ContentSize.Width * 0.5f * EquipedItem.Node.ScaleX / Node.ScaleX;
				var vectorToCenterY = EquipedItem.Sprite.ContentSize.Height * 0.5f * EquipedItem.Node.ScaleY / Node.ScaleY;

				x = x - sourceRectangleHalfWidth;
				y = y - sourceRectangleHalfHeight;
				EquipedItem.ApplyLight(CurrentLight);
				if (CurrentAnimation != idleLeftAnimation && CurrentAnimation != idleRightAnimation)
				{
					if (CurrentFacingDir == Direction.Left)
					{
						x = frame.SourceRectangle.Size.Width - frame.HandPositionX - sourceRectangleHalfWidth;

						if (EquipedItem.Sprite.ScaleX > 0)
							EquipedItem.Sprite.ScaleX *= -1;
					}
					else
					{
						if (EquipedItem.Sprite.ScaleX < 0)
							EquipedItem.Sprite.ScaleX *= -1;
					}
				}

				if (EquipedItem.Sprite.ContentSize.Width > 32 || EquipedItem.Sprite.ContentSize.Height > 32)
					x += 10;
				equippedNode.Position = new CCPoint(x, y);
			}
		}

		/// <summary>
		/// True only when more than 375 ms have passed since LastTimeAction; the class never
		/// updates that time itself.
		/// </summary>
		internal bool CanDoAction()
		{
			if ((DateTime.Now - LastTimeAction).TotalMilliseconds > 375)
				return true;
			return false;
		}

		/// <summary>
		/// Spawns a new entity for each inventory entry except crafting tools, at the unit's tile,
		/// spread by up to 16 pixels sideways. It then removes those entries from last to first so
		/// each removal leaves the indices still to visit unchanged.
		/// </summary>
		public void DropAllItems()
		{
			foreach (var i in this.Inventory.Items)
			{
				GameEntity newEntity = (GameEntity)Activator.CreateInstance(Assembly.GetExecutingAssembly().GetName().Name, i.ItemType).Unwrap();
				if (!(newEntity is CraftingTool))
				{
					newEntity.Count = i.Count;
					MC.Curr.World.AddEntity(newEntity, LocationX, LocationY);
					newEntity.Node.PositionX += CCRandom.GetRandomFloat(-16, 16);
				}
			}

			for (int i = this.Inventory.Items.Count - 1; i >= 0; i--)
				if (!(this.Inventory.Items[i].Entity is CraftingTool))
					this.Inventory.RemoveItem(this.Inventory.Items[i].Entity, this.Inventory.Items[i].Count, false);
		}

		/// <summary>
		/// Sets both the reference and the ID, which other checks compare separately. The marker
		/// recolour needs the node created by Initialize.
		/// </summary>
		internal virtual void AssignCivilization(Civilization civ)
		{
			AssignedCivilization = civ;
			CivilizationID = civ.ID;
			UnitCivMarker.Color = new CCColor3B(civ.CivColor);
		}

		/// <summary>
		/// Reads the whole sheet texture, copies the sprite's rectangle into a new texture of the
		/// sprite's size and replaces pixels of one exact key colour with the civilization colour.
		/// Writes past the end of the buffer are skipped by the bounds check. Finally the sprite is
		/// pointed at the new texture with a rectangle starting at the origin.
		/// </summary>
		private void ColorizeSprite(Civilization civ)
		{
			var pixels = new Microsoft.Xna.Framework.Color[(int)sprite.ContentSize.Width * (int)sprite.ContentSize.Height];
			var sheetPixels = new Microsoft.Xna.Framework.Color[(int)sprite.Texture.ContentSizeInPixels.Width * (int)sprite.Texture.ContentSizeInPixels.Height];
			sprite.SpriteFrame.Texture.XNATexture.GetData<Microsoft.Xna.Framework.Color>(sheetPixels);
			var originX = (int)sprite.SpriteFrame.TextureRectInPixels.MinX;
			var maxX = (int)sprite.SpriteFrame.TextureRectInPixels.MaxX;
			var originY = (int)sprite.SpriteFrame.TextureRectInPixels.MinY;
			var maxY = (int)sprite.SpriteFrame.TextureRectInPixels.MaxY;
			var x = 0;
			var y = 0;
			Microsoft.Xna.Framework.Color xnaColor = new Microsoft.Xna.Framework.Color();
			for (int px = originX; px < maxX; px++)
			{
				for (int py = originY; py < maxY; py++)
				{
					var index = (py * (int)sprite.Texture.ContentSizeInPixels.Width) + px;
					if (sheetPixels[index].R == 62 && sheetPixels[index].G == 154 && sheetPixels[index].B == 218)
						xnaColor = civ.CivColor;
					else
						xnaColor = sheetPixels[index];
					var pixelIndex = (y * (int)sprite.ContentSize.Width) + x;
					if (pixelIndex < pixels.Length)
						pixels[pixelIndex] = xnaColor;
					x++;
				}
				x = 0;
				y++;
			}
			CCSprite coloredSprite = new CCSprite(new CCTexture2D((int)sprite.ContentSize.Width, (int)sprite.ContentSize.Height));
			coloredSprite.Texture.XNATexture.SetData(pixels);
			sprite.Texture = coloredSprite.Texture;
			sprite.TextureRectInPixels = new CCRect(0, 0, sprite.ContentSize.Width, sprite.ContentSize.Height);
		}
	}
}
