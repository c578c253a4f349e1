/*
 * Runs the whole game screen: it builds the main menu, then, on a later frame, builds or loads a
 * world and drives the gameplay loop. Menu handlers only set flags such as StartGameRequested and
 * LoadFromSave. Activity, scheduled once the menu exists, picks a start request up, calls
 * StartGame and then runs each gameplay step on every frame. The world, options, tutorial, touch
 * input and HUD layer are shared through MC.Curr, so the build order matters: world first, then
 * touch input, then HUD, then camera. BackToMenu saves and sets CanResume, so the next start
 * reuses the world that is in memory instead of rebuilding it.
 */
using CocosSharp;
using Microsoft.Xna.Framework;
using Fenvivel.Entities;
using Fenvivel.Entities.UI;
using Fenvivel.Shared.Entities;
using Fenvivel.Shared.Entities.GameEntities;
using Fenvivel.Shared.Entities.UI;
using Fenvivel.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Fenvivel.Scenes
{
    public class GameScene : CCScene
    {
        /// <summary>
        /// Added in CreateLayers in the order background, gameplay, HUD, menu; at equal z order,
        /// later siblings draw over earlier ones, so the menu covers the rest.
        /// </summary>
        private CCLayer backgroundLayer;
        private CCLayer gameplayLayer;
        private CCLayer hudLayer;
        private CCLayer menuLayer;

        /// <summary>
        /// Set by the continue item; StartGame reads it to load the save file instead of generating
        /// a world, and to jump the tutorial to its finish.
        /// </summary>
        public Boolean LoadFromSave;

        public CCMenu Menu;

        /// <summary>
        /// A translucent strip behind the menu items; DrawBackdropFullScreen is a darker full-size
        /// panel shown instead while start options or credits are open.
        /// </summary>
        public CCDrawNode DrawBackdrop;
        public CCDrawNode DrawBackdropFullScreen;

        private Credits credits;

        private Options options;
        private StartOptions startOptions;
        public List<Civilization> Civilizations = new List<Civilization>();
        private TouchScreenInput touchScreen;
        private Tutorial tutorial;
        private CCMenuItemLabel startMenuItem;

        private CCMenuItemLabel continueMenuItem;
        private CCMenuItemLabel optionsMenuItem;
        private CCMenuItemLabel creditsMenuItem;

        /// <summary>
        /// Set by BackToMenu when a game was running; StartGame then skips clearing and rebuilding,
        /// and the continue item is shown.
        /// </summary>
        public Boolean CanResume = false;

        /// <summary>
        /// Hands a start from a menu handler to Activity, which clears the flag and builds the game
        /// on its own frame.
        /// </summary>
        public Boolean StartGameRequested = false;

        public CCSprite Sky1;

        /// <summary>
        /// A hidden second copy of the background, shown while a saved game loads so the screen is
        /// not left empty.
        /// </summary>
        public CCSprite Loading;

        public bool GamePlaying;
        private float timeSinceLastAd = 0;
        /// <summary>
        /// Counts seconds toward the next autosave; starting at 12 instead of 0 makes the first
        /// autosave come 12 seconds sooner than later ones.
        /// </summary>
        private float timeSinceLastSave = 12;
        private float nextAdShowAt = 300;
        /// <summary>
        /// UpdateEntities does its work only when this passes 32, which is once every 33 calls.
        /// </summary>
        private int updateEntitiesFrameSkip = 0;
        public Boolean ForceShowTiles = false;


        /// <summary>
        /// Starts above 32 so the first DetermineVisibleNodes call shows tiles at once; after that
        /// it counts from 0 again.
        /// </summary>
        private int currentVisibleNodesFrame = 33;

        private CCPoint previousPosition = CCPoint.Zero;
        /// <summary>
        /// Counts PerformScrolling calls during player turns; together with setCamera it makes the
        /// camera reset happen on the second such call.
        /// </summary>
        private int performScrollingFramerate;

        public GameScene(CCGameView gameView) : base(gameView) { }

        /// <summary>
        /// Respawns the cursor; called after a new world is generated and whenever the cursor drops
        /// below y 0.
        /// </summary>
        private void RestartGame()
        {
            MC.Curr.World.GameCursor.Spawn();
        }

        /// <summary>
        /// Layers must exist before the menu is built, because CreateMenu adds nodes to menuLayer
        /// and hudLayer; a failure is logged and not rethrown, which leaves the scene partly built.
        /// </summary>
        public void Initialize()
        {
            try
            {
                CreateLayers();
                GameController.InitializeData();

                CreateMenu();
            }
            catch (Exception ex)
            {
                MC.Curr.LogException(ex);
            }
        }

        private void CreateMenu()
        {
            try
            {
                GameView.Stats.Enabled = false;

                Sky1 = new CCSprite("Images/background");
                Sky1.AnchorPoint = new CCPoint(0, 0);
                menuLayer.AddChild(Sky1, 0);

                Loading = new CCSprite("Images/background");
                Loading.AnchorPoint = new CCPoint(0, 0);
                Loading.Visible = false;
                menuLayer.AddChild(Loading, 0);

                credits = new Credits(hudLayer);

                // Used only to check whether a save exists, which decides if the continue item is
                // shown.
                var fileName = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), GConst.SavegameFile);

                var label = MC.Curr.GetLabel("开始新游戏", 40,"CloisterBlack");
                label.IsAntialiased = true;
                // Start hides the menu behind the full-screen panel and opens the start options;
                // the game itself is not started here.
                this.startMenuItem = new CCMenuItemLabel(label, obj =>
                {
                    this.DrawBackdrop.Visible = false;
                    this.DrawBackdropFullScreen.Visible = true;
                    this.Menu.Visible = false;
                    startOptions.Show();
                });
                startMenuItem.PositionY = -20;

                label = MC.Curr.GetLabel("设置", 40, "CloisterBlack");
                label.IsAntialiased = true;
                optionsMenuItem = new CCMenuItemLabel(label, obj =>
                {
                    Menu.Visible = false;
                    options.Show();
                });
                optionsMenuItem.PositionY = -70;

                label = MC.Curr.GetLabel("手谈", 40, "CloisterBlack");
                label.IsAntialiased = true;
                creditsMenuItem = new CCMenuItemLabel(label, obj =>
                {
                    this.DrawBackdrop.Visible = false;
                    this.DrawBackdropFullScreen.Visible = true;
                    this.Menu.Visible = false;
                    credits.Show();
                });
                this.creditsMenuItem.PositionY = -125;

                var menuItems = new List<CCMenuItem>();
                menuItems.Add(startMenuItem);
                menuItems.Add(optionsMenuItem);
                menuItems.Add(creditsMenuItem);

                label = MC.Curr.GetLabel("继续", 40, "CloisterBlack");
                label.IsAntialiased = true;
                // Continue only sets flags: Activity starts the game on a later frame, with
                // LoadFromSave true.
                this.continueMenuItem = new CCMenuItemLabel(label, obj =>
                {
                    this.Loading.Visible = true;
                    this.DrawBackdrop.Visible = false;
                    this.DrawBackdropFullScreen.Visible = false;
                    this.Menu.Visible = false;
                    this.Sky1.Visible = false;
                    LoadFromSave = true;
                    StartGameRequested = true;
                });
                // Created hidden and added last; ShowContinueItem shows it and moves the other
                // items down when a save file exists or a game can be resumed.
                this.continueMenuItem.Visible = false;
                menuItems.Add(continueMenuItem);

                if (System.IO.File.Exists(fileName) || CanResume) ShowContinueItem();

                this.DrawBackdrop = new CCDrawNode();
                // Alpha 100 of 255 is about 39% opacity; the full-screen panel's 150 is about 59%,
                // so it dims more.
                this.DrawBackdrop.DrawRect(new CCRect(0, 20, 600, 180), new CCColor4B(20, 20, 20, 100));
                menuLayer.AddChild(this.DrawBackdrop);

                this.DrawBackdropFullScreen = new CCDrawNode();
                this.DrawBackdropFullScreen.DrawRect(new CCRect(0, 0, 600, 362), new CCColor4B(20, 20, 20, 150));
                menuLayer.AddChild(this.DrawBackdropFullScreen);
                this.DrawBackdropFullScreen.Visible = false;

                Menu = new CCMenu(menuItems.ToArray());
                Menu.Color = new CCColor3B(255, 255, 255);
                menuLayer.AddChild(Menu);

                // A missing options file gives fresh options with the tutorial on; a loaded object
                // is reinitialized instead.
                options = (Options) GameController.LoadObject(GConst.OptionsFile);
                if (options == null)
                {
                    options = new Options();
                    options.TutorialEnabled = true;
                }
                else options.Initialize();
                options.Menu = Menu;

                MC.Curr.Options = options;
                MC.Curr.Options.TutorialEnabled = false;
                menuLayer.AddChild(options.Node);

                CreateCivs();

                // On a repeat call the existing start options are reinitialized instead of
                // replaced.
                if (startOptions == null) startOptions = new StartOptions();
                else startOptions.Initialize();
                startOptions.Menu = Menu;
                menuLayer.AddChild(startOptions.Node);
                menuLayer.AddChild(credits);

                MC.Curr.PlayMusic("sb_jade.mp3", 1f, true);

                // Registers Activity as the per-frame callback; every start request and gameplay
                // step runs from it.
                Schedule(Activity);
            }
            catch (Exception ex)
            {
                MC.Curr.LogException(ex);
            }
           
        }

        /// <summary>
        /// Rebuilds the list with six AI civilizations, ids 0 to 5, then makes one of them the
        /// player's. SelectedCiv defaults to the Byzantine one. Otherwise it is swapped for the new
        /// list's instance of the same runtime type, so an earlier choice survives the rebuild. If
        /// SelectedCiv is of none of these six types, the lookup gives null and setting PlayerType
        /// throws.
        /// </summary>
        public void CreateCivs()
        {
            Civilizations = new List<Civilization>();

            #region Civilizations

            var Byzantium = new ByzantineEmpire(0, PlayerType.AI);
            Civilizations.Add(Byzantium);

            var France = new FranceCivilization(1, PlayerType.AI);
            Civilizations.Add(France);

            var Poland = new PolishCivilization(2, PlayerType.AI);
            Civilizations.Add(Poland);

            var Germany = new GermanCivilization(3, PlayerType.AI);
            Civilizations.Add(Germany);

            var Russia = new RussianCivilization(4, PlayerType.AI);
            Civilizations.Add(Russia);

            var England = new EnglishCivilization(5, PlayerType.AI);
            Civilizations.Add(England);
            #endregion

            if (SelectedCiv == null) SelectedCiv = Byzantium;
            SelectedCiv = Civilizations.FirstOrDefault(c => c.GetType().ToString() == SelectedCiv.GetType().ToString());
            SelectedCiv.PlayerType = PlayerType.Player;
        }

        /// <summary>
        /// Makes room for continue at the top: continue -10, start -50, options -90, credits -135,
        /// compared with -20, -70 and -125 without it.
        /// </summary>
        private void ShowContinueItem()
        {
            this.continueMenuItem.Visible = true;
            this.continueMenuItem.PositionY = -10;
            this.startMenuItem.PositionY = -50;
            this.creditsMenuItem.PositionY = -135;
            this.optionsMenuItem.PositionY = -90;
        }

        /// <summary>
        /// Empties the three game layers with cleanup, then disposes the old world if there is one;
        /// StartGame calls it only when not resuming.
        /// </summary>
        private void ClearOldGame()
        {
            gameplayLayer.RemoveAllChildren(true);
            hudLayer.RemoveAllChildren(true);
            backgroundLayer.RemoveAllChildren(true);

            if (MC.Curr.World != null) MC.Curr.World.Dispose();
        }

        /// <summary>
        /// Saves any current world, resets the autosave counter and swaps back to the menu layers.
        /// CanResume is set only if a game was playing, and nothing in this class clears it, so a
        /// later start resumes the in-memory world.
        /// </summary>
        internal void BackToMenu()
        {

            if (MC.Curr.World != null) MC.Curr.World.Save();

            this.timeSinceLastSave = 0;
            this.Loading.Visible = false;
            this.DrawBackdrop.Visible = true;
            this.DrawBackdropFullScreen.Visible = false;
            this.Menu.Visible = true;
            Sky1.Visible = true;
            this.credits.Visible = false;
            options.Node.Visible = false;

            if (GamePlaying) CanResume = true;
            GamePlaying = false;

            backgroundLayer.Visible = false;
            hudLayer.Visible = false;
            gameplayLayer.Visible = false;
            menuLayer.Visible = true;

            if (CanResume) ShowContinueItem();
        }

        /// <summary>
        /// Set true in UpdateEntities whenever the cursor's HP has run out.
        /// </summary>
        public bool CanShowInterstital { get; set; }


        /// <summary>
        /// Called directly from Activity with null arguments, which it does not use. A fresh start
        /// clears the old game, then builds world, touch input, HUD and camera in that order: the
        /// touch input needs the world's cursor, the HUD adds the touch input and the world's
        /// inventory, and the camera reads the touch input's zoom. A resume only refreshes the
        /// current chunk's collisions. Both paths then show the game layers and set up a new
        /// tutorial.
        /// </summary>
        private void StartGame(object source, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                if (!CanResume)
                {
                    ClearOldGame();

                    CreateWorld(LoadFromSave);
                    CreateTouchListener();
                    CreateHUD(LoadFromSave);
                    CenterCameraAroundCursor();
                    // A loaded world drew its minimap before its cursor was back; the view box
                    // follows the cursor and camera, which are in place only now. A new world's
                    // is drawn when the civilizations spawn.
                    if (LoadFromSave)
                        MC.Curr.World.PlayerUI.UpdateMiniMap(MC.Curr.World.CurrentChunk);
                }
                else if (MC.Curr.World != null && MC.Curr.World.CurrentChunk != null)
                    MC.Curr.World.CurrentChunk.UpdateCollisions();

                backgroundLayer.Visible = true;
                hudLayer.Visible = true;
                gameplayLayer.Visible = true;
                menuLayer.Visible = false;

                // A new tutorial is made on every start, resumes included; a loaded game jumps
                // straight to its finish step.
                tutorial = new Tutorial();
                MC.Curr.Tutorial = tutorial;

                if (LoadFromSave) tutorial.CurrentStep = TutorialStepName.Finish;
                else if (MC.Curr.Options.TutorialEnabled) tutorial.CurrentStep = TutorialStepName.Start;

                if (MC.Curr.Options.TutorialEnabled)
                {
                    // z 256 puts the tutorial above the player UI at 255.
                    hudLayer.AddChild(tutorial.Node, 256);
                    tutorial.Node.Visible = true;
                }
                else if (tutorial != null) tutorial.Node.Visible = false;

                GamePlaying = true;
            }
            catch (Exception ex)
            {
                MC.Curr.LogException(ex);
            }
        }

        /// <summary>
        /// Any touch while credits are visible closes them and restores the menu and its small
        /// backdrop; touches at other times do nothing here.
        /// </summary>
        private void HandleTouchesBegan(List<CCTouch> touches, CCEvent touchEvent)
        {
            if (credits != null && credits.Visible)
            {
                this.DrawBackdrop.Visible = true;
                this.DrawBackdropFullScreen.Visible = false;
                credits.Visible = false;
                Menu.Visible = true;
            }
        }

        /// <summary>
        /// The inventory sits at (20, 343) with z 99999, above every other HUD child. A player UI
        /// is created only if the world lacks one, because a loaded world already got one in
        /// CreateWorld. A new overlay is made each time and, for a loaded game, updated at once.
        /// </summary>
        private void CreateHUD(Boolean loadFromSave = false)
        {
            hudLayer.AddChild(touchScreen);
            MC.Curr.World.Inventory.Node.PositionX = 20;
            MC.Curr.World.Inventory.Node.PositionY = 343;
            hudLayer.AddChild(MC.Curr.World.Inventory.Node, 99999);

            if (MC.Curr.World.PlayerUI == null)
            {
                var playerUI = new PlayerUI();
                playerUI.Node.PositionX = 0;
                playerUI.Node.PositionY = 360;
                MC.Curr.World.PlayerUI = playerUI;
                hudLayer.AddChild(playerUI.Node, 255);
            }

            var overlay = new Overlay();
            overlay.Node.PositionX = 0;
            overlay.Node.PositionY = 0;
            hudLayer.AddChild(overlay.Node);
            MC.Curr.World.Overlay = overlay;
            if (loadFromSave) overlay.Update(true);

        }

        /// <summary>
        /// Adds the cursor at (0, 0) before RestartGame spawns it; UpdateEntities exempts the
        /// cursor from its removal rule for entities at the origin.
        /// </summary>
        private void CreateEntities()
        {
            MC.Curr.World.GameCursor = new GameCursor();
            MC.Curr.World.AddEntity(MC.Curr.World.GameCursor, 0, 0, false, true);

            InitializeGame();
        }

        /// <summary>
        /// Hands the scene's civilization list to the world; the player's civilization takes the
        /// first turn and supplies the world's inventory.
        /// </summary>
        public void InitializeGame()
        {
            MC.Curr.World.Civilizations = Civilizations;

            MC.Curr.World.CurrentCivTurn = SelectedCiv;
            MC.Curr.World.PlayerCiv = SelectedCiv;

            MC.Curr.World.Inventory = MC.Curr.World.PlayerCiv.Inventory;
        }

        /// <summary>
        /// Targets the cursor at z 0 and puts the camera over it at z equal to the current zoom. It
        /// also records the cursor's position as the origin PerformScrolling offsets from. Any
        /// exception, for example with no touch input yet, is swallowed and the camera stays as it
        /// was.
        /// </summary>
        public void CenterCameraAroundCursor()
        {
            try
            {
                gameplayLayer.Camera.TargetInWorldspace = new CCPoint3(MC.Curr.World.GameCursor.Node.PositionX, MC.Curr.World.GameCursor.Node.PositionY, 0);
                gameplayLayer.Camera.CenterInWorldspace = new CCPoint3(MC.Curr.World.GameCursor.Node.PositionX, MC.Curr.World.GameCursor.Node.PositionY, touchScreen.CurrentZoom);
                MC.Curr.World.PlayerInitialPositionX = MC.Curr.World.GameCursor.Node.PositionX;
                MC.Curr.World.PlayerInitialPositionY = MC.Curr.World.GameCursor.Node.PositionY;


            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Loading deserializes the save, gives it a new player UI and attaches the layers before
        /// Reload. A new world is generated, given its cursor and civilizations, respawned, and
        /// tied to the player civilization's inventory. Both paths hide the inventory and add the
        /// world node at z 225 and particles at z 255, so particles draw over the world.
        /// </summary>
        private void CreateWorld(Boolean loadFromFile)
        {
  
            if (loadFromFile)
            {
                try
                {
                    // A failed load is logged and leaves no world: the menu comes back, and the
                    // exception ends StartGame before it builds on the missing world.
                    var w = (World) GameController.LoadObject(GConst.SavegameFile);
                    MC.Curr.World = w;

                    var playerUI = new PlayerUI();
                    playerUI.Node.PositionX = 0;
                    playerUI.Node.PositionY = 360;
                    MC.Curr.World.PlayerUI = playerUI;
                    hudLayer.AddChild(playerUI.Node, 255);


                    w.GameplayLayer = gameplayLayer;
                    w.BackgroundLayer = backgroundLayer;
                    w.Reload();
                    w.PlayMusic(0f, true);
                }
                catch (Exception ex)
                {
                    MC.Curr.LogException(ex);
                    MC.Curr.World = null;
                    BackToMenu();
                    throw;
                }
            }
            else
            {
                var w = new World();
                MC.Curr.World = w;
                w.GameplayLayer = gameplayLayer;
                w.BackgroundLayer = backgroundLayer;
                w.GenerateNew();
                CreateEntities();
                RestartGame();

                w.Inventory = MC.Curr.World.PlayerCiv.Inventory;
                w.Inventory.ShowInv = false;

                // The cursor gets the player civilization's inventory, the one ApplyInput takes
                // placed items from.
                MC.Curr.World.GameCursor.Inventory = MC.Curr.World.PlayerCiv.Inventory;
                w.Inventory.Initialize();

                w.PlayMusic(0f, true);
            }

            MC.Curr.World.Inventory.ShowInv = false;
            gameplayLayer.AddChild(MC.Curr.World.Node, 225);
            gameplayLayer.AddChild(MC.Curr.World.ParticleNode, 255);

            
        }

        /// <summary>
        /// The gameplay layer starts hidden until StartGame; the HUD layer is published on MC.Curr
        /// so other code can add to it.
        /// </summary>
        private void CreateLayers()
        {
            backgroundLayer = new CCLayer();
            AddChild(backgroundLayer);

            gameplayLayer = new CCLayer();
            AddChild(gameplayLayer);
            gameplayLayer.Visible = false;

            hudLayer = new CCLayer();
            AddChild(hudLayer);
            MC.Curr.HudLayer = hudLayer;

            var touchListener = new CCEventListenerTouchAllAtOnce();
            // Credits close on the first touch, as it begins.
            touchListener.OnTouchesBegan = HandleTouchesBegan;
            hudLayer.AddEventListener(touchListener, null);

            menuLayer = new CCLayer();
            AddChild(menuLayer);
        }

        /// <summary>
        /// Binds touch input to the current world's cursor, so it must run after CreateWorld; a
        /// fresh start replaces it.
        /// </summary>
        private void CreateTouchListener()
        {
            touchScreen = new TouchScreenInput(MC.Curr.World.GameCursor);
            touchScreen.GameplayLayer = gameplayLayer;
            MC.Curr.TouchScreen = touchScreen;
        }

        /// <summary>
        /// Each frame: first a pending start, run while holding MC.LockObj so other code locking
        /// that object waits. Then, during play: visible tiles, input, scrolling, entity sweep,
        /// autosave, and a respawn if the cursor has fallen below y 0. Each step catches its own
        /// exceptions; the outer catch logs anything else.
        /// </summary>
        private void Activity(float seconds)
        {
            try
            {
                if (StartGameRequested)
                {
                    StartGameRequested = false;
                    // StartGame runs here on the scheduled frame callback rather than inside the
                    // menu item handler, so the world is built between frames; the request is
                    // cleared first so a second tap during the build cannot queue a second start.
                    lock (MC.LockObj)
                    {
                        StartGame(null, null);
                    }
                }

                if (GamePlaying)
                {
                    DetermineVisibleNodes(seconds);
                    ApplyInput();
                    PerformScrolling(seconds);

                    UpdateEntities();
                    PerformAutosave(seconds);
                    if (MC.Curr.World.GameCursor.Node.PositionY < 0) RestartGame();
                }

            }
            catch (Exception ex)
            {
                MC.Curr.LogException(ex);
            }
        }

        private void TrailerMode()
        {
            MC.Curr.World.Inventory.Node.Visible = false;
        }

        public Boolean PopulatingWorld=false;

        float populateWorldTimer = 11f;
        private Boolean setCamera = false;
        private Boolean setInitialPosition = false;
        private float initialMapPositionX;
        private float initialMapPositionY;

        /// <summary>
        /// Every 33rd call, a dead cursor is respawned with the camera recentred, and the ad timer
        /// restarts. Then every non-cursor entity with Y below 0, Y at or above 1344, or exactly at
        /// (0, 0) is queued for removal. So is one whose X column has no chunk. For example, Y 1344
        /// is removed while 1343.9 stays, and (0, 5) stays. Entities that stay are lit when the
        /// light at their position has a value above 0.
        /// </summary>
        private void UpdateEntities()
        {
            updateEntitiesFrameSkip++;
            if (updateEntitiesFrameSkip > 32)
            {
                updateEntitiesFrameSkip = 0;
                if (MC.Curr.World.GameCursor.HP <= 0)
                {
                    timeSinceLastAd = 0;
                    CanShowInterstital = true;
                    MC.Curr.World.GameCursor.Spawn();
                    CenterCameraAroundCursor();
                }

                var toRemove = new List<GameEntity>();

                foreach (var current in MC.Curr.World.CurrentEntities)
                {

                    if (!(current is GameCursor))
                    {
                        if (current.Node.PositionY < 0 ||
                            current.Node.PositionY >= 1344f ||
                            (current.Node.PositionY == 0 && current.Node.PositionX == 0))
                        {
                            toRemove.Add(current);
                            current.ToRemove = true;
                            continue;
                        }

                        // An entity already flagged ToRemove elsewhere is neither queued here nor
                        // lit.
                        if (!current.ToRemove && MC.Curr.World.GetChunkAt(Location.GetLocX(current.Node.PositionX)) == null)
                        {
                            toRemove.Add(current);
                            current.ToRemove = true;
                            continue;
                        }
                    }
                    if (!current.ToRemove)
                    {
                        var light = MC.Curr.World.GetLightAt(current.Node.Position);
                        if (light != null && light.LightValue > 0)
                            current.ApplyLight(light);
                    }
                }

                // Removal happens only after the enumeration has finished, walking the queue from
                // its end.
                for (int i = toRemove.Count - 1; i >= 0; i--)
                {
                    if (toRemove[i] is GameCursor)
                        continue;
                    MC.Curr.World.RemoveEntity(toRemove[i]);
                }
            }
        }


        /// <summary>
        /// Shows tiles for the camera every 33 frames, or on the next frame after ForceShowTiles is
        /// set; the flag is cleared when it is used.
        /// </summary>
        private void DetermineVisibleNodes(float seconds)
        {
            try
            {
                currentVisibleNodesFrame++;

                if (currentVisibleNodesFrame > 32 || ForceShowTiles)
                {
                    ForceShowTiles = false;
                    currentVisibleNodesFrame = 0;
                    MC.Curr.World.ShowTiles(gameplayLayer.Camera);
                }
            }
            catch (Exception ex)
            {
                MC.Curr.ShowException(ex);
            }
        }
        
        /// <summary>
        /// The comparison is strict, so the save fires on the first frame whose counter has passed
        /// the threshold; that frame then adds its own time to the fresh zero.
        /// </summary>
        private void PerformAutosave(float frameTimeInSeconds)
        {
            try
            {
                // The save starts on the frame's thread, which alone changes the world and the
                // counter, once per threshold; World.Save writes the file on a pool thread, so a
                // slow write does not stall the frame.
                if (timeSinceLastSave > GConst.SavegameFrequency)
                {
                    MC.Curr.World.Save();
                    timeSinceLastSave = 0;
                }
                timeSinceLastSave += frameTimeInSeconds;
            }
            catch (Exception ex)
            {
                MC.Curr.ShowException(ex);
            }
        }

        /// <summary>
        /// A pending action runs only when the cursor can act. WasActionPressed is cleared only on
        /// a standard-controller stop or a successful placement, so in other cases the action
        /// repeats on later frames. An early return skips that frame's jump input. A placement uses
        /// up one of the current item and unequips it when RemoveItem returns 0. Hitting a
        /// destroyable tile cancels the move target and any pending jump. Jump input is used and
        /// cleared every frame, so one press acts once.
        /// </summary>
        private void ApplyInput()
        {
            try
            {
                if (MC.Curr.World.GameCursor.CanDoAction() && touchScreen.WasActionPressed)
                {
                    var result = MC.Curr.World.DoAction(MC.Curr.World.GameCursor, touchScreen.CurrentAction, touchScreen.ActionPoint, MC.Curr.World.GameCursor.Inventory.CurrentItem);

                    if (result.StopAction && MC.Curr.Options.ControllerType == ControllerType.Standard)
                    {
                        touchScreen.WasActionPressed = false;
                        return;
                    }

                    if (touchScreen.CurrentAction == ActionTypes.Place && MC.Curr.World.GameCursor.Inventory.CurrentItem != null && result.ItemPlaced)
                    {
                        touchScreen.WasActionPressed = false;
                        if (MC.Curr.World.GameCursor.Inventory.RemoveItem(MC.Curr.World.GameCursor.Inventory.CurrentItem.Entity, 1, false) == 0)
                            MC.Curr.World.GameCursor.UnEquip();
                    }

                    if (result.AffectedTile != null && result.AffectedTile.IsDestroyable)
                    {
                        MC.Curr.World.GameCursor.ResetDesiredLocation();
                        touchScreen.WasJumpPressed = false;
                    }

                    // The punch plays always on the standard controller; on any other controller
                    // it plays only on a passable or destroyable tile while the cursor is not
                    // jumping.
                    if (MC.Curr.Options.ControllerType == ControllerType.Standard ||
                        (result.AffectedTile != null && (result.AffectedTile.IsPassable || result.AffectedTile.IsDestroyable) && !MC.Curr.World.GameCursor.IsJumping))
                    {
                        MC.Curr.World.GameCursor.Punch(touchScreen.ActionPoint);
                    }

                    MC.Curr.World.GameCursor.LastTimeAction = DateTime.Now;
                }

                MC.Curr.World.GameCursor.ApplyInput(touchScreen.WasJumpPressed);
                touchScreen.WasJumpPressed = false;
            }
            catch (Exception ex)
            {
                MC.Curr.ShowException(ex);
            }
        }
        /// <summary>
        /// Works only during the player's turn; during AI turns nothing moves and the counter does
        /// not advance. Once setCamera is set nothing in this class clears it, so the camera block
        /// runs once per scene, and only if the zoom changed. On other calls the world, player and
        /// particle nodes are offset by the recorded origin minus the cursor position. For example,
        /// origin (300, 200) and cursor (340, 180) give (-40, 20), moving the drawn world opposite
        /// to the cursor.
        /// </summary>
        private void PerformScrolling(float frameTimeInSeconds)
        {
          
            try
            {
                if ((MC.Curr.World.CurrentCivTurn != null) && (MC.Curr.World.CurrentCivTurn.PlayerType == PlayerType.Player))
                {
                    if ((performScrollingFramerate > 0) && (!setCamera))
                        {
                        setCamera = true;
                        performScrollingFramerate = 0;

                            if (touchScreen.PreviousZoom != touchScreen.CurrentZoom)
                            {

                                previousPosition = MC.Curr.World.GameCursor.Node.Position;
                                gameplayLayer.Camera.TargetInWorldspace = new CCPoint3(MC.Curr.World.GameCursor.Node.PositionX, MC.Curr.World.GameCursor.Node.PositionY, 0);
                                gameplayLayer.Camera.CenterInWorldspace = new CCPoint3(MC.Curr.World.GameCursor.Node.PositionX, MC.Curr.World.GameCursor.Node.PositionY, touchScreen.CurrentZoom);
                                MC.Curr.World.PlayerInitialPositionX = MC.Curr.World.GameCursor.Node.PositionX;
                                MC.Curr.World.PlayerInitialPositionY = MC.Curr.World.GameCursor.Node.PositionY;

                                if (!setInitialPosition)
                                {
                                    initialMapPositionX = MC.Curr.World.GameCursor.Node.PositionX;
                                    initialMapPositionY = MC.Curr.World.GameCursor.Node.PositionY;
                                }
                        }
                    }
                    else
                    {
                        MC.Curr.World.Node.PositionX = MC.Curr.World.PlayerInitialPositionX - MC.Curr.World.GameCursor.Node.PositionX;
                        MC.Curr.World.Node.PositionY = MC.Curr.World.PlayerInitialPositionY - MC.Curr.World.GameCursor.Node.PositionY;
                        MC.Curr.World.PlayerNode.PositionX = MC.Curr.World.PlayerInitialPositionX - MC.Curr.World.GameCursor.Node.PositionX;
                        MC.Curr.World.PlayerNode.PositionY = MC.Curr.World.PlayerInitialPositionY - MC.Curr.World.GameCursor.Node.PositionY;
                        MC.Curr.World.ParticleNode.PositionX = MC.Curr.World.Node.PositionX;
                        MC.Curr.World.ParticleNode.PositionY = MC.Curr.World.Node.PositionY;
                    }

                performScrollingFramerate++;

                }
            }
            catch (Exception ex)
            {
                MC.Curr.ShowException(ex);
            }
        }

        private Boolean leftChunkGenerating, rightChunkGenerating;

        /// <summary>
        /// Generates a missing left or right neighbour of the current chunk at once, linked to it,
        /// then switches chunk by the cursor's X. A flag is cleared only when generation succeeds,
        /// so a failed side is not tried again.
        /// </summary>
        private void GenerateChunkIfNeeded(float seconds)
        {
            try
            {
                if (MC.Curr.World.CurrentChunk.LeftChunk == null && !leftChunkGenerating)
                {
                    leftChunkGenerating = true;
                    try
                    {
                        MC.Curr.World.CurrentChunk.LeftChunk = MC.Curr.World.GenerateNewChunk(MC.Curr.World.CurrentChunk.X - 1, null, MC.Curr.World.CurrentChunk, true);
                        leftChunkGenerating = false;
                    }
                    catch (Exception ex)
                    {
                        MC.Curr.LogException(ex);
                    }
                }

                if (MC.Curr.World.CurrentChunk.RightChunk == null && !rightChunkGenerating)
                {
                    rightChunkGenerating = true;
                    try
                    {
                        MC.Curr.World.CurrentChunk.RightChunk = MC.Curr.World.GenerateNewChunk(MC.Curr.World.CurrentChunk.X + 1, MC.Curr.World.CurrentChunk, null, true);
                        rightChunkGenerating = false;
                    }
                    catch (Exception ex)
                    {
                        MC.Curr.LogException(ex);
                    }
                }
                ChangeChunk();
            }
            catch (Exception ex)
            {
                MC.Curr.ShowException(ex);
            }
        }

        private int currentChunkIndex;

        /// <summary>
        /// Works out the chunk index from the cursor's X and makes that chunk the world's current
        /// one.
        /// </summary>
        private void ChangeChunk()
        {
            currentChunkIndex = Chunk.GetIndexByPositionX(MC.Curr.World.GameCursor.Node.Position.X);

            MC.Curr.World.SetChunkByX(currentChunkIndex);
        }


        /// <summary>
        /// The player's civilization; CreateCivs defaults it to the Byzantine one and swaps in the
        /// matching instance from the new list.
        /// </summary>
        public Civilization SelectedCiv;
    }
}
