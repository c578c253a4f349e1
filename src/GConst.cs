/*
 * Game-wide tuning values: tile, screen and chunk sizes, the zoom range, world-generation depths,
 * movement physics, spawn limits, content folders and city growth. Most are const, which the
 * compiler copies into every place that uses them. CityZoom, CityBarScale, MinimalInfluenceNeeded,
 * FoodSurplusPerPopulation and MinimapScale are static fields instead, so they can be changed
 * while the game runs.
 */
namespace Fenvivel
{
	public static class GConst
	{
		public const bool ShowAds = false;
		public const bool TrailerMode = false;

		public const string BackgroundImage = "background";

		/// <summary>
		/// City.SeekJobs uses this width as the reach within which a city takes up a job item.
		/// </summary>
		public const int TileWidth = 32;
		public const int TileHeight = 32;

		public const bool ApplyLights = true;

		//unknown speed units
		public const float ScrollingSpeedMin = 140.0f;
		public const float ScrollingSpeedMax = 200.0f;

		public const int ScreenWidth = 600;
		public const int ScreenHeight = 360;

		public const string SavegameFile = "world1.sav";
		public const string OptionsFile = "options.cfg";

		public const float SavegameFrequency = 30.0f;

		#region MapScale 0.5 (ZOOM OUT)

		/// <summary>
		/// City.Initialize divides the current zoom by this value, so at zoom 400 the city bar gets
		/// exactly CityBarScale.
		/// </summary>
		public const float InitialZoom = 400.0f;
		public static float CityZoom = 250.0f;
		public const float MinZoom = 168.0f;
		public const float MaxZoom = 512.0f;

		/// <summary>
		/// Multiplied into the city bar's scale both with and without a touch screen.
		/// </summary>
		public static float CityBarScale = 1.1f;
		#endregion

		public const int ChunkWidth = 64;
		public const int ChunkHeight = 42;

		//ENVIRONMENT
		public const int GroundLevel = 35;
		public const int GoldLevel = 20;
		public const int IronLevel = 35;
		public const int MinTreeDistance = 5;
		public const int MaxTreeSize = 8;
		public const int MaxMountainHeight = 25;
		public const byte MinSunLightValue = 40;

		public const int StarsNumber = 60;

		public const int UnLoadChunkRange = 2;

		public const int CavesLevel = 35;
		public const int MaxCloudsNumber = 5;
		public const float TreeGrowthRate = 10.0f;
		public const int SaplingProbability = 2;

		public const int DungeonsLevel = 30;
		public const int DungeonProbability = 33;

		public const int SeaLevel = 45;
		public const int LavaLevel = 5;

		public const int MaxAlgaeHeight = 7;
		public const int MaxVinesHeight = 7;

		public const float MaxPlayerSpeed = 10.0f;
		/// <summary>
		/// Gravity and the falling cap are both negative, so downward motion is expressed as
		/// negative velocity and this cap bounds it.
		/// </summary>
		public const float MaxFallingSpeed = -600.0f; //cap on falling speed

		public const float GravityAcceleration = -720.0f; //gravity

		//every second
		public const float WaterAcceleration = 200.0f;
		public const float WaterUpAcceleration = 200.0f;
		public const float LavaAcceleration = 100.0f;

		//max
		public const float WaterMaxVelocity = 100.0f;
		public const float LavaMaxVelocity = 75.0f;

		public const float MaxHorizontalSpeed = 120.0f;
		public const float JumpVelocity = 300.0f;

		//unknown distance units
		public const float ActionMaxRange = 80.0f;
		public const float AttackMaxRange = 64.0f;
		public const float ActivateMaxRange = 32.0f;
		public const float MinJumpDistance = 45.0f;

		public const float MinPlayerDesiredLocation = 16.0f;
		public const int InitialPlayerHP = 10;

		#region Enemies
		public const float CanHearEnemyRange = 400.0f;
		public const float EnemysAttackRange = 45.0f;
		public const byte EnemySpawnMaxLightValue = 70;

		public const int EnemyMinimumSpawnDistance = 100;
		public const float EntityActionRate = 0.25f; // every 0.25 seconds

		public const int MinTileDistanceSpawn = 10;

		public const float EnemysActiveRange = 600.0f;
		public const int MaxEnemiesPerChunk = 8;
		public const float MinEnemyDesiredLocation = 4.0f;
		#endregion

		#region Animals
		public const int AnimalMinimumSpawnDistance = 100;
		public const float AnimalActiveRange = 600.0f;
		public const int MaxAnimalsPerChunk = 3;
		#endregion

		#region Ships
		public const int MaxShipsPerChunk = 1;
		public const int MaxShipsPerWorld = 1;

		#endregion

		#region Citizens
		public const int CitizenMinimumSpawnDistance = 100;
		public const float CitizenActiveRange = 2000.0f;
		public const int MaxCitizensPerChunk = 2;
		#endregion


		//Folders
		public const string SoundsPath = "Sounds/";
		public const string MusicPath = "Music/";
		public const string FontsPath = "Fonts/";
		public const string ImagesPath = "Images/";
		public const string AnimationsPath = "Content/Animations/";
		public const string DataPath = "Data/";

		public const int DiamondsLevel = 15;

		
		public static float MinimalInfluenceNeeded = 2.0f;

		/// <summary>
		/// Sets the food per citizen that City.ProcessGrowth and City.GetPopulationGrowthRate
		/// require; with 20, Population 4 needs more than 80 food to grow.
		/// </summary>
		public static int FoodSurplusPerPopulation = 20;

		public static int MinimapScale = 2;
	}
}
