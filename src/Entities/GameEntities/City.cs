/*
 * A city entity holds claimed tiles, population, buildings, a production queue and storage
 * resources, and draws a bar above its tile with its name, population, health, growth and
 * production. Each turn ProcessCity resets tile influence flags, recomputes per-resource yields,
 * feeds stocks into the current production and turns a finished item into a building or unit. It
 * then reassigns worked tiles, grows or starves the population from food, expands borders and
 * redraws the bar. Worked tiles are shared state: WorkTile and UnWorkTile flip tile flags, and
 * GetAvailableWorkers compares Population with the worked count. UpdateCityBar adds children to
 * CityBar, which only Initialize creates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CocosSharp;
using Fenvivel.ContentRuntime.Animations;
using Fenvivel.Shared.Entities.GameEntities;
using Fenvivel.Shared.Entities.GameEntities.TerrainFeatures;
using Fenvivel.Shared.Entities.UI;
using Fenvivel.Utils;

namespace Fenvivel.Entities.GameEntities
{
	[Serializable]
	public class City : MunicipalUnit
	{
		

		/// <summary>
		/// Tiles in this city's area; only those flagged IsWorked add their yield in
		/// CalculateStorageResources, and RearrangeWorkedTiles picks workers from this list.
		/// </summary>
		public List<Tile> ClaimedTiles = new List<Tile>();

		/// <summary>
		/// Caps how many tiles can be worked, costs two food per citizen each turn in
		/// CalculateStorageResources, and scales the growth threshold in ProcessGrowth.
		/// </summary>
		public int Population = 0;

		public List<Building> Buildings = new List<Building>();

		/// <summary>
		/// Only Balanced makes RearrangeWorkedTiles assign citizens; with any other value just the
		/// city tile and locked tiles stay worked.
		/// </summary>
		public RearrangeTilesFocus CurrentCityFocus { get; set; }

		private float timeSinceIdleAnimationChange;

		/// <summary>
		/// The display nodes are left out of serialization; Reload calls Initialize and
		/// UpdateCityBar, which rebuild them.
		/// </summary>
		[NonSerialized]
		public CCNode CityBar;
		[NonSerialized]
		private CCLabel cityNameLabel;
		[NonSerialized]
		private CCLabel cityPopulationLabel;
		[NonSerialized]
		CCDrawNode cityOverviewBackground;

		/// <summary>
		/// Starts from the list of the civilization reached through World.PlayerCiv. It then drops
		/// types already built here (compared by type name), units needing a coast when the city is
		/// inland, and units whose required building is missing. The removals work on a copy made
		/// by ToList, so that list is left unchanged.
		/// </summary>
		public IEnumerable<GameEntity> AvailableProduction
		{
			get
			{
				var production = Fenvivel.Utils.MC.Curr.World.PlayerCiv.AvailableProduction.ToList();

				foreach (var building in Buildings)
					production.RemoveAll(p => (p.GetType()).ToString() == (building.GetType()).ToString());

				if (IsCoastal == false)
					production.RemoveAll(p => p is UnitEntity && (p as UnitEntity).CoastRequired == true);

				// Walks backwards so removing an entry does not shift the entries still to be
				// visited.
				for (int i = production.Count - 1; i >= 0; i--)
				{
					var pr = production[i];
					//remove some units
					if (pr is UnitEntity)
					{
						var unit = pr as UnitEntity;

						// BuildingRequired is matched by its ToString text against full type names
						// of the buildings.
						if (unit.BuildingRequired != null && !Buildings.Any(b => (b.GetType()).ToString() == unit.BuildingRequired.ToString()))
							production.Remove(unit);
					}
				}

				return production;
			}
		}

		/// <summary>
		/// Null until IsCoastal is first read; after that the cached value is returned and never
		/// recomputed.
		/// </summary>
		private bool? isCoastal;

		public bool IsCoastal
		{
			get
			{
				if (!isCoastal.HasValue)
				{
					isCoastal = false;
                    
					// One water tile among the neighbours within distance 1, diagonals included,
					// makes the city coastal.
					foreach (Tile t in MC.Curr.World.GetSurroundingTilesDiagonal(LocationX, LocationY, 1, false, false))
						if (t.IsWater)
						{
							isCoastal = true;
							break;
						}

				}

				return isCoastal.Value;

			}
		}

		/// <summary>
		/// True as soon as one claimed land tile can be improved; a city with no claimed tiles gets
		/// false.
		/// </summary>
		public bool CanImproveLand
		{
			get
			{
				foreach (Tile t in ClaimedTiles)
					if (t.IsLand && t.CanBeImproved)
						return true;

				return false;
			}
		}


		public bool CanImproveWater
		{
			get
			{
				foreach (Tile t in ClaimedTiles)
					if (t.IsWater && t.CanBeImproved)
						return true;

				return false;
			}
		}


		public GameEntity CurrentlyProducing;

		public List<GameEntity> ProductionList = new List<GameEntity>();

		/// <summary>
		/// Zero moves and a zero MaxSpeed (set in Initialize) keep the city in place; Caption stays
		/// "Settlement" until ChangeName.
		/// </summary>
		public City()
		{
			ApplyFallDamage = false;
			deathSound = "ouch";

			InitialHP = 50;
			HP = InitialHP;

			Strength = 5;

			InitialMoves = 0;
			MovesLeft = InitialMoves;

			Caption = "Settlement";
			Node.Scale = 1.0f;
		}

		/// <summary>
		/// Sets the back-reference before adding; the same building can be added twice, since no
		/// duplicate check is made.
		/// </summary>
		public void AddBuilding(Building building)
		{
			building.AssignedCity = this;
			Buildings.Add(building);
		}

		public void RemoveBuilding(Building building)
		{
			building.AssignedCity = null;
			Buildings.Remove(building);
		}

		/// <summary>
		/// An entry already in ProductionList whose type name equals productionUnit's ToString text
		/// is resumed with its accumulated progress. Otherwise the new entity becomes current,
		/// receives the stocks at once and is queued. In both cases the bar is redrawn.
		/// </summary>
		public void ChangeProduction(GameEntity productionUnit)
		{
			var existingCityProduction = ProductionList.FirstOrDefault(e => (e.GetType()).ToString() == productionUnit.ToString());

			if (existingCityProduction !=null)
			{
				CurrentlyProducing = existingCityProduction;
			}
			else
			{
				CurrentlyProducing = productionUnit;
				CalculateStorageResources();  //calculate yield to immediatelly show better estimate
				// With true, ProcessCityProduction does not add the turn's yield to the stocks
				// again.
				ProcessCityProduction(true); //add aggregated resources to production
				ProductionList.Add(CurrentlyProducing);
			}

			UpdateCityBar();
		}

		/// <summary>
		/// Everything below runs only when the base initialization succeeds; Reload clears
		/// IsInitialized first so this runs again.
		/// </summary>
		public override bool Initialize()
		{
			if (base.Initialize())
			{
				IsCarrier = true;

				// Example of the scaling below: at zoom 400 the bar scale is 400 / 400 * 1.1 =
				// 1.1, and at zoom 200 it is 0.55.
				CityBar = new CCNode();

				//retain the fixed size when zooming
                if(MC.Curr.TouchScreen != null)
				    CityBar.Scale = MC.Curr.TouchScreen.CurrentZoom / GConst.InitialZoom * GConst.CityBarScale;
                else CityBar.Scale = GConst.CityBarScale;

				// The generic unit bar is hidden because CityBar shows the same kind of
				// information.
				UnitBar.Visible = false;

				MC.Curr.World.CurrentChunk.CityBarsNode.AddChild(CityBar,9999);

				UpdateCityBar();

				Node.ZOrder = 999999991;
				MaxSpeed = 0.0f;

				LoadAnimations("Content/Animations/entitiesanimations.achx");

				CurrentAnimation = animations.Find(item => item.Name == "Ladder");


				LookForDestination += new FindPathHandler(Citizen_LookForDestination);

				return true;
			}

			return false;
		}

		internal override bool Attach(Tile tile, bool playSound = true)
		{
			return base.Attach(tile, playSound);
		}

		/// <summary>
		/// Puts the bar at the attached tile's position, 10 units lower on Y; nothing moves if the
		/// city has no tile or bar yet.
		/// </summary>
		public override void UpdatePosition()
		{
			base.UpdatePosition();

			if (AttachedToTile != null && CityBar != null)
			{
				CityBar.PositionX = AttachedToTile.PositionX;
				CityBar.PositionY = AttachedToTile.PositionY;
				CityBar.PositionY -= 10;
			}
		}

		/// <summary>
		/// Builds the name label only once, so the size argument matters only on the first call.
		/// </summary>
		private void CreateCityLabel(int size)
		{
			if (cityNameLabel == null)
			{
				cityNameLabel = MC.Curr.GetLabel(Caption, size, "CloisterBlack");
				cityNameLabel.IsAntialiased = true;
				cityNameLabel.HorizontalAlignment = CCTextAlignment.Left;
				cityNameLabel.VerticalAlignment = CCVerticalTextAlignment.Center;
				cityNameLabel.PositionX = 35;
				cityNameLabel.PositionY += 37;
				cityNameLabel.Dimensions = new CCSize(96, 24);
				CityBar.AddChild(cityNameLabel,9999);
			}
		}

		private void Citizen_LookForDestination(object sender, EventArgs e)
		{

		}

		/// <summary>
		/// Records when the city last acted; PerformActivity calls it whenever CanDoAction allows.
		/// </summary>
		public virtual void ResolveState()
		{
			LastTimeAction = DateTime.Now;
		}

		/// <summary>
		/// Matches storage by type name and adds to the first match only; a type the city does not
		/// store is ignored.
		/// </summary>
		internal void AddResource(Type type, int count)
		{
			foreach (StorageResource sr in StorageResources)
				if (sr.GetType().ToString() == type.ToString())
				{
					sr.Count += count;
					break;
				}
		}

		/// <summary>
		/// An exception here is logged and not rethrown to the caller.
		/// </summary>
		public override void PerformActivity(float seconds)
		{
			try
			{

				base.PerformActivity(seconds);

				if (CanDoAction())
					ResolveState();
				timeSinceIdleAnimationChange += seconds;
			}
			catch (Exception ex)
			{
				MC.Curr.LogException(ex);
			}
		}

		/// <summary>
		/// Passes each of the eight yield components on to the StorageResource overload.
		/// </summary>
		internal void AddResource(ResourceYield yield)
		{
			AddResource(yield.Food);
			AddResource(yield.Gold);
			AddResource(yield.Iron);
			AddResource(yield.Stone);
			AddResource(yield.Timber);
			AddResource(yield.Tools);
			AddResource(yield.Silver);
			AddResource(yield.Horse);
		}

		/// <summary>
		/// Releases every unlocked claimed tile, works and locks the city's own tile, and then, for
		/// Balanced, works tiles in descending DefaultFocusYield order. Example: Population 2 with
		/// other tiles yielding 5, 3 and 1 works the 5 and 3 tiles. A locked tile among the first
		/// Population entries still uses up an index, since the loop counts indices rather than
		/// assignments.
		/// </summary>
		internal void RearrangeWorkedTiles()
		{
			foreach (Tile tile in ClaimedTiles)
				if (!tile.IsLocked)
					UnWorkTile(tile);
			if (AttachedToTile != null)
				WorkTile(AttachedToTile, true);

			if (CurrentCityFocus == RearrangeTilesFocus.Balanced)
			{
				List<Tile> orderedTiles
					= ClaimedTiles.OrderBy(t => t.Yield.DefaultFocusYield).Reverse().ToList();

				// The city tile is taken out because it is already worked and locked above.
				orderedTiles.Remove(AttachedToTile);

				for (int i = 0; i < Population; i++)
					if (i < orderedTiles.Count && !orderedTiles[i].IsLocked)
						WorkTile(orderedTiles[i]);
			}
		}

		/// <summary>
		/// The count is cast to int, so any fraction is dropped.
		/// </summary>
		internal void AddResource(StorageResource resource)
		{
			AddResource(resource.GetType(), (int)resource.Count);
		}

		/// <summary>
		/// Picks the attached Door nearest by node distance (99999 is the starting bound). The
		/// target column then moves one tile left, or else right, onto a background tile that is
		/// not natural. Returns false when no door exists.
		/// </summary>
		private bool GoHomeAction()
		{
			Door home = null;
			var homeDistance = 99999.0f;

			foreach (GameEntity entity in MC.Curr.World.CurrentEntities)
			{
				if (entity is Door && entity.IsAttached)
				{
					float distance = CCPoint.Distance(Node.Position, entity.Node.Position);
					if (distance < homeDistance)
					{
						homeDistance = distance;
						home = (Door)entity;
					}
				}
			}

			if (home != null)
			{
				DestinationSet = true;

				int gotoX = Location.GetLocX(home.Node.PositionX);
				int gotoY = Location.GetLocY(home.Node.PositionY);

				Tile tile = MC.Curr.World.GetTileAt(gotoX - 1, gotoY);

				if (tile != null && tile.IsBackground && !tile.IsNatural)
				{
					gotoX--;
				}
				else
				{
					tile = MC.Curr.World.GetTileAt(gotoX + 1, gotoY);
					if (tile != null && tile.IsBackground && !tile.IsNatural)
					{
						gotoX++;
					}
				}

				GoToPoint(gotoX, -1, true);

				return true;
			}
			else
				return false;
		}

		/// <summary>
		/// Needs cityPopulationLabel, which UpdateCityBar creates before it calls this method.
		/// </summary>
		internal void ChangeName(string newCityName)
		{
			Caption = newCityName;

			CreateCityLabel(23);

			cityNameLabel.Text = Caption;
			cityPopulationLabel.Text = Population.ToString();
		}

		/// <summary>
		/// Clears both culture flags on every tile of the current chunk, so this turn's processing
		/// starts with all tiles unprocessed.
		/// </summary>
		private void ResetTilesInfluenceCalculation()
		{
			var tiles = MC.Curr.World.CurrentChunk.TileMap;

			int xupperbound = tiles.GetUpperBound(0);
			int yupperbound = tiles.GetUpperBound(1);

			int xaxisStart = tiles.GetLowerBound(0);
			int yaxisStart = tiles.GetLowerBound(1);

			for (int xaxis = xaxisStart; xaxis <= xupperbound; xaxis++)
			{
				for (int yaxis = yaxisStart; yaxis <= yupperbound; yaxis++)
				{
					var t = tiles[xaxis, yaxis];

					t.SurroundingTilesCultureProcessed = false;
					t.CulturalGrowthProcessed = false;
				}
			}
		}

		/// <summary>
		/// The order matters. Yields are recomputed before production so the stocks reflect the
		/// current tiles, and completion is checked after resources are added. Tiles are rearranged
		/// before growth so the new Population is applied to them. Any exception is logged and
		/// swallowed.
		/// </summary>
		internal void ProcessCity()
		{
			try
			{
				ResetTilesInfluenceCalculation();
				CalculateStorageResources();

				ProcessCityProduction();



				if (CurrentlyProducing != null && CheckIfProductionFinished(CurrentlyProducing))
				{
					// The finished item leaves the queue and is then attached as a building or
					// handed to the owner as a unit on the city tile.
					ProductionList.Remove(CurrentlyProducing);

					if (CurrentlyProducing is Building)
					{
						var activatedBuilding = CurrentlyProducing as Building;

						AddBuilding(activatedBuilding);
					}
						
					else if (CurrentlyProducing is UnitEntity)
					{
						var activatedUnit = CurrentlyProducing as UnitEntity;
						AssignedCivilization.AddUnit(activatedUnit, AttachedToTile,true);

						// An AI owner makes this city its current AI unit in the ChooseProduction
						// state; a human owner gets the new unit selected.
						if (AssignedCivilization.PlayerType == PlayerType.AI)
						{
							AssignedCivilization.CurrAIUnit = this;
							AssignedCivilization.CurrAIUnit.AIUnitState = Entities.AIUnitState.ChooseProduction;
						}
						else if (AssignedCivilization.PlayerType == PlayerType.Human)
							activatedUnit.Select();
					}

					if (AssignedCivilization.PlayerType == PlayerType.Human)
					{
						MC.Curr.World.Overlay.CurrentCityTab = CityMenuTabs.Production;
						AssignedCivilization.UpdateUI = true;
					}

					// Cleared so nothing is produced until ChangeProduction is called again;
					// GetProductionRate returns null meanwhile.
					CurrentlyProducing = null;
				}

				if (ClaimedTiles.Count > 0)
					RearrangeWorkedTiles();

				ProcessGrowth();

				// Dereferences AttachedToTile, so the city must be attached when a turn is
				// processed.
				AttachedToTile.ProcessBordersGrowth(AttachedToTile, 1.0f, AssignedCivilization, this, true);

				CheckBorderTensions(AssignedCivilization);

				//gfx
				UpdateCityBar();
			}
			catch (Exception ex)
			{
				MC.Curr.LogException(ex);
			}
		}

		/// <summary>
		/// Runs for AI owners only. Every influence of another civilization on a claimed tile adds
		/// BorderTension on both sides, so a tile shared with a neighbour adds one modifier pair
		/// per influence.
		/// </summary>
		private void CheckBorderTensions(Civilization civ)
		{
				if (civ.PlayerType == PlayerType.AI)
				{
					foreach (Tile t in ClaimedTiles)
					{
						foreach (CivInfluence ci in t.CivInfluences)
						{
							if (ci.Civ.ID != civ.ID)
							{

								civ.AddDiplomaticRelation(ci.Civ).AddModifier(Shared.Entities.GameEntities.Civilizations.DiplomaticState.BorderTension);
								ci.Civ.AddDiplomaticRelation(civ).AddModifier(Shared.Entities.GameEntities.Civilizations.DiplomaticState.BorderTension);
							}								
						}
					}

				}
		}

		/// <summary>
		/// Moves the city and each claimed tile to the new owner before redrawing the bar in the
		/// owner's colour.
		/// </summary>
		internal void ChangeOwner(Civilization owner)
		{
			AssignedCivilization = owner;
			CivilizationID = owner.ID;
			foreach (Tile t in ClaimedTiles)
				t.ChangeOwner(owner, this);

				UpdateCityBar();
		}

		internal void Reload()
		{
			//because of xml serialization we need to reinitialize squashed data
			IsInitialized = false;
			Initialize();

			if (CurrentlyProducing != null)
			{

				CurrentlyProducing.IsInitialized = false;
				CurrentlyProducing.Initialize();
			}

			UpdateCityBar();

			// Storage resources are reinitialized as well, like the city and its current
			// production.
			foreach (StorageResource res in StorageResources)
			{
				res.IsInitialized = false;
				res.Initialize();
			}
		}

		/// <summary>
		/// The panel node is created once and cleared and redrawn on every call. Example:
		/// HealthRatio 0.5 draws a green strip 64 wide under the 128-wide panel; at 0.25 or below a
		/// translucent red strip covers it.
		/// </summary>
		public void UpdateCityBar()
		{
			if (cityOverviewBackground == null)
			{
				cityOverviewBackground = new CCDrawNode();
								
				cityOverviewBackground.AnchorPoint = new CCPoint(0.5f, 0.5f);
				cityOverviewBackground.PositionX = -64;
				cityOverviewBackground.PositionY = 24;
				
				CityBar.AddChild(cityOverviewBackground,9999);
			}

			// The bar is drawn anew: the shapes of an earlier update are cleared first.
			cityOverviewBackground.Clear();
			//push it little more down
			cityOverviewBackground.DrawRect(
				new CCRect(0, 0, 128, 24),								
				new CCColor4B(20, 20, 20, 100));

			UpdatePosition();

			CreateCityLabel(23);

			if (cityPopulationLabel == null)
			{
				cityPopulationLabel = MC.Curr.GetLabel("", 30, "CloisterBlack");
				cityPopulationLabel.HorizontalAlignment = CCTextAlignment.Center;
				cityPopulationLabel.VerticalAlignment = CCVerticalTextAlignment.Center;
				cityPopulationLabel.PositionX = -49;
				cityPopulationLabel.PositionY += 35;
				cityPopulationLabel.Dimensions = new CCSize(30,24);
				CityBar.AddChild(cityPopulationLabel,9999);
			}

			ChangeName(Caption);

			// The labels and panel show only when the player's fog value at the city is 2 and the
			// city is not the player's selected unit; the chunk's tile-yield overlay is hidden in
			// that case.
			if ((MC.Curr.World.PlayerCiv.FogOfWar[LocationX, LocationY] == 2) &&
				(this != MC.Curr.World.PlayerCiv.SelectedUnit))
			{
				cityPopulationLabel.Visible = true;
				cityNameLabel.Visible = true;
				cityOverviewBackground.Visible = true;
				MC.Curr.World.CurrentChunk.TileYieldsNode.Visible = false;
			}
			else
			{
				cityPopulationLabel.Visible = false;
				cityNameLabel.Visible = false;
				cityOverviewBackground.Visible = false;
		
			}

			if (AssignedCivilization != null && MC.Curr.World.PlayerCiv.FogOfWar[LocationX, LocationY] != 0)
			{
				var color = AssignedCivilization.CivColor;

				color.A = 255;

				cityOverviewBackground.DrawRect(
				new CCRect(0f, 0f,
					30f,
					24),                    
				color);
								
		

				cityOverviewBackground.DrawRect(
					new CCRect(0f, -6f,
						128f,
						6),
					new CCColor4B(20, 20, 20, 255));

				cityOverviewBackground.DrawRect(
				new CCRect(0f, -2f,
					128f * HealthRatio,
					2),
				CCColor4B.Green);

				if (HealthRatio <= 0.25)
					cityOverviewBackground.DrawRect(new CCRect(0f, -2f,
						                                128f * HealthRatio,
						                                2),
						new CCColor4B(200, 0, 0, 150)
					);

				if (AssignedCivilization.PlayerType == PlayerType.Human)
				{
					// Growth and production strips are drawn for human-owned cities only, at Y
					// offsets -4 and -6 below the health strip.
					var rate = GetPopulationGrowthRate();
					var prodRate = GetProductionRate();

					cityOverviewBackground.DrawRect(
					new CCRect(0f, -4f,
						128f * rate.PopulationGrowthRatio,
						2),
					new CCColor4B(210, 125, 44));

					// When nothing is being produced GetProductionRate returns null and the blue
					// strip is skipped.
					if (prodRate !=null)
					cityOverviewBackground.DrawRect(
					new CCRect(0f, -6f,
						128f * prodRate.ProductionGrowthRatio,
						2),             
					CCColor4B.Blue);

				}

				UnitBar.Visible = false;


				
			}
		}

		/// <summary>
		/// For each stock the current production draws first, and only then is the turn's yield
		/// added to that stock, unless addAccumulatedResources is true.
		/// </summary>
		void ProcessCityProduction(bool addAccumulatedResources = false)
		{
			foreach (StorageResource stor in StorageResources)
			{
				if (CurrentlyProducing != null)
					CurrentlyProducing.RequiredProduction.Produce(stor, addAccumulatedResources);

				if (addAccumulatedResources == false)
					stor.Count += stor.Yield;
			}
		}

		/// <summary>
		/// Finished once every required resource has reached its target; an empty requirement list
		/// counts as finished at once.
		/// </summary>
		bool CheckIfProductionFinished(GameEntity currentlyProducing)
		{
			var production = currentlyProducing.RequiredProduction;

			foreach (StorageResource res in production.GetAllForProduction())
				if (res.CurrentlyProduced < res.RequiredProduction)
					return false;

			return true;
		}

		private void ProcessGrowth()
		{
			// Expects a FoodResource among StorageResources; the Count accesses below fail without
			// one.
			var food = StorageResources.FirstOrDefault(s => s is FoodResource) as FoodResource;

			// Threshold grows linearly with population: FoodSurplusPerPopulation (20) times
			// Population, so each new citizen costs more food than the last. A city without
			// citizens needs the first one's 20.
			var foodSurplusNeeded = GConst.FoodSurplusPerPopulation * Math.Max(Population, 1);

			if (food.Count > foodSurplusNeeded)
			{
				// Keeps only the surplus beyond the growth threshold. Population 3 needs 60 food,
				// so 75 food leaves 15 and population becomes 4.
				food.Count = food.Count % foodSurplusNeeded;
				Population += 1;

				cityPopulationLabel.Text = Population.ToString(); 

				RearrangeWorkedTiles();

				AssignedCivilization.UpdateUI = true;
			}
			else if (food.Count < 0)
			{
				// Starvation sets negative food to zero and removes one citizen per turn.
				food.Count = 0;
				Population -= 1;
				cityPopulationLabel.Text = Population.ToString(); 

				RearrangeWorkedTiles();
				AssignedCivilization.UpdateUI = true;
			}
		}

		/// <summary>
		/// Clears the destination and action state that StartJob and SeekJobs set.
		/// </summary>
		internal void CancelJob()
		{
			DestinationSet = false;
			DoingAction = false;
			ActionPoint = CCPoint.Zero;
		}

		/// <summary>
		/// Finds the nearest unoccupied job item. Within one tile width (32) a LumberjackFrame
		/// replaces this entity with a new Lumberjack at the same location that occupies the job;
		/// any other job that close returns false. A farther job sets a walking target.
		/// </summary>
		private bool SeekJobs()
		{
			GameEntity closestJob = null;
			var closestDistance = 99999.0f;

			foreach (GameEntity entity in MC.Curr.World.CurrentEntities)
				if (entity.IsJobItem && !entity.IsOccupied)
				{
					float distance = CCPoint.Distance(Node.Position, entity.Node.Position);
					if (distance < closestDistance)
					{
						closestDistance = distance;
						closestJob = entity;
					}
				}

			if (closestJob != null)
			{
				if (closestDistance < GConst.TileWidth)
				{

					if (closestJob is LumberjackFrame)
					{
						MC.Curr.World.RemoveEntity(this);

						var lumberjack = new Lumberjack();

						closestJob.Occupy(lumberjack);
						MC.Curr.World.AddEntity(lumberjack, LocationX, LocationY);


						lumberjack.JobItem = closestJob;

						return true;
					}
				}
				else
				{
					DestinationSet = true;

					int gotoX = Location.GetLocX(closestJob.Node.PositionX);
					int gotoY = Location.GetLocY(closestJob.Node.PositionY);

					Tile tile = MC.Curr.World.GetTileAt(gotoX, gotoY);

					// A passable foreground tile at the job moves the target to gotoY + 1.
					// Otherwise the tile at gotoY - 1 is checked, and if it is passable foreground
					// the target returns to the original row.
					if (tile != null)
						if (!tile.IsBackground && tile.IsPassable)
							gotoY += 1;
						else
							if (tile.IsBackground || !tile.IsPassable)
							{
								gotoY -= 1;
								tile = MC.Curr.World.GetTileAt(gotoX, gotoY);
								if (tile != null && !tile.IsBackground && tile.IsPassable)
									gotoY += 1;
							}


					GoToPoint(gotoX, gotoY, true);

					return true;


				}

			}

			return false;


		}

		internal void HideBar()
		{
			CityBar.Visible = false;

		}

		internal void ShowBar()
		{
			CityBar.Visible = true;
			UpdateCityBar();
		}

		internal void StartJob(CCPoint position)
		{
			DoingAction = true;

			ActionPoint = position;
		}

		public override void AssignAnimation(float seconds)
		{
			base.AssignAnimation(seconds);
		}


		internal override void AssignCivilization(Civilization civ)
		{
			base.AssignCivilization(civ);
			UpdateCityBar();
		}

		/// <summary>
		/// Sums the yields of worked claimed tiles and of all buildings into each storage
		/// resource's Yield. Food then pays two per citizen; example: worked food 3 + 2 with
		/// Population 2 gives 5 - 4 = 1.
		/// </summary>
		public override void CalculateStorageResources()
		{
			base.CalculateStorageResources();

			ResourceYield yield = new ResourceYield();

			foreach (Tile tile in ClaimedTiles)
				if (tile.IsWorked)
					yield += tile.Yield;

			foreach (Building building in Buildings)
				yield += building.Yield;

			foreach (StorageResource res in StorageResources)
			{
				res.Yield = yield.GetYield(res).Count;

				if (res is FoodResource)
					res.Yield -= Population * 2;

			}
		}


		/// <summary>
		/// The +1 allows working while the worked count does not exceed Population. Population 1
		/// with the city tile worked gives 1 - 1 + 1 &gt; 0, so a second tile is allowed; a third
		/// is refused. Tiles without any yield are skipped.
		/// </summary>
		public void WorkTile(Tile tile, bool lockTile = false)
		{
			if (tile.IsWorked == false)
				if (GetAvailableWorkers() + 1 > 0)
				{
					if (tile.AnyYield)
					{
						tile.IsWorked = true;
						tile.IsLocked = lockTile;
						RegenerateTileYields(tile);
					}
				}

			if (MC.Curr.World.CurrentCivTurn.PlayerType == PlayerType.Human)
				GameController.Scene.ForceShowTiles = true;
		}

		/// <summary>
		/// Only a human owner's tiles have their yield display marked for regeneration, both on the
		/// tile and on the chunk.
		/// </summary>
		public void RegenerateTileYields(Tile tile)
		{
			if (AssignedCivilization.PlayerType == PlayerType.Human)
			{
				MC.Curr.World.CurrentChunk.TileYieldsGenerated = false;
				tile.TileYieldsGenerated = false;
			}
		}

		public void RegenerateTileYields()
		{
			if (AssignedCivilization.PlayerType == PlayerType.Human)
			{

				foreach (Tile tile in ClaimedTiles)
					tile.TileYieldsGenerated = false;

				MC.Curr.World.CurrentChunk.TileYieldsGenerated = false;
			}
		}

		/// <summary>
		/// The city's own tile is never released. Yield icons are dimmed to opacity 100 before the
		/// tile loses both flags.
		/// </summary>
		public void UnWorkTile(Tile tile)
		{
			if (tile == AttachedToTile)
				return;

			if (tile.TileYields != null && tile.TileYields.Children != null)
			{
				foreach (CCNode ytnode in tile.TileYields.Children)
				{
					if (ytnode.Children != null)
						foreach (CCNode ccnode in ytnode.Children)
							ccnode.Opacity = 100;
				}
			}

			tile.IsWorked = false;
			tile.IsLocked = false;

			RegenerateTileYields(tile);

			GameController.Scene.ForceShowTiles = true;
		}

		/// <summary>
		/// Can be negative, because the city tile is worked on top of the Population limit.
		/// </summary>
		int GetAvailableWorkers()
		{
			return Population - ClaimedTiles.Where(t => t.IsWorked).Count();
		}

		/// <summary>
		/// Uses the same threshold as ProcessGrowth; example: 30 food at Population 3 needs 60,
		/// giving a ratio of 0.5.
		/// </summary>
		internal PopulationGrowthRate GetPopulationGrowthRate()
		{
			var rate = new PopulationGrowthRate();
			var food = GetStorageResource(typeof(FoodResource));
			var foodSurplusNeeded = GConst.FoodSurplusPerPopulation * Math.Max(Population, 1);

			rate.PopulationGrowthRatio = food.Count / foodSurplusNeeded;

			// Turns until the stock reaches the same threshold; a zero food yield never reaches it
			// (0 turns, stagnation) and a negative one counts below zero (starvation).
			rate.TurnsLeftTopPopulationGrowth = food.Yield == 0 ? 0 : (int)Math.Ceiling((foodSurplusNeeded - food.Count) / food.Yield);

			return rate;
		}

		/// <summary>
		/// Returns null when nothing is being produced. The ratio is total produced over total
		/// required across all resources; example: 10 of 20 timber plus 5 of 20 stone gives 15 / 40
		/// = 0.375. The turn estimate is the largest ceil(remaining / yield) over all resources, so
		/// 12 remaining at yield 3 gives 4.
		/// </summary>
		internal ProductionRate GetProductionRate()
		{
			if (CurrentlyProducing == null)
				return null;

			var production = CurrentlyProducing.RequiredProduction.GetAllForProduction();
			var prodRate = new ProductionRate();

			//find value that is most distanced from target

			float produced = 0, required = 0;
			int maxTurns = 0;

			foreach (StorageResource storRes in production)
			{
				StorageResource cityStorRes = GetStorageResource(storRes.GetType());

				var yield = cityStorRes.Yield;

				if (yield != 0)
				{
					var turnsToNext = (int)Math.Ceiling((storRes.RequiredProduction - storRes.CurrentlyProduced) / yield);

					if (turnsToNext > maxTurns)
						maxTurns = turnsToNext;

				}
				else
				{
					// A resource with zero yield that is still short sets the estimate to -1.
					if (storRes.CurrentlyProduced < storRes.RequiredProduction)
						maxTurns = -1;
				}

				produced += storRes.CurrentlyProduced;

				required += storRes.RequiredProduction;
			}
			
			if (required!=0)
				prodRate.ProductionGrowthRatio = produced/required;

			prodRate.EstimatedTurnsToFinish = maxTurns;

			return prodRate;
		}
	}
}
