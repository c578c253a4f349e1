/*
 * Models one map cell: its terrain type and flags (set by Initialize), gameplay data such as
 * yields, movement cost, hit points, culture influence and owner, the entities standing on it, and
 * the CocosSharp sprites that draw it. Draw builds the node and sprites lazily. GetMaskId turns
 * the four neighbours into a 4-bit mask (left 8, bottom 4, right 2, top 1) used for terrain edges,
 * and the fog and border drawing build the same kind of mask. Fluid tiles move FilledState
 * downward and average it sideways on throttled ticks, and animate a bobbing surface. Culture
 * spreads outward through ProcessBordersGrowth, which calls AddCultureInfluence, CalculateOwner
 * and ChangeOwner. All of it reads and writes the shared world reached through MC.Curr.World and
 * the tile's chunk.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CocosSharp;
using Fenvivel;
using Fenvivel.Entities.GameEntities;
using Fenvivel.Entities.GameEntities.Tools;
using Fenvivel.Shared.Entities;
using Fenvivel.Shared.Entities.GameEntities;
using Fenvivel.Utils;
using ResourceYield = Fenvivel.Shared.Entities.GameEntities.TerrainFeatures.ResourceYield;

namespace Fenvivel.Entities
{
	/// <summary>
	/// Fields marked NonSerialized (nodes, sprites, animations, cached masks and flags) come back
	/// as defaults after deserialization and are rebuilt on demand. Draw recreates the node when it
	/// is null, and GetAdjacentTiles recreates its dictionary when it is null. World coordinates,
	/// yields, influence, HP and owner are serialized.
	/// </summary>
	[Serializable]
	public class Tile : IDisposable
	{
		/// <summary>
		/// Null means unclaimed. ClaimTile only takes a tile while this is null, and DrawBorder
		/// returns at once for an unowned tile.
		/// </summary>
		public Civilization CivilizationOwner;
		[NonSerialized]
		public DateTime LastTimeVisible = DateTime.Now;
		public string Name;
		[NonSerialized]
		public CCNode Node;

		/// <summary>
		/// Defaults to true. Initialize sets it for every listed type, but types that reach its
		/// default branch keep whatever value the field already had.
		/// </summary>
		public bool IsFlammable = true;

		public string HitSound;

		[NonSerialized]
		public CCSprite Sprite;

		[NonSerialized]
		private CCColor3B SpriteColor;

		/// <summary>
		/// Fill fraction of a fluid tile, kept between 0 and 1 by the transfers in
		/// PerformFluidLogic, which never move more than 1 minus the receiver's level.
		/// SetFluidFillLevel uses it directly as the sprite's vertical scale.
		/// </summary>
		public float FilledState;

		[NonSerialized]
		public List<VisualNode> VisualNodes;

		/// <summary>
		/// World-space column. Fluid logic, PositionX and the wave code use worldX/worldY, while
		/// chunk arrays are indexed with LocalX/LocalY.
		/// </summary>
		public int worldX;

		public int worldY;

		/// <summary>
		/// Culture influence per civilization, created lazily by AddCultureInfluence and
		/// SubtractInfluence. TotalInfluence and CalculateOwner read it without creating it, so
		/// AddCultureInfluence must run first.
		/// </summary>
		public List<CivInfluence> CivInfluences;

		/// <summary>
		/// Backing list for Entities, created on first access when missing, including after
		/// deserialization.
		/// </summary>
		private List<GameEntity> entityList;

		[NonSerialized]
		private CCPoint position = CCPoint.Zero;

		[NonSerialized]
		private CCColor3B punchColor = CCColor3B.Black;

		public bool IsPassable { get; set; }

		public bool IsDestroyable { get; set; }

		public bool IsNatural { get; set; }

		public bool IsBackground { get; set; }

		/// <summary>
		/// Base terrain yield set by Initialize. The Yield property adds the yields of terrain
		/// features on top of it.
		/// </summary>
		public ResourceYield yield = new ResourceYield();
		/// <summary>
		/// All-zero (transparent) means "take the colour from the template tile of this type" in
		/// MapColor. Only land and water types give it a colour in Initialize.
		/// </summary>
		[NonSerialized]

		private CCColor4B mapColor = CCColor4B.Transparent;

		/// <summary>
		/// Terrain share of TerrainCultureModifier, which adds it to 1 and to the entities'
		/// modifiers. It raises the minimum influence CalculateOwner requires.
		/// </summary>
		private float terrainCultureModifier;

		/// <summary>
		/// When the tile has no improvable feature, this flag makes CanBeImproved true as long as
		/// no road exists yet.
		/// </summary>
		public bool AIBuildRoadHere;

		public bool IsWater;

		public bool IsOnFire;

		public Light LightEmitting;

		public bool ToRemove;

		[NonSerialized]
		public bool TileYieldsGenerated;

		[NonSerialized]
		public CCNode TileYields;

		public bool IsFluid;

		[NonSerialized]
		public bool FluidLevelSet;

		[NonSerialized]
		private DateTime timeSinceLastPerformed = DateTime.Now;

		/// <summary>
		/// Number of extra calls PerformFluidLogic waits between full runs. It drops to 2 whenever
		/// fluid moves or the tile becomes the surface, grows by 1 for each run while the tile is
		/// covered, and is capped at 16.
		/// </summary>
		private int maxFluidFrameskip = 8;

		private int fluidLogicFrameskip;

		/// <summary>
		/// True until SetFluidFillLevel first stores a level, so a freshly created, still empty
		/// fluid tile isn't removed before it receives fluid.
		/// </summary>
		private bool IsNew = true;

		/// <summary>
		/// Starts at 33 so the first animation tick (34 &gt; 32) computes the wave height right
		/// away; after that it runs every 33 ticks.
		/// </summary>
		private int fluidAnimationLogicFrameskip = 33;

		/// <summary>
		/// Counter for the phase sync with neighbours, which runs every 17 surface ticks.
		/// </summary>
		private int fluidAnimationLogicFrameskip2 = 8;

		private float lavaSplashTimer;

		private int leavesAnimationFrame;

		/// <summary>
		/// -1 never equals a computed mask (0..15), so the first DrawFOW always builds a fog
		/// sprite.
		/// </summary>
		private int currentFowMaskId = -1;

		/// <summary>
		/// Same sentinel for DrawBorder: the first call always creates the border sprite.
		/// </summary>
		private int currentBorderMaskId = -1;
		[NonSerialized]
		public CCSprite FowSprite;

		[NonSerialized]
		public CCSprite BorderSprite;
		[NonSerialized]
		private CCRepeatForever animateAction;
		private bool animationRunning;
		[NonSerialized]
		private CCAnimation waterAnimation;
		[NonSerialized]
		private CCAnimation coastAnimation;
		[NonSerialized]
		private Dictionary<Direction, Tile> adjacentTiles = new Dictionary<Direction, Tile>();
		[NonSerialized]
		private string adjacentTilesKey = "";
		[NonSerialized]
		public bool PeriodSet;
		[NonSerialized]
		private int maskId = -1;
		/// <summary>
		/// Chosen in Draw from the tile type and applied to Node.ZOrder at the end of Draw.
		/// </summary>
		private int zOrder;
		[NonSerialized]
		private CCAnimate animate;

		[NonSerialized]
		private bool maskAdded;

		/// <summary>
		/// Layering rank used by IsSimilar: a tile treats any neighbour with a lower Priority as
		/// similar. Initialize sets GrassLand 0, Plains 1, Tundra 2, Polar 3, Desert 5, Coast 9 and
		/// Water 10.
		/// </summary>
		public byte Priority;

		/// <summary>
		/// Crack stage shown, from 0 (none) to 3. It only rises in UpdateDestroyingImage and is
		/// reset by Regenerate.
		/// </summary>
		private byte currentDestroyingLevel;

		[NonSerialized]
		private CCSprite destroyingSprite;

		private DateTime lastTimeDestroyed;

		[NonSerialized]
		public bool ColorSet;

		/// <summary>
		/// Parameterless constructor. It doesn't call Initialize, so every type-dependent field
		/// keeps its default until Initialize is called.
		/// </summary>
		public Tile()
		{
			Highlighted = false;


			if (entityList == null)
				entityList = new List<GameEntity>();
		}

		/// <summary>
		/// Shows this tile's yield overlay while the player's selected unit is the city that owns
		/// the tile; otherwise it removes any overlay that is still up.
		/// </summary>
		public void Update()
		{
			// The three nested checks are needed because CityOwner is only compared after
			// confirming the selection is a City.
			if (MC.Curr.World.PlayerCiv.SelectedUnit != null)
				if (MC.Curr.World.PlayerCiv.SelectedUnit is City)
					if (CityOwner == MC.Curr.World.PlayerCiv.SelectedUnit)
					{ //Si la ciudad seleccionada es de este tile
						GenerateTileYields();
						return;
					}


			// The chunk's TileYieldsNode holds every tile's overlay. Only the first tile that
			// clears its flag after a deselection empties that shared node and resets the chunk
			// flag; the others only reset their own flag.
			if (TileYieldsGenerated) //Si todavia no se limpiaron la info de tiles generadas 
			{
				TileYieldsGenerated = false;
				if (MC.Curr.World.CurrentChunk.TileYieldsGenerated)
				{
					MC.Curr.World.CurrentChunk.TileYieldsGenerated = false;
					MC.Curr.World.CurrentChunk.TileYieldsNode.RemoveAllChildren(true);
				}
			}
		}

		/// <summary>
		/// Makes e the only visible unit in this tile's stack. Cities are never hidden, and each
		/// unit has three visibility flags (entity, Node and Sprite) that all have to change
		/// together.
		/// </summary>
		internal void HideAllUnitsExcept(UnitEntity e)
		{

			try
			{
                
					foreach (var entity in Entities)
						if (entity is UnitEntity && !(entity is City))
							if (entity != e)
							{ //Ocultamos todas las entidades que NO sean ciudades.
								(entity as UnitEntity).Visible = false;
								(entity as UnitEntity).Node.Visible = false;
								(entity as UnitEntity).Sprite.Visible = false;
							}

					// e is shown even when it isn't in this tile's Entities.
					e.Visible = true; //Mostramos la entidad pasada como parametro
					e.Node.Visible = true;
					e.Sprite.Visible = true;
				
			}
			catch (Exception)
			{
				//oculto este failure por que sucede si la Entities de este tile se modifican a mitar del for.
			}
		}

		/// <summary>
		/// Reveals only the first non-city unit in Entities. Together with
		/// PutUnitAtTheEndOfEntityList this cycles through a stack of units.
		/// </summary>
		internal void ShowFirstInStack()
		{

			foreach (var entity in Entities)
				if (entity is UnitEntity && !(entity is City))
				{
					(entity as UnitEntity).Visible = true;
					(entity as UnitEntity).Node.Visible = true;
					(entity as UnitEntity).Sprite.Visible = true;
					// Stops after one unit so the rest of the stack keeps its visibility.
					break;
				}
		}

		/// <summary>
		/// Moves the tapped unit to the end of the list, so the next ShowFirstInStack reveals a
		/// different unit. A unit that isn't in the list is simply appended.
		/// </summary>
		internal void PutUnitAtTheEndOfEntityList(UnitEntity tappedUnit)
		{

			// The lock only orders this against other code that locks the same list instance.
			lock (Entities)
			{
				Entities.Remove(tappedUnit);
				Entities.Add(tappedUnit);
			}
		}

		/// <summary>
		/// Builds the yield overlay: one small node per resource type, stacked under a container at
		/// the tile's position on the chunk's shared TileYieldsNode. The layout depends on how many
		/// resource types there are: 1 is centred, 2 or 3 form a single column, 4 or more form a
		/// two-column grid, and linearAlignment forces a single column.
		/// </summary>
		public void GenerateTileYields(bool linearAlignment = false)
		{
            
				if (!TileYieldsGenerated)
				{

					// Only the children of the old overlay are removed here; the new container is
					// created and added separately below.
					if (TileYields != null)
						TileYields.RemoveAllChildren(true);
					TileYields = new CCNode();
					TileYields.Position = Node.Position;

					MC.Curr.World.CurrentChunk.TileYieldsNode.AddChild(TileYields, 999999999);

					// Yield returns a fresh object, so the granary changes below only affect this
					// local copy. For example, base food 2 plus a granary with food 3, minus 2,
					// shows 3 food.
					var resourceYield = Yield;

					// City is the city standing on this tile, so the granary bonus only appears on
					// a city's own tile.
					if (City != null)
					{
						var granary = City.Buildings.FirstOrDefault(y => y is Granary);
						if (granary != null)
						{
							resourceYield += granary.Yield;
							resourceYield.Food.Count -= 2;
						}
					}


					var resources = resourceYield.GetAll();

					// Defaults for the grid layout: the first column at x -10 and the first row at
					// y 8, with columns 16 apart and rows 20 apart.
					float x = -10;
					float y = 8;
					float px = 16;
					float py = 20;

					if (resources.Count == 1)
					{
						x = 0;
						y = 0;
					}

					else if (resources.Count == 2)
					{
						x = 0;
						y = 6;
						py = 19.2f / 1.5f;
					}
					else if (resources.Count == 3)
					{
						x = 0;
						y = 10;
						py = 10;
					}

					// Single column from y 0 downward in steps of 16 / 1.5, about 10.67.
					if (linearAlignment)
					{
						x = 0;
						y = 0;
						px = 0;
						py = 16 / 1.5f;
					}


					int renglon = 0;

					foreach (var resource in resources)
					{
						var node = GetResourceYieldSprite(resource); // un node con sprites de los recursos dentro.
						if (linearAlignment)
							node.PositionX = 0;
						else if (resource.Count < 5)
						{
							// Shifts small icon groups left to roughly centre them: with Count 3
							// and px 16, the offset is 2 × 2.4 = 4.8, so icons spaced 6 apart
							// start at x - 4.8.
							node.PositionX = (float)(x - ((resource.Count - 1) * (px * 0.15)));
						}
						else
							node.PositionX = 0;
						node.PositionY = y;
						TileYields.AddChild(node, 999999999);
						// In the grid, x moves to the second column. In the column layouts it is
						// reset just below.
						x += px;
						renglon++;
						if (linearAlignment)
						{
							x = 0;
							y -= py;
						}
						else if (resources.Count == 2 || resources.Count == 3)
						{
							x = 0;
							y -= py;
						}
						else
						{
							// After two icons the grid wraps: 4 resources land at (-10, 8), (6,
							// 8), (-10, -12) and (6, -12).
							if (renglon > 1)
							{
								renglon = 0;
								x = -10;
								y -= py;
							}
						}
					}

					// Both flags are needed: the tile flag stops rebuilding, and the chunk flag
					// lets Update clear the shared node.
					MC.Curr.World.CurrentChunk.TileYieldsGenerated = true;
					TileYieldsGenerated = true;
				}
            
		}

		/// <summary>
		/// With fewer than 5 units of a resource, draws one icon per unit at scale 0.75, spaced 6
		/// apart. With 5 or more it draws a single icon scaled by 1 + 0.25 × (5 − Count): 1.0 at 5,
		/// 0.75 at 6, 0.5 at 7. Icons are fully opaque when the tile is worked, otherwise opacity
		/// is 75 of 255.
		/// </summary>
		private CCNode GetResourceYieldSprite(StorageResource resource)
		{ //Aca se crea el node prinsipal de la tile con sus recursos y growth.
			var node = new CCNode();
			resource.Initialize();
			if (resource.Count < 5)
			{
				float acum = 0;
				for (int i = 0; i < resource.Count; i++)
				{
					var sprite = new CCSprite(resource.Sprite.SpriteFrame);
					sprite.Scale = 0.75f;
					if (IsWorked)
						sprite.Opacity = 255;
					else
						sprite.Opacity = 75;
					sprite.PositionX = acum;
					node.AddChild(sprite, 0);
					acum += 6;
				}
			}
			else
			{
				var sprite = new CCSprite(resource.Sprite.SpriteFrame);
				if (IsWorked)
					sprite.Opacity = 255;
				else
					sprite.Opacity = 75;
				sprite.Scale = 1 + (0.25f * (5 - resource.Count));
				node.AddChild(sprite, 0);
			}
			return node;
		}

		/// <summary>
		/// Sets the chunk before Initialize, because the chunk is what later mask and removal calls
		/// read.
		/// </summary>
		public Tile(Blocks tileType, Chunk chunk)
		{
			CurrentChunk = chunk;

			if (entityList == null)
				entityList = new List<GameEntity>();

			Initialize(tileType);
			if (Node != null)
				Node.Visible = false;
		}

		/// <summary>
		/// Per-frame callback that Draw schedules for leaf tiles. It does nothing while the game
		/// isn't playing. Once the node is hidden it unschedules every callback on the node, so the
		/// leaves stop swaying until something schedules them again.
		/// </summary>
		protected void PerformActivity(float seconds)
		{
			try
			{
				if (!GameController.Scene.GamePlaying)
					return;

				timeSinceLastPerformed = DateTime.Now;
				if (Node != null && Node.Visible)
				{
					if (TileType == Blocks.Leafes)  //removia las hojas de los arboles 
						PerformLeavesAnimation(seconds);
				}
				else if (Node != null)
					Node.UnscheduleAll();
			}
			catch (Exception e)
			{ //Controlo excepcion
				// Exceptions are shown rather than thrown, so a failing tile doesn't break the
				// scheduler loop.
				MC.Curr.ShowException(e);
			}
		}

		/// <summary>
		/// Order matters: the surface is animated first, then fluid moves, and only the topmost
		/// lava tile can splash. Visibility is checked again after the logic step because that step
		/// may add, change or remove tiles.
		/// </summary>
		private void PerformFluidActivity(float seconds)
		{
			try
			{
				if (IsFluid)
					if (Node != null && Node.Visible)
					{
						PerformFluidAnimation(seconds);
						PerformFluidLogic();

						if (Node != null && Node.Visible)
							if (TileType == Blocks.Lava)
								if (IsTopFluid)
									PerformLavaSplash(seconds);
					}
			}
			catch (Exception e)
			{
				MC.Curr.ShowException(e);
			}
		}

		/// <summary>
		/// One throttled step of the fluid simulation. It first pours as much as fits into the cell
		/// below (creating a fluid tile in an empty or background cell), then averages the level
		/// with the left and right cells of the same fluid, creating them in the same way. A tile
		/// that has drained and has already had a level set removes itself from its chunk.
		/// </summary>
		public void PerformFluidLogic()
		{
			try
			{
				timeSinceLastPerformed = DateTime.Now;
				// The counter advances on every call, so a full run happens once it exceeds
				// maxFluidFrameskip, every maxFluidFrameskip + 1 calls.
				fluidLogicFrameskip++;

				if (Sprite == null) //Siempre me setea la transparencia a cero para no usarla mas.
					return;

				if (fluidLogicFrameskip > maxFluidFrameskip)
				{
					fluidLogicFrameskip = 0;
					var top = MC.Curr.World.GetTileAt(worldX, worldY + 1);
					// The tile is the surface when the cell above is missing, void or background.
					// Surface tiles get a wave phase and the fastest tick rate, while covered
					// tiles flatten their sprite and slow down one step per run.
					if (top == null || top.TileType == Blocks.Void || top.IsBackground == true)
					{
						IsTopFluid = true;
						SetFluidPeriod();
						maxFluidFrameskip = 2;
					}
					else
					{
						IsTopFluid = false;
						if (Sprite != null)
							Sprite.PositionY = 0;
						maxFluidFrameskip++;
					}

					// Levels of 0.001 or less count as empty, which stops endless transfers of
					// tiny amounts.
					if (FilledState > 0.001)
					{
						var belowTile = MC.Curr.World.GetTileAt(worldX, worldY - 1);

						// The cell below takes fluid when it is missing, void, background, or the
						// same fluid and not yet full (&& binds tighter than ||).
						if (belowTile == null || belowTile != null && (belowTile.TileType == Blocks.Void || belowTile.IsBackground == true || belowTile.TileType == TileType && belowTile.FilledState < 1))
						{
							// A new tile is passed its own current level. The difference is 0, so
							// SetFluidFillLevel only marks it as set.
							if (belowTile == null || belowTile.TileType != TileType)
							{
								belowTile = MC.Curr.World.AddTileAt(worldX, worldY - 1, TileType);
								if (belowTile != null)
									belowTile.SetFluidFillLevel(belowTile.FilledState, top);
							}

							// Transfer example: this 0.6 and below 0.7 leaves 0.3 free, so 0.3
							// moves and the levels become 0.3 and 1.0. With this at 0.2, all 0.2
							// moves down and this tile reaches 0.
							var availableSpace = 1f;

							if (belowTile != null)
							{
								availableSpace = 1 - belowTile.FilledState;

								var amountToAdd = 0f;
								if (FilledState >= availableSpace)
									amountToAdd = availableSpace;
								else
									amountToAdd = FilledState;
								FilledState -= amountToAdd;
								if (belowTile != null)
									belowTile.FilledState += amountToAdd;

								if (amountToAdd > 0)
									maxFluidFrameskip = 2;
							}
						}

						// Sideways levelling. A neighbour counts toward the average only when it
						// is, or has just become, the same fluid. Example: this 0.9, left 0.3,
						// right newly created at 0 gives (0.9 + 0.3 + 0) / 3 = 0.4 for all three.
						var left = MC.Curr.World.GetTileAt(worldX - 1, worldY);
						var right = MC.Curr.World.GetTileAt(worldX + 1, worldY);
						var avgLevel = FilledState;
						float tilesCount = 1;



						var leftTileActive = false;
						if (left == null || left != null && (left.TileType == Blocks.Void || left.IsBackground == true || left.TileType == TileType))
						{
							if (left == null || left.TileType != TileType)
							{
								left = MC.Curr.World.AddTileAt(worldX - 1, worldY, TileType);
								if (left != null)
									left.SetFluidFillLevel(left.FilledState, top);
							}


							if (left != null && left.TileType == TileType)
							{
								avgLevel += left.FilledState;
								tilesCount++;
								leftTileActive = true;
							}
						}

						var rightTileActive = false;
						if (right == null || right != null && (right.TileType == Blocks.Void || right.IsBackground == true || right.TileType == TileType))
						{
							if (right == null || right.TileType != TileType)
							{
								right = MC.Curr.World.AddTileAt(worldX + 1, worldY, TileType);
								if (right != null)
									right.SetFluidFillLevel(right.FilledState, top);
							}

							if (right != null && right.TileType == TileType)
							{
								avgLevel += right.FilledState;
								tilesCount++;
								rightTileActive = true;
							}

							// Keeps the surface waves in step by giving same-fluid neighbours that
							// have no phase yet one from their own column.
							if (IsTopFluid)
							{
								if (left != null && left.TileType == TileType && left.PeriodSet == false)
									left.SetFluidPeriod();
								if (right != null && right.TileType == TileType && right.PeriodSet == false)
									right.SetFluidPeriod();
							}
						}

						avgLevel /= tilesCount;

						// SetFluidFillLevel ignores changes of 0.01 or less, matching the
						// threshold used for the neighbours below.
						SetFluidFillLevel(avgLevel, top);
						// A neighbour is only rewritten, and the fast tick rate only restored,
						// when it differs from the average by more than 0.01.
						if (leftTileActive)
							if (left != null)
								if (Math.Abs(left.FilledState - avgLevel) > 0.01f)
								{
									left.SetFluidFillLevel(avgLevel, top);
									maxFluidFrameskip = 2;
								}
						if (rightTileActive)
							if (right != null)
								if (Math.Abs(right.FilledState - avgLevel) > 0.01f)
								{
									right.SetFluidFillLevel(avgLevel, top);
									maxFluidFrameskip = 2;
								}
					}
					else if (!IsNew)
					{
						CurrentChunk.RemoveTile(this, true);
					}
				}


				// Cap on the wait between runs, reached by covered, still tiles after repeated
				// slowdowns.
				if (maxFluidFrameskip > 16)
					maxFluidFrameskip = 16;
			}
			catch (Exception e)
			{
				MC.Curr.ShowException(e);
			}
		}

		/// <summary>
		/// Occasional lava particles above the surface. After more than 1 second has accumulated,
		/// each call has about a 5-in-1000 chance. The timer only resets on success, so every later
		/// call rolls until one hits. A splash needs an empty, background or impassable cell above.
		/// </summary>
		private void PerformLavaSplash(float seconds)
		{
			lavaSplashTimer += seconds;
			if (lavaSplashTimer > 1)
			{
				if (CCRandom.GetRandomInt(0, 1000) < 5)
				{
					lavaSplashTimer = 0;
					var top = MC.Curr.World.GetTileAt(worldX, worldY + 1);
					if (top == null || top.IsBackground == true || top.IsPassable == false)
					{
						// 5 to 10 particles, launched upward at 60% of a speed from 150 to 200,
						// starting 16 above the tile centre behind other nodes (ZOrder -200).
						var particlesCount = CCRandom.GetRandomInt(5, 10);
						var speed = CCRandom.GetRandomFloat(150, 200);
						var particle = new Particles(Node.Position, new CCColor3B(253, 51, 0), new CCColor3B(253, 118, 0),
							particlesCount, new CCPoint(0, speed * 0.6f), 2f, 4, 32, 1f, false, 16, "Particle");
						particle.Node.PositionY += 16;
						particle.ZOrder = -200;
						particle.Start();
					}
				}
			}
		}

		/// <summary>
		/// Stores and draws a fluid level. Changes of 0.01 or less are ignored but still mark the
		/// level as set. With set false, the sprite is redrawn from the current level without
		/// storing the new one. A tile covered by the same fluid is drawn full height; otherwise it
		/// is scaled and shifted down.
		/// </summary>
		public void SetFluidFillLevel(float fillLevel, Tile top = null, bool set = true)
		{

			// A tile already above 0.1 is made visible before the level test, so it stays shown
			// even when the level is unchanged.
			if (FilledState > 0.1f)
				Sprite.Visible = true;

			if (fillLevel != FilledState || !FluidLevelSet)
			{
				if (Math.Abs(fillLevel - FilledState) > 0.01f)
				{
					if (fillLevel != FilledState && set)
					{
						FilledState = fillLevel;
						IsNew = false;
					}

					if (Node != null)
						if (Sprite != null)
							if (top != null && top.TileType == TileType)
							{
								Sprite.ScaleY = 1;
								Sprite.PositionY = 0;
								if (VisualNodes != null && VisualNodes.Count > 0)
								{
									VisualNodes[0].Sprite.ScaleY = 1;
									VisualNodes[0].Sprite.PositionY = 0;
								}
								Sprite.Visible = true;
								Node.Visible = true;
							}
							else
							{
								if (FilledState > 0.1f || fillLevel > 0.1f)
								{
									// The sprite sits at the bottom of the cell: level 0.5 gives
									// ScaleY 0.5 and PositionY -(0.5 × 20) = -10.
									Sprite.ScaleY = FilledState;
									Sprite.PositionY = -(1 - FilledState) * 20;
									Sprite.Visible = true;
									Node.Visible = true;
								}
								else
									if (Sprite != null)
										Sprite.Visible = false;
							}
				}

				// Marks that a level was applied, so the next call with an equal level skips all
				// work.
				FluidLevelSet = true;
			}
		}

		/// <summary>
		/// Sways each leaf node on every second call. Its speed grows by 0.1 per step up to 0.25,
		/// it turns until it passes ±MaxRotation (8 to 15, set in Draw), then stops and reverses.
		/// For example, from 0 toward +10 the steps are 0.1, 0.2, 0.25, 0.25 and so on.
		/// </summary>
		private void PerformLeavesAnimation(float seconds)
		{

			if (VisualNodes == null)
				return;

			leavesAnimationFrame++;
			if (leavesAnimationFrame > 1)
			{
				leavesAnimationFrame = 0;
				foreach (var visualNode in VisualNodes)
				{
					visualNode.RotationSpeed += 0.1f;
					if (visualNode.RotationSpeed > 0.25f)
						visualNode.RotationSpeed = 0.25f;
					if (visualNode.RotationDir > 0)
						visualNode.Rotation += visualNode.RotationSpeed;
					else
						visualNode.Rotation -= visualNode.RotationSpeed;
					if (visualNode.Rotation > visualNode.MaxRotation)
					{
						visualNode.RotationDir = -1;
						visualNode.RotationSpeed = 0;
					}
					else if (visualNode.Rotation < -visualNode.MaxRotation)
					{
						visualNode.RotationDir = 1;
						visualNode.RotationSpeed = 0;
					}
					visualNode.Sprite.Rotation = visualNode.Rotation;
				}
			}
		}

		/// <summary>
		/// Bobs the surface of a fluid tile. The visual node's PositionY moves between 0 and
		/// MaxPositionY, and the tile node is placed MaxPositionY below its row plus that offset,
		/// the same formula the PositionY property uses. Covered tiles don't animate.
		/// </summary>
		private void PerformFluidAnimation(float seconds)
		{
			
			if (IsTopFluid)
			{
				foreach (var visualNode in VisualNodes)
				{
					// The increment equals the cap, so the step is 0.1 on every call, including
					// the first call after a reversal resets the speed to 0.
					visualNode.MoveYSpeed += 0.1f; //Para las olaas


					if (visualNode.MoveYSpeed > 0.1f) //velocidad de las olas!!
						visualNode.MoveYSpeed = 0.1f;
					if (visualNode.MoveYDir > 0)
						visualNode.PositionY += visualNode.MoveYSpeed;
					else
						visualNode.PositionY -= visualNode.MoveYSpeed;

					// Crossing the crest or the floor reverses direction and zeroes the speed.
					if (visualNode.PositionY > visualNode.MaxPositionY)
					{ //Altura de las olas!!
						visualNode.MoveYDir = -1;
						visualNode.MoveYSpeed = 0;
					}
					else if (visualNode.PositionY <= 0)
					{ //Altura de las olas!!
						visualNode.MoveYDir = 1;
						visualNode.MoveYSpeed = 0;
					}


					if (Node != null)
						Node.PositionY = (worldY * GConst.TileHeight) - visualNode.MaxPositionY + visualNode.PositionY;

				}

				// Wave height is recomputed every 33 surface ticks, because it scans up to 128
				// columns.
				fluidAnimationLogicFrameskip++;
				if (fluidAnimationLogicFrameskip > 32)
				{
					DetermineWavesHeight();
					fluidAnimationLogicFrameskip = 0;
				}


				//Movimiento de las olas 
				fluidAnimationLogicFrameskip2++;
				if (fluidAnimationLogicFrameskip2 > 16)
				{
					UpdatePeriodFromAdjacentFluid();
					fluidAnimationLogicFrameskip2 = 0;
				}
			}
		}

		/// <summary>
		/// Analises nearby tiles and corrects period of the animation.
		/// </summary>
		private void UpdatePeriodFromAdjacentFluid()
		{
			if (IsTopFluid)
			{
				Tile neighbour = MC.Curr.World.GetTileAt(worldX - 1, worldY);
				if (neighbour == null || neighbour.TileType != TileType)
				{
					neighbour = MC.Curr.World.GetTileAt(worldX + 1, worldY);
				}

				if (neighbour != null)
					if (neighbour.VisualNodes != null)
						if (neighbour.VisualNodes.Count > 0)
							if (neighbour.TileType == TileType)
							{
								VisualNode neighbourNode = neighbour.VisualNodes[0];

								if (Math.Abs(neighbourNode.PositionY - VisualNodes[0].PositionY) > 2)
								{
									if (neighbourNode.PositionY < neighbourNode.MaxPositionY)
									{
										VisualNodes[0].PositionY = (neighbourNode.PositionY + VisualNodes[0].PositionY) * 0.5f;
										VisualNodes[0].MoveYDir = neighbourNode.MoveYDir;
									}
									else
									{
										VisualNodes[0].PositionY = (neighbourNode.PositionY + VisualNodes[0].PositionY) * 0.5f;
										VisualNodes[0].MoveYDir = -neighbourNode.MoveYDir;
									}
								}
							}
			}
		}

		/// <summary>
		/// Calculates height of the wave. The deeper the waves is, the higher it is.
		/// </summary>
		private void DetermineWavesHeight()
		{
			if (VisualNodes != null)
				if (VisualNodes.Count > 0)
				{
					int max = 1;

					int offsetX = 1;
					for (int offsetXi = worldX - 1; offsetXi >= worldX - 64; offsetXi--) //Recorremos izquierda para encontrar agua o tierra firme
					{
						int depth = GetDepth(offsetXi);
						if (depth > max)
							max = depth;
						Tile tile = MC.Curr.World.GetTileAt(offsetXi, worldY);
						if (tile == null || tile.TileType != Blocks.Water)
						{
							break;
						}
						offsetX++;
					}


					for (int offsetXi = worldX + 1; offsetXi <= worldX + 64; offsetXi++) //Recorremos derecha para encontrar agua o tierra firme
					{
						int depth = GetDepth(offsetXi);
						if (depth > max)
							max = depth;
						Tile tile = MC.Curr.World.GetTileAt(offsetXi, worldY);
						if (tile == null || tile.TileType != Blocks.Water)
						{
							break;
						}
						offsetX++;
					}

					float a = 4;
					float b = 32;
					var dif = b - a;
					var calculatedMaxHeight = (a) + ((float)offsetX / 100 * dif);
					calculatedMaxHeight = (calculatedMaxHeight) * max / 4; //cuanto mas profundo mas alta va a ser la ola
					if (calculatedMaxHeight > b)
						calculatedMaxHeight = 32;
					VisualNodes[0].MaxPositionY = calculatedMaxHeight;

				}
		}

		/// <summary>
		/// Counts consecutive Water tiles below this row in column ix, starting from 1. Two water
		/// tiles below and then land give 3. The scan stops at row 0.
		/// </summary>
		private int GetDepth(int ix)
		{
			int depth = 1;
			for (int iy = worldY - 1; iy >= 0; iy--) //Recorremos desde donde estamos para abajo y encontramos la profundidad
			{
				Tile w = MC.Curr.World.GetTileAt(ix, iy);
				if (w == null || w.TileType != Blocks.Water)
				{
					break;
				}
				else
				{
					if (w.Node != null)
						if (!w.IsTopFluid)
							SetLocation(worldX, worldY);
				}
				depth++;
			}
			return depth;
		}

		/// <summary>
		/// Tints the tile once for hit feedback. Void and background tiles are skipped. Highlighted
		/// also stops ApplyLight from recolouring unless it is forced.
		/// </summary>
		public void Highlight()
		{
			if (TileType != Blocks.Void)
				if (!IsBackground)
					if (!Highlighted)
					{
						Highlighted = true;
						if (Sprite != null)
							Sprite.Color = new CCColor3B(255, 200, 255);
					}
		}



		/// <summary>
		/// Sets the defaults and then overrides them by terrain type. Fields not reset here (such
		/// as yield, Name, Priority, IsBackground, IsWater, mapColor, terrainCultureModifier and
		/// IsFlammable for unlisted types) keep their previous values when a tile is initialized
		/// again with another type.
		/// </summary>
		public void Initialize(Blocks tileType)
		{
			maskId = -1;
			CanCreateBackgroundTile = false;
			VisualNodes = null;
			HitSound = "134934__sounduser1__punch";
			Highlighted = false;
			TileType = tileType;
			IsVoid = false;
			IsAttachable = true;
			IsNatural = true;
			HP = 1;
			IsDestroyable = true;
			IsLand = false;
			DesroyingSpriteName = "crack{0}.png";
			LightEmitting = new Light(new CCColor3B(0, 0, 0), 0);
			// The high default cost marks a tile as not worth moving through.
			// AdjacentToPassableLand only accepts costs below 10, and the land types here set 1 to
			// 3.
			MovementCost = 999999;
			switch (tileType)
			{



				case Blocks.Void:
					// Void keeps any sprite name it already has.
					if (string.IsNullOrEmpty(SpriteFileName))
						SpriteFileName = "skyBlock.png";
					IsPassable = false;
					IsVoid = true;
					IsDestroyable = false;
					IsAttachable = false;
					IsFlammable = false;
					break;
				case Blocks.Background:
					SpriteFileName = "dirtBlock.png";
					IsBackground = true;
					IsPassable = false;
					IsDestroyable = false;
					IsAttachable = true;
					IsFlammable = false;
					break;
				case Blocks.GrassLand:
					yield.Food.Count = 2;
					Name = "草地";
					Priority = 0;
					IsLand = true;
					mapColor = new CCColor4B(33, 97, 19, 255);
					MovementCost = 1;
					IsFlammable = false;
					HitSound = "Shoveling 3";
					SpriteFileName = "grassDirtBlock.png";
					IsPassable = true;
					HP = 12;
					break;
				case Blocks.Plains:
					yield.Food.Count = 1;
					Name = "平原";
					Priority = 1;
					IsLand = true;
					mapColor = new CCColor4B(88, 104, 23, 255);
					MovementCost = 1;
					IsFlammable = false;
					HitSound = "Shoveling 3";
					SpriteFileName = "backgroundDirtBlock.png";
					IsPassable = true;
					HP = 12;
					break;
				case Blocks.Tundra:
					Name = "苔原";
					terrainCultureModifier = 0.5f;
					Priority = 2;
					mapColor = new CCColor4B(77, 66, 16, 255);
					IsLand = true;
					MovementCost = 1;
					IsFlammable = false;
					HitSound = "Shoveling 3";
					SpriteFileName = "goldBlock.png";
					IsPassable = true;
					HP = 12;
					break;
				case Blocks.Polar:
					Name = "极地";
					terrainCultureModifier = 1;
					Priority = 3;
					mapColor = new CCColor4B(191, 191, 191, 255);
					IsLand = true;
					MovementCost = 2;
					IsFlammable = false;
					HitSound = "Shoveling 3";
					SpriteFileName = "darkGrassDirtBlock.png";
					IsPassable = true;
					HP = 12;
					break;



				case Blocks.Bounds:
					mapColor = new CCColor4B(0, 0, 0, 255);
					IsFlammable = false;
					HitSound = "stone";
					SpriteFileName = "darkDirtBlock.png";
					IsPassable = false;
					HP = 32;
					CanCreateBackgroundTile = true;
					break;
				case Blocks.CobbleStone:
					IsFlammable = false;
					CanCreateBackgroundTile = true;
					HitSound = "stone";
					SpriteFileName = "cobbleStone.png";
					IsPassable = false;
					HP = 12;
					IsNatural = false;
					break;
				case Blocks.Trunk:
					IsFlammable = true;
					HitSound = "240980__sounduser2__wood-chop-01";
					SpriteFileName = "trunk.png";
					IsPassable = false;
					HP = 32;
					DesroyingSpriteName = "trunkCrack{0}.png";
					break;
				case Blocks.TreeSapling:
					IsFlammable = true;
					HitSound = "footsteps-grass";
					SpriteFileName = "treeSapling.png";
					IsPassable = false;
					HP = 2;
					break;
				case Blocks.Leafes:
					IsFlammable = true;
					HitSound = "footsteps-grass";
					SpriteFileName = "leavesBlock.png";
					IsPassable = false;
					HP = 8;
					break;

				case Blocks.Water:
					yield.Food.Count = 1;
					Name = "海洋";
					Priority = 10;
					mapColor = new CCColor4B(9, 38, 84, 255);
					MovementCost = 1;
					IsWater = true;
					IsFlammable = false;
					HitSound = "";
					SpriteFileName = "lava.png";
					IsPassable = true;
					IsDestroyable = false;
					IsAttachable = false;
					HP = 100;
					IsFluid = false;
					break;
				case Blocks.Coast:
					Name = "岸边";
					mapColor = new CCColor4B(53, 103, 168, 255);
					Priority = 9;
					MovementCost = 1;
					IsWater = true;
					IsFlammable = false;
					HitSound = "";
					SpriteFileName = "coast.png";
					IsPassable = true;
					IsDestroyable = false;
					IsAttachable = false;
					HP = 100;
					IsFluid = false;
					break;
				case Blocks.Desert:
					Name = "沙漠";
					terrainCultureModifier = 0.5f;
					Priority = 5;
					mapColor = new CCColor4B(160, 149, 35, 255);
					IsLand = true;
					MovementCost = 3;
					IsFlammable = false;
					HitSound = "Shoveling 3";
					SpriteFileName = "sand.png";
					HP = 4;
					IsPassable = true;
					CanCreateBackgroundTile = true;

					break;
				case Blocks.Iron:
					IsFlammable = false;
					HitSound = "stone";
					SpriteFileName = "ironBlock.png";
					IsPassable = true;
					IsDestroyable = true;
					HP = 48;
					break;
				case Blocks.Coal:
					HitSound = "stone";
					SpriteFileName = "coalBlock.png";
					IsPassable = true;
					IsDestroyable = true;
					HP = 64;
					IsFlammable = false;
					break;
				case Blocks.Plank:
					IsFlammable = true;
					CanCreateBackgroundTile = true;
					HitSound = "240980__sounduser2__wood-chop-01";
					SpriteFileName = "plank.png";
					IsPassable = true;
					HP = 16;
					IsNatural = false;
					break;
				// Types not listed keep the defaults above and become impassable.
				default:
					IsPassable = false;
					break;
			}

			// HP at creation, used for the crack percentages and restored by Regenerate.
			InitialHP = HP;
		}

		/// <summary>
		/// Draws the player's fog overlay; nothing is drawn during an AI turn. Every entity node on
		/// the tile is hidden first. The fog sprite is rebuilt when the neighbour mask changes or
		/// the chunk signals FOWUpdated; otherwise the existing sprite is kept.
		/// </summary>
		internal void DrawFOW()
		{
			if (MC.Curr.World.CurrentCivTurn.PlayerType == PlayerType.AI)
				return;

			if (Entities != null)
			{
				foreach (var gameEntity in Entities)
					gameEntity.Node.Visible = false;
			}



			var currentMaskId = GetMaskIdForFOW();

			if (currentMaskId != currentFowMaskId || CurrentChunk.FOWUpdated)
				if (FowSprite != null)
				{
					Node.RemoveChild(FowSprite, true);

					FowSprite = null;
				}

			if (FowSprite == null)
			{
				// The maskId field read here was just set by GetMaskIdForFOW to the same value as
				// currentMaskId.
				FowSprite = new CCSprite(Tiles.CreateOrGetFowMaskFrame(maskId).SpriteFrame);
				Node.AddChild(FowSprite, 999999999);
				currentFowMaskId = currentMaskId;
			}
		}

		/// <summary>
		/// Draws the border of the owner's territory on the chunk's CivBorders layer. Bits are set
		/// toward neighbours with the same owner or beyond the chunk edge, so 15 is an interior
		/// tile. The sprite is tinted with the civ colour at opacity 200 of 255 and is only rebuilt
		/// when the mask changes.
		/// </summary>
		internal void DrawBorder()
		{
			if (CivilizationOwner == null) return;
			var currentMaskId = GetMaskIdForBorder();

			if (currentMaskId != currentBorderMaskId)
				if (BorderSprite != null)
				{
					BorderSprite.RemoveFromParent(true);

					BorderSprite = null;
				}

			if (BorderSprite == null)
			{
				BorderSprite = new CCSprite(Tiles.CreateOrGetBorderMaskFrame(currentMaskId, CivilizationOwner).SpriteFrame);
				BorderSprite.BlendFunc = CCBlendFunc.AlphaBlend;
				BorderSprite.IsAntialiased = true;
				BorderSprite.Opacity = 200;
				BorderSprite.Color = new CCColor3B(CivilizationOwner.CivColor);
				BorderSprite.Position = Node.Position;
				MC.Curr.World.CurrentChunk.CivBorders.AddChild(BorderSprite, 999999999);
				currentBorderMaskId = currentMaskId;
			}
		}

		internal void RestartActions()
		{
		}

		public void StopActions()
		{
		}

		/// <summary>
		/// Writes the new type into the chunk's byte map too, because GetMaskId and IsSimilar read
		/// neighbours from that map and not from Tile objects.
		/// </summary>
		internal void SetToBackground(Chunk chunk)
		{
			TileType = Blocks.Background;


			var index = chunk.GetIndex(LocalX, LocalY);

			chunk.Map[index] = (byte)TileType;
		}

		/// <summary>
		/// Gives a surface tile a starting wave phase from its column, as a triangle wave with
		/// period 64: x 0 → 0, 16 → half of MaxPositionY, 32 → full, 48 → half again. Neighbouring
		/// columns start close together, so the surface forms a rolling wave. It needs at least one
		/// visual node.
		/// </summary>
		private void SetFluidPeriod()
		{
			if (!PeriodSet)
			{
				VisualNode node = VisualNodes[0];
				int x = Math.Abs(worldX) % 64;
				float length = 32;
				if (x <= length)
					node.PositionY = node.MaxPositionY * (x / length);
				else
					node.PositionY = node.MaxPositionY * ((length - (x - length))) / length;

				PeriodSet = true;
			}
		}

		/// <summary>
		/// Gathers the four neighbours once; later calls keep the first result until the dictionary
		/// is emptied. The key only includes neighbours that exist, in the order left, right, top,
		/// bottom.
		/// </summary>
		public void GetAdjacentTiles()
		{


			if (adjacentTiles == null)
				adjacentTiles = new Dictionary<Direction, Tile>();
			if (adjacentTiles.Count == 0)
			{
				var left = MC.Curr.World.GetTileAt(LocalX - 1, LocalY);
				var right = MC.Curr.World.GetTileAt(LocalX + 1, LocalY);
				var top = MC.Curr.World.GetTileAt(LocalX, LocalY + 1);
				var bottom = MC.Curr.World.GetTileAt(LocalX, LocalY - 1);
				if (left != null)
					adjacentTilesKey += left.TileType + "_";
				if (right != null)
					adjacentTilesKey += right.TileType + "_";
				if (top != null)
					adjacentTilesKey += top.TileType + "_";
				if (bottom != null)
					adjacentTilesKey += bottom.TileType + "_";

				adjacentTiles.Add(Direction.Left, left);
				adjacentTiles.Add(Direction.Right, right);
				adjacentTiles.Add(Direction.Top, top);
				adjacentTiles.Add(Direction.Bottom, bottom);
			}
		}

		public void DrawMask()
		{
			//Evalua cuales de los quatro lados son del mismo tipo
			//Les aplica el color
			//Carga y aplica la mascara de transparencia
			try
			{
				// When the mask is 15 (all neighbours similar) or the tile is Bounds, the plain
				// sprite is used and no masked texture is made. Otherwise the mask frame and
				// masked sprite come from the Tiles caches, keyed by mask and neighbour key.
				if (!maskAdded)
				{
					var maskId = GetMaskId();
					if (maskId == 15 || TileType == Blocks.Bounds)
					{
						Node.AddChild(Sprite, 999999999);
						return;
					}


					GetAdjacentTiles();
					Tiles.CreateOrGetMaskFrame(maskId);
					var texture = Tiles.CreateOrGetMaskedSprite(Sprite, SpriteFileName, maskId, adjacentTiles, adjacentTilesKey, this); //Lo creo si no existe
					Node.AddChild(texture, 999999999);
					maskAdded = true;
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Cached 4-bit mask of similar neighbours read from the chunk's row-major byte map, where
		/// a row is ChunkWidth cells long. Similar left and top only give 8 + 1 = 9, and all four
		/// give 15.
		/// </summary>
		private int GetMaskId()
		{
			if (maskId == -1)
			{
				var index = CurrentChunk.GetIndex(LocalX, LocalY);

				var top = (index + GConst.ChunkWidth < CurrentChunk.Map.Length) && IsSimilar(CurrentChunk.Map[index + GConst.ChunkWidth]) ? 1 : 0;
				var left = (index - 1 > 0) && IsSimilar(CurrentChunk.Map[index - 1]) ? 1 : 0;
				var bottom = (index - GConst.ChunkWidth > 0) && IsSimilar(CurrentChunk.Map[index - GConst.ChunkWidth]) ? 1 : 0;
				var right = (index + 1 < CurrentChunk.Map.Length) && IsSimilar(CurrentChunk.Map[index + 1]) ? 1 : 0;
				maskId = left * 8 + bottom * 4 + right * 2 + top;
			}

			return maskId;
		}

		/// <summary>
		/// Same bit layout as GetMaskId. A bit is 1 when the neighbour lies outside the chunk or
		/// its fog value is 0 or 1, and 0 for any other fog value. The result is stored in the
		/// maskId field that DrawFOW reads.
		/// </summary>
		private int GetMaskIdForFOW()
		{
			var top = (LocalY + 1 < GConst.ChunkHeight) && (MC.Curr.World.PlayerCiv.FogOfWar[LocalX, LocalY + 1] != 0 && MC.Curr.World.PlayerCiv.FogOfWar[LocalX, LocalY + 1] != 1) ? 0 : 1;
			var right = (LocalX + 1 < GConst.ChunkWidth) && (MC.Curr.World.PlayerCiv.FogOfWar[LocalX + 1, LocalY] != 0 && MC.Curr.World.PlayerCiv.FogOfWar[LocalX + 1, LocalY] != 1) ? 0 : 1;
			var bottom = (LocalY - 1 >= 0) && (MC.Curr.World.PlayerCiv.FogOfWar[LocalX, LocalY - 1] != 0 && MC.Curr.World.PlayerCiv.FogOfWar[LocalX, LocalY - 1] != 1) ? 0 : 1;
			var left = (LocalX - 1 >= 0) && (MC.Curr.World.PlayerCiv.FogOfWar[LocalX - 1, LocalY] != 0 && MC.Curr.World.PlayerCiv.FogOfWar[LocalX - 1, LocalY] != 1) ? 0 : 1;

			maskId = left * 8 + bottom * 4 + right * 2 + top;

			return maskId;
		}


		/// <summary>
		/// A bit is 1 when the neighbour has the same owner or lies outside the chunk. Neighbours
		/// are read from the world's current chunk.
		/// </summary>
		private int GetMaskIdForBorder()
		{
			var top = (LocalY + 1 < GConst.ChunkHeight) && (MC.Curr.World.CurrentChunk.TileMap[LocalX, LocalY + 1].CivilizationOwner != CivilizationOwner) ? 0 : 1;
			var right = (LocalX + 1 < GConst.ChunkWidth) && (MC.Curr.World.CurrentChunk.TileMap[LocalX + 1, LocalY].CivilizationOwner != CivilizationOwner) ? 0 : 1;
			var bottom = (LocalY - 1 >= 0) && (MC.Curr.World.CurrentChunk.TileMap[LocalX, LocalY - 1].CivilizationOwner != CivilizationOwner) ? 0 : 1;
			var left = (LocalX - 1 >= 0) && (MC.Curr.World.CurrentChunk.TileMap[LocalX - 1, LocalY].CivilizationOwner != CivilizationOwner) ? 0 : 1;

			return left * 8 + bottom * 4 + right * 2 + top;
		}

		/// <summary>
		/// Compares against the template tile for the byte type, not a live tile. A neighbour is
		/// similar when it is Bounds, the same type, or lower in Priority. So Water (10) treats
		/// Plains (1) as similar, while Plains treats Water as different and gets the edge mask on
		/// that side.
		/// </summary>
		private bool IsSimilar(byte typeId)
		{
			var tile = Tiles.Instance.TempTiles[typeId];
			if (tile.TileType == Blocks.Bounds || TileType == tile.TileType || Priority > tile.Priority)
				return true;
			return false;
		}

		/// <summary>
		/// Lazily builds or rebuilds the drawing. It creates the node if missing or disposed,
		/// builds the sprite(s) by type, attaches them and sets the z-order, then starts the water
		/// or coast animation. Void tiles get a node but no sprite.
		/// </summary>
		public void Draw()
		{
			try
			{
				// A disposed tile gets a new node and must have its colour applied again, which is
				// why ColorSet is cleared.
				if (Node == null || IsDisposed)
				{
					IsDisposed = false;
					ColorSet = false;
					Node = new CCNode();
					MC.Curr.World.Node.AddChild(Node);
					// Backgrounds are drawn at -100 and water at -70, below land (9999999).
					if (IsBackground || TileType == Blocks.Background)
						zOrder = -100; //-100
					else if (TileType == Blocks.Water)
						zOrder = -70; //-70
					else
						zOrder = 9999999;
				}

				if (TileType == Blocks.Void)
					return;

				if (Sprite == null && !string.IsNullOrEmpty(SpriteFileName))
				{
					if (TileType == Blocks.Water)
					{

						VisualNodes = new List<VisualNode>();
						CCSpriteFrame defaultFrame = null;
						waterAnimation = new CCAnimation(); //la animacion del agua 
						var node = new VisualNode();
						for (int i = 0; i < 8; i++) //en fila 560 hay 8 frames de water. 592 en coast
						{
							// Each animation frame is a 32×32 cell, stepping right by 32 along the
							// row. The last frame becomes the initial sprite.
							defaultFrame = new CCSpriteFrame(GameController.SpriteSheet.Frames[0].Texture, new CCRect(32 * i, 560, 32, 32));
							waterAnimation.AddSpriteFrame(defaultFrame);
						}

						node.Sprite = new CCSprite(defaultFrame);
						node.Sprite.BlendFunc = CCBlendFunc.NonPremultiplied;
						node.Sprite.AnchorPoint = CCPoint.AnchorMiddle;
						node.Sprite.IsAntialiased = false;
						VisualNodes.Add(node);
						// Sprite stays null on this path, so the per-type attach block below is
						// skipped for water; its sprite is already on the node at z 1 and is
						// assigned to Sprite when the animation starts.
						Node.AddChild(node.Sprite, 1);

						waterAnimation.DelayPerUnit = 1; //velocidad de la animacion.
					}
					else if (TileType == Blocks.Coast)
					{
						VisualNodes = new List<VisualNode>();
						CCSpriteFrame defaultFrame = null;
						coastAnimation = new CCAnimation();
						for (int i = 0; i < 8; i++) //en fila 560 hay 8 frames de water. 592 en coast
						{
							defaultFrame = new CCSpriteFrame(GameController.SpriteSheet.Frames[0].Texture, new CCRect(32 * i, 592, 32, 32));
							coastAnimation.AddSpriteFrame(defaultFrame);
						}

						var node = new VisualNode();
						node.Sprite = new CCSprite(defaultFrame);
						Sprite = node.Sprite;
						node.Sprite.BlendFunc = CCBlendFunc.NonPremultiplied;
						node.Sprite.AnchorPoint = CCPoint.AnchorMiddle;
						node.Sprite.IsAntialiased = false;
						Sprite = node.Sprite;
						VisualNodes.Add(node);
						Node.AddChild(node.Sprite, 1);
						coastAnimation.DelayPerUnit = 1; //velocidad de la animacion.
					}
					else
					{
						var spriteFrame = Tiles.CreateOrGetSpriteFrame(SpriteFileName);
						if (spriteFrame != null)
						{
							Sprite = new CCSprite(spriteFrame);
							Sprite.Name = SpriteFileName;
							Sprite.BlendFunc = CCBlendFunc.NonPremultiplied;
							Sprite.AnchorPoint = CCPoint.AnchorMiddle;
							Sprite.IsAntialiased = false;
						}
					}

					if (Sprite != null)
						if (TileType == Blocks.Leafes)
						{
							// Three leaf sprites per tile: the main one in place, and two copies
							// with random offsets, rotation and opacity 180 that thicken the
							// foliage. Each copy scales the whole node to 1.5.
							VisualNodes = new List<VisualNode>();
							for (int i = 0; i < 3; i++)
							{
								var node = new VisualNode();
								if (CCRandom.GetRandomInt(0, 100) < 50)
									node.RotationDir = -1;
								else
									node.RotationDir = 1;
								node.MaxRotation = CCRandom.GetRandomFloat(8, 15);
								node.Rotation = 0;
								node.Sprite = MC.Curr.World.GetSprite(SpriteFileName);
								node.Sprite.BlendFunc = CCBlendFunc.NonPremultiplied;
								node.Sprite.AnchorPoint = CCPoint.AnchorMiddle;
								node.Sprite.IsAntialiased = false;
								if (i > 0)
								{
									var xx = CCRandom.GetRandomFloat(-10, 10);
									var yy = CCRandom.GetRandomFloat(-10, 10) - 10;
									node.Sprite.PositionX += xx;
									node.Sprite.PositionY += yy;
									node.Sprite.Rotation = CCRandom.GetRandomFloat(0, 360);
									node.Sprite.Opacity = 180;
									Node.Scale = 1.5f;
									Node.AddChild(node.Sprite, -10);
								}
								else
									Node.AddChild(Sprite, -10);


								VisualNodes.Add(node);
							}

							// Registers PerformActivity every frame for the sway; it unschedules
							// itself once the node is hidden.
							Node.Schedule(PerformActivity);
						}

						else if (TileType == Blocks.Water && Node != null)
						{
							try
							{
								Node.Scale = 1.0f; // para completar el pixel feo del borde
								Node.AddChild(Sprite, 0);
								zOrder = 999999;
								// Pushes the activity timestamp 5 seconds ahead.
								timeSinceLastPerformed = DateTime.Now.AddSeconds(5);
							}
							catch (Exception e)
							{
								MC.Curr.LogException(e);
							}
						}
						else if (TileType == Blocks.Coast && Node != null)
						{
							try
							{
								Node.Scale = 1.0f; // para completar el pixel feo del borde
								zOrder = 999999;
								timeSinceLastPerformed = DateTime.Now.AddSeconds(5);
								DrawMask();
							}
							catch (Exception e)
							{
								MC.Curr.LogException(e);
							}
						}
						else if (TileType == Blocks.Background || IsBackground)
						{ // aca entra para el background tile skyblue
							Node.AddChild(Sprite, 0);
							zOrder = -100;
						}


						else if (TileType == Blocks.Trunk)
							Node.AddChild(Sprite, -1);
						else if (TileType == Blocks.Void)
						{ //este caso no se entra nunca
							zOrder = -70;
						}
						else
						{
							// Only boundary, land and water tiles get edge masks; other solid
							// types are drawn with the plain sprite only through the paths above.
							if (TileType == Blocks.Bounds
									 || IsLand
									 || IsWater)
								if (Sprite != null && Node != null)
									DrawMask();
							zOrder = 9999999;
						}
				}


				Node.ZOrder = zOrder;

				if (TileType == Blocks.Water)
				{
					try
					{
						// A new repeat action is only started when the water sprite has none
						// running, so repeated Draw calls don't stack animations. The CCAnimate is
						// created once and reused.
						if (VisualNodes[0].Sprite.NumberOfRunningActions == 0)
						{
							if (animate == null)
								animate = new CCAnimate(waterAnimation);
							animateAction = new CCRepeatForever(animate);
							Sprite = VisualNodes[0].Sprite;
							Sprite.RunAction(animateAction);
						}
					}
					catch (Exception e)
					{
						MC.Curr.LogException(e);
					}
				}
				else if (TileType == Blocks.Coast)
				{ //Animacion de la coast
					try
					{
						if (animate == null)
							animate = new CCAnimate(coastAnimation);
						animateAction = new CCRepeatForever(animate);
						Sprite = VisualNodes[0].Sprite;
						Sprite.RunAction(animateAction);
					}
					catch (Exception e)
					{
						MC.Curr.LogException(e);
					}
				}
			}
			catch (Exception e)
			{
				MC.Curr.LogException(e);
			}
		}

		/// <summary>
		/// Gives the tile a few extra seconds before DisposeIfNecessary can queue it, and forces
		/// the terrain mask to be recomputed on the next draw.
		/// </summary>
		internal void Reload()
		{
			LastTimeVisible = DateTime.Now.AddSeconds(5);
			maskId = -1;
		}

		/// <summary>
		/// Only changes the world coordinates. Node placement and the cached Position are not
		/// updated here.
		/// </summary>
		public void SetLocation(int x, int y)
		{
			worldX = x;
			worldY = y;
		}

		/// <summary>
		/// Places the node from worldX and LocalY.
		/// </summary>
		public void UpdatePosition()
		{
			if (Node != null)
			{
				var newPosition = Location.GetLoc(worldX, LocalY);
				Node.PositionX = newPosition.X;
				Node.PositionY = newPosition.Y;
			}
		}

		/// <summary>
		/// A tool deals its strength against this tile; anything else deals 1. The crack image is
		/// updated and the tile is tinted once.
		/// </summary>
		internal void HitWithTool(GameEntity usedTool)
		{
			var damage = 1;
			if (usedTool != null)
				if (usedTool is Tool)
					damage = ((Tool)usedTool).GetStengthAgainst(this);
			HP -= damage;
			UpdateDestroyingImage();
			Highlight();
		}

		/// <summary>
		/// Detaches and hides the crack overlay but keeps currentDestroyingLevel, so the same stage
		/// won't be drawn again.
		/// </summary>
		public void RemoveDestroyingImage()
		{
			if (Node != null)
				if (destroyingSprite != null)
				{
					Node.RemoveChild(destroyingSprite, true);
					destroyingSprite.Visible = false;
				}
		}

		private void UpdateDestroyingImage()
		{
			try
			{
				// HP is turned into a percentage to choose a crack stage: above 66 and below 90 is
				// stage 1, 34..66 is stage 2, 0..33 is stage 3. Stages only move forward, so a stage
				// is never redrawn; a strong hit goes straight to a later stage.
				var a = Convert.ToInt32(((float)HP / InitialHP) * 100);
				CCSpriteFrame spriteFrame = null;
				var replace = false;
				// Worked values with InitialHP 12 (Convert.ToInt32 rounds): HP 11 → 92, no crack;
				// HP 10 → 83, stage 1; HP 6 → 50, stage 2; HP 4 → 33, stage 3. Negative HP gives a
				// negative percentage and matches no stage.
				if (a > 66 && a < 90)
				{
					if (currentDestroyingLevel < 1)
					{
						replace = true;
						currentDestroyingLevel = 1;
						// The frame name comes from the type's pattern, for example "crack{0}.png"
						// with stage 2 gives "crack2.png". If no frame is found, the stage still
						// advances but nothing is drawn.
						spriteFrame =
							GameController.SpriteSheet.Frames.Find(item => item.TextureFilename == string.Format(DesroyingSpriteName, 1));
					}
				}
				else if (a > 33 && a <= 66)
				{
					if (currentDestroyingLevel < 2)
					{
						replace = true;
						currentDestroyingLevel = 2;
						spriteFrame =
							GameController.SpriteSheet.Frames.Find(item => item.TextureFilename == string.Format(DesroyingSpriteName, 2));
					}
				}
				else if (a >= 0 && a <= 33)
				{
					if (currentDestroyingLevel < 3)
					{
						replace = true;
						currentDestroyingLevel = 3;
						spriteFrame =
							GameController.SpriteSheet.Frames.Find(item => item.TextureFilename == string.Format(DesroyingSpriteName, 3));
					}
				}

				if (replace)
					if (spriteFrame != null)
					{
						if (destroyingSprite != null)
							Node.RemoveChild(destroyingSprite, true);
						// The previous stage's sprite is removed first, so at most one crack
						// overlay sits on the node, above the tile at z 9999.
						destroyingSprite = new CCSprite(spriteFrame);
						destroyingSprite.BlendFunc = CCBlendFunc.NonPremultiplied;
						destroyingSprite.AnchorPoint = CCPoint.AnchorMiddle;
						destroyingSprite.IsAntialiased = false;
						Node.AddChild(destroyingSprite, 9999);
					}


				lastTimeDestroyed = DateTime.Now;
			}
			catch (Exception e)
			{
				MC.Curr.LogException(e);
			}
		}

		/// <summary>
		/// Restores full HP and clears the crack overlay and stage, so damage starts over.
		/// </summary>
		private void Regenerate()
		{
			if (destroyingSprite != null)
				Node.RemoveChild(destroyingSprite, true);
			currentDestroyingLevel = 0;
			HP = InitialHP;
		}

		/// <summary>
		/// One point of damage without the hit tint that HitWithTool applies.
		/// </summary>
		internal void HitWithHand()
		{
			HP -= 1;
			UpdateDestroyingImage();
		}

		internal void DetatchAllEntities()
		{

			try
			{
				try
				{
					// Going from the end keeps indices valid if Detatch removes entries from
					// Entities.
					for (int i = Entities.Count - 1; i >= 0; i--)
						Entities[i].Detatch(this);
				}
				catch (ArgumentException) { }
				catch (IndexOutOfRangeException) { }

			}
			catch (Exception e)
			{
				MC.Curr.LogException(e);
			}
		}

		/// <summary>
		/// Two tiles are equal when they share world coordinates and type. The argument is cast
		/// directly to Tile.
		/// </summary>
		public override bool Equals(object obj)
		{
			var otherTile = (Tile)obj;
			return worldX == otherTile.worldX && worldY == otherTile.worldY ? TileType == otherTile.TileType : false;
		}
		public override int GetHashCode()
		{
			return base.GetHashCode();
		}
		/// <summary>
		/// Searches the diagonal-inclusive neighbourhood for another tile of the same type,
		/// counting backgrounds only when asked and skipping excludedTile.
		/// </summary>
		internal bool HasSimilarNeighbour(bool includeBackgrounds = false, Tile excludedTile = null) //Se usa para los setBackground
		{
			foreach (var tile in MC.Curr.World.GetSurroundingTilesDiagonal(worldX, worldY))
				if (tile != excludedTile)
					if (tile.TileType == TileType && (!tile.IsBackground || includeBackgrounds))
						return true;
			return false;
		}

		internal bool HasNaturalNeighbour()
		{
			foreach (var tile in MC.Curr.World.GetSurroundingTilesDiagonal(worldX, worldY))
				if (tile.IsNatural)
					return true;
			return false;
		}

		/// <summary>
		/// Colours the sprite for the current light. Light-emitting tiles stay pure white.
		/// Otherwise the colour changes only when it differs by more than 5 in any channel and the
		/// tile isn't highlighted, or when forced. Low tiles (worldY ≤ 35) whose colour is nearly
		/// black (every channel below 10) are hidden.
		/// </summary>
		internal void ApplyLight(Light light, bool force = false)
		{
			if (LightEmitting != null && LightEmitting.LightValue > 0)
			{
				Sprite.Color = new CCColor3B(255, 255, 255);
				if (VisualNodes != null)
					foreach (var visualNode in VisualNodes)
						if (visualNode.Sprite != null)
							visualNode.Sprite.Color = new CCColor3B(255, 255, 255);
				return;
			}

			CCColor3B newSpriteColor;
			if (TileType == Blocks.Water && MC.Curr.World != null && MC.Curr.World.Sky != null)
			{
				newSpriteColor = light.GetColor();

				// Water uses alpha blending once lit, instead of the non-premultiplied blend set
				// in Draw.
				Sprite.BlendFunc = CCBlendFunc.AlphaBlend;
			}
			else if (IsBackground)
				newSpriteColor = light.GetColorForBackground();
			else
				newSpriteColor = light.GetColor();

			if ((ColorChanged(newSpriteColor) && !Highlighted) || force)
			{
				SpriteColor = newSpriteColor;
				Sprite.Color = SpriteColor;
				ColorSet = true;
			}


			// On the first call, if the light was too close to the default black to count as a
			// change, the tile is still marked coloured and set to black.
			if (!ColorSet)
			{
				ColorSet = true;
				SpriteColor = new CCColor3B(0, 0, 0);
				Sprite.Color = SpriteColor;
			}

			if (Node != null)
			{
				if (worldY <= 35 && SpriteColor.R < 10 && SpriteColor.G < 10 && SpriteColor.B < 10)
				{
					Node.Visible = false;
					return;
				}
				Node.Visible = true;
			}
		}

		/// <summary>
		/// Queues the tile on its chunk rather than disposing it, once it hasn't been visible for
		/// more than 2 seconds.
		/// </summary>
		internal void DisposeIfNecessary()
		{
			if (Node == null) return;
			if ((DateTime.Now - LastTimeVisible).TotalSeconds > 2)
				if (CurrentChunk != null)
				{
					if (CurrentChunk.TilesToDispose == null)
						CurrentChunk.TilesToDispose = new List<Tile>();
					CurrentChunk.TilesToDispose.Add(this);
				}
		}

		/// <summary>
		/// Per-channel threshold of 5: (100,100,100) to (104,106,100) counts as changed because
		/// green moved by 6.
		/// </summary>
		private bool ColorChanged(CCColor3B newSpriteColor)
		{
			return Math.Abs(SpriteColor.R - newSpriteColor.R) > 5 ||
				   Math.Abs(SpriteColor.G - newSpriteColor.G) > 5 ||
				   Math.Abs(SpriteColor.B - newSpriteColor.B) > 5;
		}

		/// <summary>
		/// Returns the node to the world's pool and drops the visual nodes, so the next Draw
		/// rebuilds both.
		/// </summary>
		internal void RemoveNode()
		{
			MC.Curr.World.PutCCNode(Node);
			RemoveVisualNodes();
			ColorSet = false;
		}

		private void RemoveVisualNodes()
		{
			if (VisualNodes != null && VisualNodes.Count > 0)
			{
				foreach (var visualNode in VisualNodes)
					if (visualNode.Node != null)
						MC.Curr.World.PutCCNode(visualNode.Node);
			}
			VisualNodes = null;
		}

		/// <summary>
		/// Guards Dispose(bool) so a second call does nothing.
		/// </summary>
		private bool disposedValue = false; // To detect redundant calls
		[NonSerialized]
		public bool IsDisposed;

		private bool animationStarted;

		/// <summary>
		/// Computed from worldX and LocalY and cached. A tile whose position really is (0,0)
		/// recomputes it on every read.
		/// </summary>
		public CCPoint Position
		{
			get
			{
				if (position == CCPoint.Zero)
					position = Location.GetLoc(worldX, LocalY);
				return position;
			}
		}

		/// <summary>
		/// Returns the sprite and node to the world pools. RemoveNode already sets VisualNodes to
		/// null, so the loop below only disposes visual nodes when the tile had no node.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!disposedValue)
			{
				if (disposing)
				{
					if (Sprite != null)
					{
						MC.Curr.World.PutSprite(Sprite);
						Sprite = null;
					}
					if (Node != null)
					{
						RemoveNode();
						Node = null;
					}

					if (VisualNodes != null)
						foreach (var visualNode in VisualNodes)
							visualNode.Dispose();

					IsDisposed = true;
				}
				disposedValue = true;
			}
		}

		/// <summary>
		/// Exceptions during disposal are shown instead of propagated.
		/// </summary>
		public void Dispose()
		{
			try
			{
				Dispose(true);
			}
			catch (Exception e)
			{
				MC.Curr.ShowException(e);
			}
		}

		public float PositionX
		{
			get { return worldX * GConst.TileWidth; }
		}

		/// <summary>
		/// For fluid tiles this follows the animated surface with the same formula as
		/// PerformFluidAnimation: row height minus MaxPositionY plus the current offset.
		/// </summary>
		public float PositionY
		{
			get
			{
				if (IsFluid) //Corrige posicionamiento de las tiles de fluido
					if (VisualNodes != null)
					{
						VisualNode mainNode = VisualNodes[0];
						return (worldY * GConst.TileHeight) - mainNode.MaxPositionY + mainNode.PositionY;
					}
				return worldY * GConst.TileHeight;
			}
		}

		/// <summary>
		/// Matches the exact type name, so subclasses of featureType are not found.
		/// </summary>
		internal Fenvivel.Entities.GameEntities.TerrainFeature GetFeature(Type featureType)
		{
			var result = Entities.FirstOrDefault(e => e.GetType().ToString() == featureType.ToString());
			if (result != null)
				return (TerrainFeature)result;
			return null;
		}

		public Chunk CurrentChunk { get; set; }

		public string SpriteFileName { get; set; }

		public bool CanCreateBackgroundTile { get; set; }

		/// <summary>
		/// Terrain features (forest, jungle, ores, deer) take twice Feature as their z-order,
		/// which puts them above land tiles (9999999) and below hills (999999989), roads, rivers
		/// and mines (999999990).
		/// </summary>
		public enum TileZIndex
		{
			Feature = 10000000,
		}

		public Blocks TileType { get; set; }

		public int LocalY { get; internal set; }

		public int LocalX { get; internal set; }

		/// <summary>
		/// Claims the tile only while it has no owner; it returns false for any owned tile, even
		/// one owned by civ.
		/// </summary>
		public bool ClaimTile(Civilization civ, Entities.GameEntities.City city)
		{
			var claimed = false;
			if (CivilizationOwner == null)
			{
				ChangeOwner(civ, city);
				claimed = true;
			}

			return claimed;
		}

		/// <summary>
		/// Recursively spreads civ's culture from a city. An unvisited neighbour first gets the
		/// strength, has its owner checked, then loses 0.9 of it, for a net gain of 10%. Recursion
		/// continues only through tiles civ owns and through tiles whose neighbours haven't been
		/// processed. The processed flags are never cleared here, so they must be reset before a
		/// new pass.
		/// </summary>
		public void ProcessBordersGrowth(Tile tile, float strengthPerTile, Civilization civ, GameEntities.City city, bool isFirst = false)
		{
			if (isFirst)
			{ //Si es la primera que se procesa
				tile.AddCultureInfluence(civ, strengthPerTile);
				tile.CalculateOwner(civ, city);
				tile.CulturalGrowthProcessed = true;
				tile.SurroundingTilesCultureProcessed = true;
			}

			if (tile.CivilizationOwner == null || tile.CivilizationOwner.ID != civ.ID)
				return;


			var civInf = CivInfluences.FirstOrDefault(ci => ci.CivID == civ.ID);

			// Strength falls with distance: influence 8 at 3 tiles from the city gives 8 × (1/4) ×
			// 0.25 = 0.5. The +1 keeps the divisor at least 1.
			var dist = CCPoint.Distance(city.Node.Position, Position) / GConst.TileWidth + 1;

			if (dist == 0)
				dist = 1;

			var distMod = (1 / dist); 

			// The incoming strengthPerTile is replaced here; only the isFirst step above uses the
			// caller's value.
			strengthPerTile = civInf.Influence * distMod * 0.25f;
			

			var surroundingTiles = MC.Curr.World.GetSurroundingTiles(tile.LocalX, tile.LocalY);

			foreach (var surroundingTile in surroundingTiles)
				if (!surroundingTile.CulturalGrowthProcessed)
				{
					surroundingTile.AddCultureInfluence(civ, strengthPerTile);
					surroundingTile.CalculateOwner(civ, city);
					surroundingTile.CulturalGrowthProcessed = true;

					// Ownership is decided before this subtraction, so it uses the full strength.
					surroundingTile.SubtractInfluence(civ, strengthPerTile*0.9f );
				}

			tile.SurroundingTilesCultureProcessed = true;

			foreach (var surroundingTile in surroundingTiles)
				if (!surroundingTile.SurroundingTilesCultureProcessed)
				{
					surroundingTile.ProcessBordersGrowth(surroundingTile, strengthPerTile, civ, city);
				}
        }

		/// <summary>
		/// In ProcessBordersGrowth this always follows AddCultureInfluence for the same civ, so the
		/// entry already exists. The influence can go below zero.
		/// </summary>
		private void SubtractInfluence(Civilization civ, float strength)
		{ 
			if (CivInfluences == null)
				CivInfluences = new List<CivInfluence>();



			var civInf = CivInfluences.FirstOrDefault(ci => ci.CivID == civ.ID);
			if (civInf == null)
			{
				civInf = new CivInfluence();
				CivInfluences.Add(civInf);
			}

			civInf.Influence -= strength; 

		}

		public float TotalInfluence
		{
			get { return CivInfluences.Sum(ci => ci.Influence); }
		}

		/// <summary>
		/// Takes ownership when civ holds more than half of the influence. The total is raised to
		/// at least MinimalInfluenceNeeded × distance² × TerrainCultureModifier, so distant or hard
		/// terrain needs more. For example, with that floor at 4 and only civ's 3 present, the
		/// ratio is 0.75 and civ takes the tile; with 1.5 it is 0.375 and nothing changes.
		/// Ownership is never cleared here.
		/// </summary>
		private void CalculateOwner(Civilization civ, GameEntities.City city)
		{
			var realTotal = TotalInfluence;
			var civTotal = CivInfluences.Where(ci => ci.CivID == civ.ID).Sum(ci => ci.Influence);
			var dist = CCPoint.Distance(city.Node.Position, Position) / GConst.TileWidth;

			float minInfluence = GConst.MinimalInfluenceNeeded * dist * dist * TerrainCultureModifier;

			if (realTotal < minInfluence)
				realTotal = minInfluence;

			var ratio = 1f;
			if (realTotal != 0)
				ratio = civTotal / realTotal;

			if (ratio > 0.5f)
			{
				if (CivilizationOwner == null || CivilizationOwner.ID != civ.ID)
					ChangeOwner(civ, city);
			}
		}

		/// <summary>
		/// Adds to civ's entry, creating it if needed, and refreshes its id and reference.
		/// </summary>
		public CivInfluence AddCultureInfluence(Civilization civ, float strength)
		{

			if (CivInfluences == null)
				CivInfluences = new List<CivInfluence>();

			var civInf = CivInfluences.FirstOrDefault(ci => ci.CivID == civ.ID);
			if (civInf == null)
			{
				civInf = new CivInfluence();
				CivInfluences.Add(civInf);
			}

			civInf.CivID = civ.ID;
			civInf.Civ = civ;
			civInf.Influence += strength;
			return civInf;
		}

		/// <summary>
		/// Sets the owner and makes the city the tile's CityOwner when the tile lies in the 5×5
		/// square around it without its corners (21 cells including the centre). It also reveals
		/// fog within radius 1 for the new owner and redraws every border in the current chunk.
		/// </summary>
		public void ChangeOwner(Civilization civ, GameEntities.City city)
		{
			CivilizationOwner = civ;
			if (city != null)
			{
				var distX = Math.Abs(city.LocationX - LocalX);
				var distY = Math.Abs(city.LocationY - LocalY);
				if (distX <= 2 && distY <= 2)
					if (distX != 2 || distY != 2)
					{
						CityOwner = city;
						if (!city.ClaimedTiles.Contains(this))
							city.ClaimedTiles.Add(this);
					}
			}

			CurrentChunk.RevealFogOfWar(LocalX, LocalY, 1, CivilizationOwner);
			MC.Curr.World.CurrentChunk.DrawCivBorders();
		}

		/// <summary>
		/// Sampled once per terrain type from the sprite pixel at (16,16) and cached on the
		/// template tile. Black is the "unset" marker, so a colour that samples as pure black is
		/// sampled again on each read.
		/// </summary>
		public CCColor3B PunchColor
		{
			get
			{
				if (CurrentChunk != null)
				{
					if (punchColor == CCColor3B.Black)
					{
						var tempTile = Tiles.Instance.TempTiles[(int)TileType];
						if (tempTile.punchColor == CCColor3B.Black)
						{
							var newColor = new CCColor3B();
							var c = Fenvivel.Utils.Tools.GetColorAt(Sprite, 16, 16);
							newColor.R = c.R;
							newColor.G = c.G;
							newColor.B = c.B;
							tempTile.punchColor = newColor;
						}
						punchColor = tempTile.punchColor;
					}
					return punchColor;
				}
				return punchColor;
			}
		}

		public List<GameEntity> Entities
		{
			get
			{
				if (entityList == null)
					entityList = new List<GameEntity>();
				return entityList;
			}
		}

		public bool IsVoid { get; internal set; }

		public bool IsAttachable { get; private set; }

		public int InitialHP { get; set; }

		public int HP { get; set; }

		public string DesroyingSpriteName { get; set; }

		public bool Highlighted { get; set; }

		public bool IsTopFluid { get; set; }

		public int MovementCost { get; set; }

		/// <summary>
		/// A new object each call that adds every terrain feature's counts to the base yield, per
		/// resource. Changing the result doesn't change the tile.
		/// </summary>
		public ResourceYield Yield
		{
			get
			{
				return new ResourceYield
				{
					Food = { Count = this.yield.Food.Count + this.Entities.Where(e => e is TerrainFeature).Sum(tf => (tf as TerrainFeature).Yield.Food.Count) },
					Gold = { Count = this.yield.Gold.Count + this.Entities.Where(e => e is TerrainFeature).Sum(tf => (tf as TerrainFeature).Yield.Gold.Count) },
					Iron = { Count = this.yield.Iron.Count + this.Entities.Where(e => e is TerrainFeature).Sum(tf => (tf as TerrainFeature).Yield.Iron.Count) },
					Stone = { Count = this.yield.Stone.Count + this.Entities.Where(e => e is TerrainFeature).Sum(tf => (tf as TerrainFeature).Yield.Stone.Count) },
					Timber = { Count = this.yield.Timber.Count + this.Entities.Where(e => e is TerrainFeature).Sum(tf => (tf as TerrainFeature).Yield.Timber.Count) },
					Tools = { Count = this.yield.Tools.Count + this.Entities.Where(e => e is TerrainFeature).Sum(tf => (tf as TerrainFeature).Yield.Tools.Count) },
					Silver = { Count = this.yield.Silver.Count + this.Entities.Where(e => e is TerrainFeature).Sum(tf => (tf as TerrainFeature).Yield.Silver.Count) },
					Horse = { Count = this.yield.Horse.Count + this.Entities.Where(e => e is TerrainFeature).Sum(tf => (tf as TerrainFeature).Yield.Horse.Count) },
				};
			}
		}

		/// <summary>
		/// Sum of the visibility bonuses of all entities on the tile.
		/// </summary>
		public int VisibilityBonus
		{
			get
			{
				var visibility = 0;
				if (Entities != null)
				{
					foreach (var entity in Entities)
						visibility += entity.VisibilityBonus;
				}
				return visibility;
			}
		}

		public bool IsLand { get; private set; }

		/// <summary>
		/// An all-zero colour falls back to the template tile's colour for this type, and the
		/// result is cached.
		/// </summary>
		public CCColor4B MapColor
		{
			get
			{
				if (CurrentChunk != null)
				{
					if (mapColor.R == 0 && mapColor.G == 0 && mapColor.B == 0 && mapColor.A == 0)
					{
						mapColor = Tiles.Instance.TempTiles[(int)TileType].mapColor;
					}
					return mapColor;
				}
				return mapColor;
			}
		}

		public City CityOwner { get; private set; }

		public bool HasCity => Entities != null ? Entities.Any(e => e is City) : false;

		public bool IsWorked { get; internal set; }

		public City City
		{
			get
			{
				var cityInTile = Entities.FirstOrDefault(e => e is City);
				return cityInTile == null ? null : (City)cityInTile;
			}
		}

		/// <summary>
		/// True when the combined yield has any units.
		/// </summary>
		public bool AnyYield
		{
			get { if (Yield.GetAll().Sum(y => y.Count) > 0) return true; return false; }
		}

		public bool CulturalGrowthProcessed { get; set; }

		public bool SurroundingTilesCultureProcessed { get; internal set; }

		/// <summary>
		/// 1 plus the terrain and entity modifiers, never below 1. Tundra with no features gives
		/// 1.5, and Polar gives 2.
		/// </summary>
		public float TerrainCultureModifier
		{
			get
			{
				var modifier = Entities.Sum(t => t.TerrainCultureModifier) + terrainCultureModifier + 1;
				if (modifier < 1)
					modifier = 1;
				return modifier;
			}
		}

		public bool AdjacentToLand
		{
			get
			{
				var adjacent = MC.Curr.World.GetSurroundingTilesDiagonal(LocalX, LocalY);

				foreach (var Tile in adjacent)
				{
					if (Tile.IsLand)
					{
						return true;
					}
				}
				return false;
			}
		}

		/// <summary>
		/// The cost limit of 10 excludes the 999999 default set in Initialize.
		/// </summary>
		public bool AdjacentToPassableLand
		{
			get
			{
				var adjacent = MC.Curr.World.GetSurroundingTilesDiagonal(LocalX, LocalY);

				foreach (var Tile in adjacent)
				{
					if (Tile.IsLand)
					{
						if (Tile.IsPassable)
						{
							if (Tile.MovementCost < 10)
							{
								return true;
							}
						}
					}
				}
				return false;
			}
		}

		/// <summary>
		/// Roads and rivers don't count as improvements.
		/// </summary>
		public bool IsImproved
		{
			get
			{
				if (Entities != null && Entities.Count > 0)
					return Entities.Any(e => e is TerrainFeature && !(e is Road) && !(e is River) && ((TerrainFeature)e).IsImproved);
				return false;
			}
		}

		/// <summary>
		/// True when a feature can still be improved, or, failing that, when the AI marked the tile
		/// for a road and none exists yet.
		/// </summary>
		public bool CanBeImproved
		{
			get
			{
				var improvableFeature = Entities.Any(e => e is TerrainFeature && ((TerrainFeature)e).Improvable && !((TerrainFeature)e).IsImproved);
				if (!improvableFeature)
				{
					if (!AIBuildRoadHere)
						return false;
					return !HasRoad;
				}

				return true;
			}
		}

		/// <summary>
		/// Totals the yields of the 20 cells of the 5×5 square without its corners and the centre,
		/// the same area ChangeOwner gives a city.
		/// </summary>
		public float YieldScoreForCity
		{
			get
			{
				float scoreYield = 0;

				for (int distorsionX = LocalX - 2; distorsionX <= LocalX + 2; distorsionX++)
				{
					for (int distorsionY = LocalY - 2; distorsionY <= LocalY + 2; distorsionY++)
					{

						var xx = Math.Abs(distorsionX - LocalX);
						var yy = Math.Abs(distorsionY - LocalY);
						if (xx <= 2 && yy <= 2)
							if (xx != 2 || yy != 2)
								if (distorsionX != LocalX || distorsionY != LocalY)
								{
									var tile = MC.Curr.World.GetTileAt(distorsionX, distorsionY);
									if (tile != null)
										scoreYield += tile.Yield.GetAll().Sum(y => y.Count);
								}
					}
				}

				return scoreYield;
			}
		}

		/// <summary>
		/// False when any tile returned by the radius-3 surrounding query already has a city, which
		/// keeps cities apart.
		/// </summary>
		public bool CanFoundCity
		{
			get
			{
				var surroundingTiles = MC.Curr.World.GetSurroundingTilesDiagonal(LocalX, LocalY, 3, true, false);

				if (surroundingTiles.Any(t => t == null ? false : t.HasCity))
					return false;

				return true;
			}
		}

		public bool HasRoad
		{
			get
			{
				if (Entities != null)
					return Entities.Any(e => e is Road);
				return false;
			}
		}

		public bool HasRiver
		{
			get
			{
				if (Entities != null)
					return Entities.Any(e => e is River);
				return false;
			}
		}

		public bool HasMountain
		{
			get
			{
				if (Entities != null)
					return Entities.Any(e => e is Mountain);
				return false;
			}
		}

		public bool HasHills
		{
			get
			{
				if (Entities != null)
					return Entities.Any(e => e is Hills);
				return false;
			}
		}

		public bool HasJungle
		{
			get
			{
				if (Entities != null)
					return Entities.Any(e => e is Jungle);
				return false;
			}
		}

		public bool IsLocked { get; internal set; }

		/// <summary>
		/// Every unit on the tile except cities, as a new list.
		/// </summary>
		public List<UnitEntity> Units
		{
			get
			{
				var result = new List<UnitEntity>();
				foreach (var entity in Entities)
					if (entity is UnitEntity)
						if (!(entity is City))
							result.Add((UnitEntity)entity);
				return result;
			}
		}

		/// <summary>
		/// Starts at 1 and adds each feature's defence bonus: bonuses of 0.25 and 0.5 give 1.75.
		/// </summary>
		public float TotalDefenseMultiplier
		{
			get
			{
				float multiplier = 1;
				foreach (var entity in Entities)
					if (entity is TerrainFeature)
						multiplier += (entity as TerrainFeature).DefenseBonus;
				return multiplier;
			}
		}

		public IEnumerable<TerrainFeature> TerrainFeatures
		{
			get
			{
				var result = new List<TerrainFeature>();
				foreach (var entity in Entities)
				{
					if (entity is TerrainFeature)
						result.Add((TerrainFeature)entity);
				}
				return result;
			}
		}

		/// <summary>
		/// Returns the first non-city unit at war with civId. Failing that, it returns the tile's
		/// city without checking whether it is at war.
		/// </summary>
		public UnitEntity GetEnemyOf(int civId)
		{
			var enemyUnit = Entities.FirstOrDefault(e => (!(e is City) && e is UnitEntity && ((UnitEntity)e).IsAtWarWith(civId)));
			if (enemyUnit != null)
				return (UnitEntity)enemyUnit;
			if (HasCity)
				return City;
			return null;
		}

		/// <summary>
		/// Unlike the unit search in GetEnemyOf, this check doesn't exclude cities.
		/// </summary>
		public bool HasEnemyOf(int civId)
		{
			if (Entities != null)
				return Entities.Any(e => e is UnitEntity && ((UnitEntity)e).IsAtWarWith(civId));
			return false;
		}
	}
}
