/*
 * Builds and drives the human player's heads-up layer as one CCNode tree: the details of the
 * selected unit or city, the resource bar, the trade and diplomacy panels, a terrain panel and a
 * modal alert box. Click handlers change a small piece of state, such as CurrentCityTab,
 * CurrentCivTab, a relation or ChangedProduction, and then call Update. Update applies the civ tab
 * and, on a human turn, rebuilds the visible panels from MC.Curr.World. A purchase goes through
 * the alert box twice: first an amount slider, then a destination city. Scene.GamePlaying is
 * shared state: open civ tabs and the alert box clear it, and the end turn button acts only while
 * it is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Fenvivel.Entities;
using Fenvivel.Entities.GameEntities;
using Fenvivel.Entities.UI;
using Fenvivel.Utils;
using Fenvivel.Shared.Entities.GameEntities;
using Fenvivel.Shared.Entities.GameEntities.Civilizations;
using CocosSharp;

namespace Fenvivel.Shared.Entities.UI
{
    /// <summary>
    /// Every scene-graph field is marked NonSerialized, so a serialized Overlay keeps plain state
    /// such as the end turn button state, the relations, the diplomatic message, the notifications
    /// and the production paging index. Its nodes are built by the constructor.
    /// </summary>
    [Serializable]
    public class Overlay
    {
        [NonSerialized]
        CCNode node;
        /// <summary>
        /// Created on first access whenever the field is null. The constructor adds every panel,
        /// label and button to this node.
        /// </summary>
        public CCNode Node
        {
            get { return node ?? (node = new CCNode()); }
        }

        [NonSerialized]
        CCNode gameStatsNode;

        [NonSerialized]
        CCEventListenerTouchAllAtOnce touchListener;
        [NonSerialized]
        ImageButton endTurnButton;
        /// <summary>
        /// Chooses the end turn button's sprite in Update. It is set through SetEndTurnButtonStatus
        /// and read by EndTurnButton_Click, which uses it to decide between ending the turn and
        /// cycling units.
        /// </summary>
        TurnButtonStates EndTurnButtonState;
        [NonSerialized]
        ImageButton toggleGridButton;
        [NonSerialized]
        ImageButton diplomacyButton;
        [NonSerialized]
        ImageButton civStatsButton;
        [NonSerialized]
        ImageButton sleepButton;
        [NonSerialized]
        ImageButton skipTurnButton;
        /// <summary>
        /// Chooses which city panel ShowCityMenu shows. The three tab buttons at the right edge of
        /// the city panel change it.
        /// </summary>
        [NonSerialized]
        public CityMenuTabs CurrentCityTab = CityMenuTabs.Stats;
        /// <summary>
        /// Chooses which civilization panel ShovCivTab shows. None is the only value for which
        /// ShovCivTab sets GamePlaying back to true.
        /// </summary>
        [NonSerialized]
        public CivMenuTabs CurrentCivTab = CivMenuTabs.None;
        [NonSerialized]
        ImageButton improveTileButton;
        [NonSerialized]
        ImageButton buildRoadButton;

        [NonSerialized]
        CCSprite overlaySprite;
        [NonSerialized]
        CCSprite unitDetailsSmall;
        [NonSerialized]
        public CCSprite unitDetailsLarge;
        [NonSerialized]
        public CCSprite unitDetailsLargeNoCarriage;
        [NonSerialized]
        public CCSprite cityDetailsPopulation;
        [NonSerialized]
        public CCSprite cityDetailsSprite;
        [NonSerialized]
        public CCSprite civDiplomacySprite;
        [NonSerialized]
        public CCSprite terrainInfoPanelSprite;
        /// <summary>
        /// The tile whose yields node was last moved into the terrain panel. HideTerrainInfoPanel
        /// uses it to put that node back at the tile's own position.
        /// </summary>
        [NonSerialized]
        public Tile terrainInfoPanelTile;
        [NonSerialized]
        public CCSprite alertScreenSprite;
        [NonSerialized]
        public CCLabel alertScreenTitleLabel;
        [NonSerialized]
        public CCLabel alertScreenTextLabel;
        [NonSerialized]
        public CCNode alertScreenCustomNode;
        [NonSerialized]
        public CCSprite cityProductionSprite;
        [NonSerialized]
        public ImageButton alertScreenConfirmButton;
        [NonSerialized]
        public ImageButton alertScreenCancelButton;

        [NonSerialized]
        CCLabel lblCityPopulation;
  
        /// <summary>
        /// Two name labels sit at the same spot, at 29 and 23 points. Update shows the smaller one
        /// when the caption is longer than eight characters.
        /// </summary>
        [NonSerialized]
        CCLabel currentUnitName30;
  
        [NonSerialized]
        CCLabel currentUnitName22;
        [NonSerialized]
        CCLabel currentUnitStats;

        [NonSerialized]
        Button toggleUnitDetails;
        /// <summary>
        /// Four fixed slot buttons, filled in order by ShowCarriedUnits. Each button's Index is its
        /// slot number.
        /// </summary>
        [NonSerialized]
        List<ImageButton> carriedUnitButtons;
        [NonSerialized]
        CCNode cityDetails;
        [NonSerialized]
        CCNode civDetails;
        [NonSerialized]
        CCNode cityStatsTab;
        [NonSerialized]
        CCNode cityProductionTab;
        [NonSerialized]
        CCNode cityBuildingsTab;
        [NonSerialized]
        CCNode carriedUnitSlots;

        [NonSerialized]
        ImageButton ibCityBuild;
        [NonSerialized]
        ImageButton ibCityStats;
        [NonSerialized]
        ImageButton ibBuildingsBuilt;
        
        /// <summary>
        /// Decides what the alert box's confirm button does. ShowAlertScreen sets it on every call.
        /// </summary>
        AlertScreenAction CurrentAlertScreenAction;
        [NonSerialized]
        CCDrawNode drawNode = new CCDrawNode();
        /// <summary>
        /// Toggled by the E button. When false, Update hides the city menu and shows only the small
        /// unit frame.
        /// </summary>
        bool ShowUnitDetails = true;
        /// <summary>
        /// Raised by the end turn and grid buttons and lowered again by Activity on its one second
        /// tick.
        /// </summary>
        public bool OverlayAction = false;
        /// <summary>
        /// City chooser for the BuyResource step of the alert box. Its CurrentEntity becomes the
        /// destination city on confirm.
        /// </summary>
        [NonSerialized]
        Selector selector;
        /// <summary>
        /// The city whose storage sprites are currently in cityStatsTab, so that they can be
        /// removed when another city is shown.
        /// </summary>
        [NonSerialized]
        City previouslySelectedCity = null;
        private bool loadFromSave;
        [NonSerialized]
        CCLabel lblAvailable;
        [NonSerialized]
        CCLabel lblTradingTitleText;
        [NonSerialized]
        CCNode tradingSelectLeader;
        [NonSerialized]
        CCLabel diplomacyText;
        [NonSerialized]
        CCNode diplomacySelectLeader;
        [NonSerialized]
        CCNode diplomacySelectAnswer;
        [NonSerialized]
        CCNode civStatsNode;
        [NonSerialized]
        CCNode civResourcesStatsNode;
        [NonSerialized]
        CCNode civOtherCivResourcesStatsNode;
        [NonSerialized]
        CCNode currentLeaderHead;
        /// <summary>
        /// The relation shown in the ContactLeader tab. Chosen answers are sent to its
        /// civilization.
        /// </summary>
        public DiplomaticRelation CurrentDiplomaticRelation;
        /// <summary>
        /// The partner chosen in the trade tab. Null makes the tab list trading partners instead of
        /// one partner's resources.
        /// </summary>
        public DiplomaticRelation CurrentTradingRelation;
        [NonSerialized]
        CCNode currentProdNode;
        [NonSerialized]
        CCSprite currentlyProducingSprite;
        [NonSerialized]
        CCLabel currentlyProducintLabel;
        [NonSerialized]
        CCLabel currentlyPopulationGrowthTurns;
        [NonSerialized]
        CCNode availableProductionNodes;
  
        [NonSerialized]
        CCNode builtBuildingsNodes;
        [NonSerialized]
        CCDrawNode productionProgressBar;
        [NonSerialized]
        CCDrawNode populationProgressBar;

        /// <summary>
        /// Index of the first entry of city.AvailableProduction that the production list reads. It
        /// is shared by all cities and changed only by the arrow buttons.
        /// </summary>
        int firstProductionIdx;
        /// <summary>
        /// Number of entries read per page. The entry that is already in production is skipped, so
        /// a page can show fewer rows.
        /// </summary>
        int productionPerPage = 6;
        [NonSerialized]
        CCNode requiredProduction;
        /// <summary>
        /// Seconds accumulated by Activity. It wraps to zero after passing one second.
        /// </summary>
        float overlayActionTimer;
        [NonSerialized]
        private CCLabel turnNumber;
        /// <summary>
        /// Forces ShowCityTabProduction to rebuild the producing sprite, the required resources and
        /// the list of choices. ShowCityTabProduction clears it again when it finishes.
        /// </summary>
        public bool ChangedProduction = false;
        /// <summary>
        /// The last message from the other civilization. It picks the text and answers that are
        /// shown, and EndConversation closes the talk.
        /// </summary>
        public DiplomaticMessageType CurrentDiploMessage;
        /// <summary>
        /// Queue of pending diplomatic screens. ShowNextNotification takes them from the front.
        /// </summary>
        public List<Notification> Notifications = new List<Notification>();
        /// <summary>
        /// The other civilization's resource picked with a Buy button. The slider writes the chosen
        /// amount and price onto it.
        /// </summary>
        public StorageResource CurrentTradingResource { get; private set; }
        /// <summary>
        /// Confirm actions of the alert box: leave to the menu, just close, go on to the city step
        /// of a purchase, or complete the purchase.
        /// </summary>
        public enum AlertScreenAction
        {
            EndGame,
            CloseWindow,
            ChooseDestinationCity,
            BuyResource
        }
        /// <summary>
        /// Needs GameController.SpriteSheet and MC.Curr.World with a PlayerCiv, because it colours
        /// the population badge with the player's colour and ends with Update, which reads the
        /// current turn.
        /// </summary>
        public Overlay()
        {
            CCSpriteFrame frame = null;
            // Each panel image is looked up in the shared sprite sheet by its texture file name.
            frame = GameController.SpriteSheet.Frames.Find(i => i.TextureFilename == "overlay.png");
            overlaySprite = new CCSprite(frame);
            overlaySprite.BlendFunc = CCBlendFunc.AlphaBlend;
            // The base overlay is anchored at its lower left corner at the origin and is added
            // first, at z 0.
            overlaySprite.AnchorPoint = new CCPoint(0, 0);
            overlaySprite.PositionX = 0;
            overlaySprite.PositionY = 0;
            Node.AddChild(overlaySprite, 0);


            frame = GameController.SpriteSheet.Frames.Find(i => i.TextureFilename == "cityDetails.png");
            cityDetailsSprite = new CCSprite(frame);
            cityDetailsSprite.BlendFunc = CCBlendFunc.AlphaBlend;
            // The city, production and unit detail frames share one spot, each anchored by its
            // top-right corner at (600, 360). They overlap, and Update and ShowCityMenu decide
            // which one is visible.
            cityDetailsSprite.AnchorPoint = new CCPoint(1, 1);
            cityDetailsSprite.PositionX = 600;
            cityDetailsSprite.PositionY = 360;
            Node.AddChild(cityDetailsSprite, 0);

            frame = GameController.SpriteSheet.Frames.Find(i => i.TextureFilename == "cityProduction.png");
            cityProductionSprite = new CCSprite(frame);
            cityProductionSprite.BlendFunc = CCBlendFunc.AlphaBlend;
            cityProductionSprite.AnchorPoint = new CCPoint(1, 1);
            cityProductionSprite.PositionX = 600;
            cityProductionSprite.PositionY = 360;
            Node.AddChild(cityProductionSprite, 0);

            frame = GameController.SpriteSheet.Frames.Find(i => i.TextureFilename == "cityDetailsPopulation.png");
            cityDetailsPopulation = new CCSprite(frame);
            cityDetailsPopulation.BlendFunc = CCBlendFunc.AlphaBlend;
            cityDetailsPopulation.AnchorPoint = new CCPoint(0, 0);
            cityDetailsPopulation.PositionX = 418;
            cityDetailsPopulation.PositionY = 307;
            // The population badge takes the player civilization's colour once, at construction.
            cityDetailsPopulation.Color = new CCColor3B(MC.Curr.World.PlayerCiv.CivColor);
            Node.AddChild(cityDetailsPopulation, 1);

            frame = GameController.SpriteSheet.Frames.Find(i => i.TextureFilename == "unitDetailsSmall.png");
            unitDetailsSmall = new CCSprite(frame);
            unitDetailsSmall.BlendFunc = CCBlendFunc.AlphaBlend;
            unitDetailsSmall.AnchorPoint = new CCPoint(1, 1);
            unitDetailsSmall.PositionX = 600;
            unitDetailsSmall.PositionY = 360;
            Node.AddChild(unitDetailsSmall, 0);


            frame = GameController.SpriteSheet.Frames.Find(i => i.TextureFilename == "unitDetailsLarge.png");
            unitDetailsLarge = new CCSprite(frame);
            unitDetailsLarge.BlendFunc = CCBlendFunc.AlphaBlend;
            unitDetailsLarge.AnchorPoint = new CCPoint(1, 1);
            unitDetailsLarge.PositionX = 600;
            unitDetailsLarge.PositionY = 360;
            unitDetailsLarge.Visible = false;
            Node.AddChild(unitDetailsLarge, 0);

            frame = GameController.SpriteSheet.Frames.Find(i => i.TextureFilename == "unitDetailsLargeNoCarriage.png");
            unitDetailsLargeNoCarriage = new CCSprite(frame);
            unitDetailsLargeNoCarriage.BlendFunc = CCBlendFunc.AlphaBlend;
            unitDetailsLargeNoCarriage.AnchorPoint = new CCPoint(1, 1);
            unitDetailsLargeNoCarriage.PositionX = 600;
            unitDetailsLargeNoCarriage.PositionY = 360;
            unitDetailsLargeNoCarriage.Visible = false;
            Node.AddChild(unitDetailsLargeNoCarriage, 0);

            gameStatsNode = new CCNode();
            Node.AddChild(gameStatsNode, 0);

            lblCityPopulation = MC.Curr.GetLabel("", 30, "CloisterBlack");
            lblCityPopulation.IsAntialiased = true;
            lblCityPopulation.HorizontalAlignment = CCTextAlignment.Center;
            lblCityPopulation.PositionX = 432;
            lblCityPopulation.PositionY = 328;
            // Labels go at z 101 in the same parent as the alert box, which uses z 100, so they
            // draw above it.
            Node.AddChild(lblCityPopulation, 101);

            currentUnitName30 = MC.Curr.GetLabel("", 29, "CloisterBlack");
            currentUnitName30.IsAntialiased = false;
            currentUnitName30.HorizontalAlignment = CCTextAlignment.Left;
            currentUnitName30.VerticalAlignment = CCVerticalTextAlignment.Center;
            currentUnitName30.PositionX = 505;
            currentUnitName30.PositionY = 328;
            currentUnitName30.Dimensions = new CCSize(105, 36);
            Node.AddChild(currentUnitName30, 101);

            currentUnitName22 = MC.Curr.GetLabel("", 23, "CloisterBlack");
            currentUnitName22.IsAntialiased = false;
            currentUnitName22.HorizontalAlignment = CCTextAlignment.Left;
            currentUnitName22.VerticalAlignment = CCVerticalTextAlignment.Center;
            currentUnitName22.PositionX = 505;
            currentUnitName22.PositionY = 328;
            currentUnitName22.Dimensions = new CCSize(105, 36);
            Node.AddChild(currentUnitName22, 101);
           
            currentUnitStats = MC.Curr.GetLabel("", 28, "Munro");
            // Rendered at 28 points and scaled to half size, the same pattern as the other small
            // Munro labels in this class.
            currentUnitStats.Scale = 0.5F;
            currentUnitStats.IsAntialiased = true;
            currentUnitStats.HorizontalAlignment = CCTextAlignment.Left;
            currentUnitStats.VerticalAlignment = CCVerticalTextAlignment.Top;
            currentUnitStats.PositionX = 455;
            currentUnitStats.PositionY = 255;
            Node.AddChild(currentUnitStats, 101);

            turnNumber = MC.Curr.GetLabel("", 28, "Munro");
            turnNumber.Scale = 0.5F;
            turnNumber.IsAntialiased = true;
            turnNumber.HorizontalAlignment = CCTextAlignment.Left;
            turnNumber.PositionX = 250;
            turnNumber.PositionY = 343;
            Node.AddChild(turnNumber, 101);

            // Each toolbar button routes to a handler below. Buttons created with an empty sprite
            // name have no image until a handler or Update assigns a SpriteFileName and redraws
            // them.
            endTurnButton = new ImageButton("endTurnButton.png", 48, 63, false, false);
            endTurnButton.Click += EndTurnButton_Click;
            endTurnButton.Node.Position = new CCPoint(350, 2);
            Node.AddChild(endTurnButton.Node, 0);

            toggleGridButton = new ImageButton("", 28, 30, false, false);
            toggleGridButton.Node.Position = new CCPoint(150, 72);
            toggleGridButton.Click += ToggleGridButton_Click;
            Node.AddChild(toggleGridButton.Node, 0);

            civStatsButton = new ImageButton("", 29, 31, false, false);
            civStatsButton.Node.Position = new CCPoint(283, 329);
            civStatsButton.Click += CivStatsButton_Click;
            Node.AddChild(civStatsButton.Node, 0);

            diplomacyButton = new ImageButton("", 29, 31, false, false);
            diplomacyButton.Node.Position = new CCPoint(310, 329);
            diplomacyButton.Click += DiplomacyButton_Click;
            Node.AddChild(diplomacyButton.Node, 0);

            sleepButton = new ImageButton("sleepButton.png", 27, 27, false, false);
            sleepButton.Node.Position = new CCPoint(451, 18);
            sleepButton.Click += SleepButton_Click;
            Node.AddChild(sleepButton.Node, 0);

            skipTurnButton = new ImageButton("skipTurnButton.png", 27, 27, false, false);
            skipTurnButton.Node.Position = new CCPoint(518, 18);
            skipTurnButton.Click += SkipTurnButton_Click;
            Node.AddChild(skipTurnButton.Node, 0);

            improveTileButton = new ImageButton("buildCityButtonActive.png", 27, 27, false, false);
            improveTileButton.Node.Position = new CCPoint(485, 18);
            improveTileButton.Click += ImproveTileButton_Click;
            Node.AddChild(improveTileButton.Node, 0);

            buildRoadButton = new ImageButton("buildRoadButton.png", 27, 27, false, false);
            buildRoadButton.Node.Position = new CCPoint(555, 18);
            buildRoadButton.Click += BuildRoadButton_Click;
            Node.AddChild(buildRoadButton.Node, 0);

            // The E button toggles ShowUnitDetails.
            toggleUnitDetails = new Button("E", 42, 46, 6 , false);
            toggleUnitDetails.Click += ToggleUnitDetails_Click;
            toggleUnitDetails.Node.Position = new CCPoint(550, 314);
            Node.AddChild(toggleUnitDetails.Node, 0);

            carriedUnitSlots = new CCNode();
            Node.AddChild(carriedUnitSlots, 0);
            carriedUnitButtons = new List<ImageButton>();
            // Four carried-unit slots, 34 px apart, at x 430, 464, 498 and 532 and y 173.
            // ShowCarriedUnits later moves the whole row.
            for (int i = 0; i < 4; i++)
            {
                ImageButton ibCarried = new ImageButton("", 27, 27, false, false);
                ibCarried.Node.Position = new CCPoint(430 + (i * 34), 173);
                ibCarried.Click += CarriedUnitSlot_Click;
                ibCarried.Index = i;
                carriedUnitSlots.AddChild(ibCarried.Node, 0);
                carriedUnitButtons.Add(ibCarried);
            }
            // Hidden until Update or ShowCityMenu shows a carrier or a city.
            carriedUnitSlots.Visible = false;

            cityDetails = new CCNode();
            Node.AddChild(cityDetails, 0);

            // Container for the trade and diplomacy panels. It stays hidden until ShovCivTab opens
            // a tab.
            civDetails = new CCNode();
            civDetails.Visible = false;
            Node.AddChild(civDetails, 0);

            frame = GameController.SpriteSheet.Frames.Find(i => i.TextureFilename == "civDiplomacySprite.png");
            civDiplomacySprite = new CCSprite(frame);
            civDiplomacySprite.BlendFunc = CCBlendFunc.AlphaBlend;
            civDiplomacySprite.AnchorPoint = new CCPoint(0, 1);
            civDiplomacySprite.PositionX = 0;
            civDiplomacySprite.PositionY = 328;
            civDetails.AddChild(civDiplomacySprite, 1);

            // Both the terrain panel and the alert box are attached to Node before the first
            // Update. The game over box relies on the alert box existing at any later time.
            InitializeTerrainInfoPanelSprite();
            InitializeAlertScreen();

            cityStatsTab = new CCNode();
            cityDetails.AddChild(cityStatsTab, 0);

            cityProductionTab = new CCNode();
            cityDetails.AddChild(cityProductionTab, 0);

            cityBuildingsTab = new CCNode();
            cityDetails.AddChild(cityBuildingsTab, 0);

            // The city tab buttons are stacked 37 px apart at x 566: stats on top, then
            // production, then buildings.
            ibCityStats = new ImageButton("", 27, 37, false, false);
            ibCityStats.Node.Position = new CCPoint(566, 250);
            ibCityStats.Click += IbCityStats_Click;
            cityDetails.AddChild(ibCityStats.Node, 0);

            ibCityBuild = new ImageButton("", 27, 37, false, false);
            ibCityBuild.Node.Position = new CCPoint(566, 213);
            ibCityBuild.Click += IbCityBuild_Click;
            cityDetails.AddChild(ibCityBuild.Node, 0);

            ibBuildingsBuilt = new ImageButton("", 27, 37, false, false);
            ibBuildingsBuilt.Node.Position = new CCPoint(566, 176);
            ibBuildingsBuilt.Click += IbBuildingsBuilt_Click;
            cityDetails.AddChild(ibBuildingsBuilt.Node, 0);

            // Moving touches go to the same handler as new touches, so dragging across the minimap
            // keeps moving the cursor.
            touchListener = new CCEventListenerTouchAllAtOnce();
            touchListener.OnTouchesBegan = HandleTouchesBegan;
            touchListener.OnTouchesMoved = HandleTouchesBegan;
            Node.AddEventListener(touchListener);

            // Activity runs every frame to lower OverlayAction.
            Node.Schedule(Activity);
            // The first Update draws the initial state of every panel.
            Update();
        }

        /// <summary>
        /// Builds the hidden modal box, centred at (300, 180). It holds a title, a body, a custom
        /// node for a slider or selector, and confirm and cancel buttons. The texts set here are
        /// replaced on each ShowAlertScreen call.
        /// </summary>
        private void InitializeAlertScreen()
        {
            
            var frame = GameController.SpriteSheet.Frames.Find(i => i.TextureFilename == "alertScreenSprite.png");
            alertScreenSprite = new CCSprite(frame);
            alertScreenSprite.Visible = false;
            alertScreenSprite.BlendFunc = CCBlendFunc.AlphaBlend;
            alertScreenSprite.AnchorPoint = new CCPoint(0.5F, 0.5F);
            alertScreenSprite.PositionX = 300;
            alertScreenSprite.PositionY = 180;
            Node.AddChild(alertScreenSprite, 100);


            alertScreenTitleLabel = MC.Curr.GetLabel("你确定吗？", 30, "CloisterBlack");
            alertScreenTitleLabel.Dimensions = new CCSize(340, 100);
            alertScreenTitleLabel.HorizontalAlignment = CCTextAlignment.Center;
            alertScreenTitleLabel.VerticalAlignment = CCVerticalTextAlignment.Top;
            alertScreenTitleLabel.PositionX = 190;
            alertScreenTitleLabel.PositionY = 72;
            alertScreenTitleLabel.Color = CCColor3B.Yellow;
            alertScreenSprite.AddChild(alertScreenTitleLabel, 0);
            
            alertScreenTextLabel = MC.Curr.GetLabel("你惨败了。文明消散，我们的一切都被法国人接手", 25,"CloisterBlack" );
            alertScreenTextLabel.Dimensions = new CCSize(340, 60);
            alertScreenTextLabel.HorizontalAlignment = CCTextAlignment.Left;
            alertScreenTextLabel.VerticalAlignment = CCVerticalTextAlignment.Top;
            alertScreenTextLabel.PositionX = 190;
            alertScreenTextLabel.PositionY = 60;
            alertScreenSprite.AddChild(alertScreenTextLabel, 0);

            // ShowAlertScreen empties this node on every call before it adds a new control.
            alertScreenCustomNode = new CCNode();
            alertScreenSprite.AddChild(alertScreenCustomNode, 0);

            alertScreenConfirmButton = new ImageButton("OK", 15, "buttonLarge.png", 66, 20, false, false);
            alertScreenConfirmButton.TextColor = new CCColor3B(133, 76, 48);
            alertScreenConfirmButton.Node.PositionX = 135;
            alertScreenConfirmButton.Node.PositionY = 15;
            alertScreenConfirmButton.Click += AlertScreenConfirmButton_Click;
            alertScreenSprite.AddChild(alertScreenConfirmButton.Node, 0);

            alertScreenCancelButton = new ImageButton("Cancel", 15, "buttonLarge.png", 66, 20, false, false);
            alertScreenCancelButton.TextColor = new CCColor3B(133, 76, 48);
            alertScreenCancelButton.Node.PositionX = 215;
            alertScreenCancelButton.Node.PositionY = 15;
            alertScreenCancelButton.Click += AlertScreenCancelButton_Click;
            alertScreenSprite.AddChild(alertScreenCancelButton.Node, 0);
        }
        /// <summary>
        /// Acts only while the box is shown. It closes the box and lets play resume without running
        /// CurrentAlertScreenAction.
        /// </summary>
        private void AlertScreenCancelButton_Click(object sender, EventArgs e)
        {
            if(alertScreenSprite.Visible)
            {
                GameController.Scene.GamePlaying = true;
                alertScreenSprite.Visible = false;

            }
        }
        /// <summary>
        /// The terrain panel is anchored at (0, 106) and starts hidden. ShowTerrainInfoPanel fills
        /// it.
        /// </summary>
        private void InitializeTerrainInfoPanelSprite()
        {

            CCSpriteFrame frame = GameController.SpriteSheet.Frames.Find(i => i.TextureFilename == "terrainInfoPanel.png");
            terrainInfoPanelSprite = new CCSprite(frame);
            terrainInfoPanelSprite.Visible = false;
            terrainInfoPanelSprite.BlendFunc = CCBlendFunc.AlphaBlend;
            terrainInfoPanelSprite.AnchorPoint = new CCPoint(0, 0);
            terrainInfoPanelSprite.PositionX = 0;
            terrainInfoPanelSprite.PositionY = 106;
            Node.AddChild(terrainInfoPanelSprite, 0);
        }
        /// <summary>
        /// Rebuilds the panel for one tile. It layers each terrain feature over the tile sprite,
        /// lists their captions, shows the tile's yields as if the tile were worked, and adds each
        /// civilization's share of influence when the tile has an owner.
        /// </summary>
        public void ShowTerrainInfoPanel(Tile tile)
        {
            // While the chunk's tile-yield layer is visible, the call does nothing and the panel
            // keeps its current content.
            if (MC.Curr.World.CurrentChunk.TileYieldsNode.Visible)
                return;

            terrainInfoPanelTile = tile;
            terrainInfoPanelSprite.Visible = true;
            // The old children are removed, with cleanup, before anything new is added, so content
            // from an earlier tile never stacks up.
            terrainInfoPanelSprite.RemoveAllChildren(true);

            string text = "";
             

            // Tiles with no sprite, and boundary tiles, close the panel instead. The panel was
            // already made visible above, so this branch hides it again.
            if (tile.Sprite == null || tile.TileType == Blocks.Bounds)
            {
                HideTerrainInfoPanel();
                return;
            }

            CCSprite tileSprite = new CCSprite(tile.Sprite.SpriteFrame);
            tileSprite.Position = new CCPoint(20, 70);
            tileSprite.AnchorPoint = new CCPoint(0, 0);
            terrainInfoPanelSprite.AddChild(tileSprite, 0);

            text += tile.Name;


            // Feature sprites are stacked at the same point as the tile sprite, at z 1. Each
            // feature adds one caption line, with a marker when it is improved.
            foreach(var tf in tile.TerrainFeatures)
            {

                CCSprite terrainSpr = null;
                if (tf is River)
                    terrainSpr = new CCSprite(((River)tf).RiverSprite.SpriteFrame);
                else if (tf is Road)
                {
                    // A road's sprite is created on demand with Draw(false) before its frame is
                    // copied.
                    if(((Road)tf).RoadSprite ==null)
                        ((Road)tf).Draw(false);
                    terrainSpr = new CCSprite(((Road)tf).RoadSprite.SpriteFrame);

                }
                else 
                    terrainSpr = new CCSprite(tf.Sprite.SpriteFrame);

                terrainSpr.Position = new CCPoint(20, 70);
                terrainSpr.AnchorPoint = new CCPoint(0, 0);
                terrainInfoPanelSprite.AddChild(terrainSpr, 1);
                text += Environment.NewLine + tf.Caption + (tf.IsImproved? " (已升级)" : "");
            }

            // Yields are generated with IsWorked forced to true, so the panel shows what the tile
            // gives when worked. The real flag is restored right after, and TileYieldsGenerated is
            // cleared.
            bool tileIsWorked = tile.IsWorked;
            tile.IsWorked = true;
            tile.GenerateTileYields(true);
            tile.IsWorked = tileIsWorked;
            tile.TileYieldsGenerated = false;
            tile.TileYields.Visible = true;
            // The tile's own yields node is moved into the panel at (120, 97).
            // HideTerrainInfoPanel moves it back to the tile's position.
            tile.TileYields.Position = new CCPoint(120, 97);
            terrainInfoPanelSprite.AddChild(tile.TileYields, 0);

            CCLabel tileInfo = MC.Curr.GetLabel(text, 28, "Munro");
            tileInfo.Dimensions = new CCSize(200, 90);
            tileInfo.HorizontalAlignment = CCTextAlignment.Left;
            tileInfo.PositionX = 110;
            tileInfo.PositionY = 82;
            tileInfo.Scale = 0.5F;
            terrainInfoPanelSprite.AddChild(tileInfo, 0);

            // The influence block appears only when the tile has both an influence list and an
            // owner.
            if(tile.CivInfluences != null && tile.CivilizationOwner != null)
            {
                string civInfoText = "影响力";


            

                CCLabel civInfo = MC.Curr.GetLabel(civInfoText, 28, "Munro");
                civInfo.Dimensions = new CCSize(250, 90);
                civInfo.HorizontalAlignment = CCTextAlignment.Left;               
                civInfo.PositionX = 85;
                civInfo.PositionY = 40;
                civInfo.Scale = 0.5F;
                terrainInfoPanelSprite.AddChild(civInfo, 0);

                // Each share is that civilization's influence divided by the tile's
                // TotalInfluence. For example, 30 out of 120 shows as "(25%)" with no decimals.
                // The lines step 10 px down from y 30.
                float infYieldSum = tile.TotalInfluence;
                float deltaY = 0;
                foreach(var civ in tile.CivInfluences)
                {
                    float infPercent = (civ.Influence / infYieldSum)*100;
                  
                    string text2 =string.Format("{0} ({1}%)", civ.Civ.Name, infPercent.ToString("0"));
                    CCLabel civInfo2 = MC.Curr.GetLabel(text2, 28, "Munro");
                    civInfo2.Color = new CCColor3B(civ.Civ.CivColor);
                    civInfo2.Dimensions = new CCSize(250, 90);
                    civInfo2.HorizontalAlignment = CCTextAlignment.Left;
                    civInfo2.PositionX = 85;
                    civInfo2.PositionY = 30 + deltaY;
                    civInfo2.Scale = 0.5F;
                    terrainInfoPanelSprite.AddChild(civInfo2, 0);
                    deltaY -= 10;
                }

            }



        }

        /// <summary>
        /// Returns the borrowed yields node to the tile's own position, then hides the panel.
        /// </summary>
        public void HideTerrainInfoPanel()
        {
            if (terrainInfoPanelTile != null && terrainInfoPanelTile.TileYields != null)
                terrainInfoPanelTile.TileYields.Position = terrainInfoPanelTile.Position;
            terrainInfoPanelSprite.Visible = false;
        }
        /// <summary>
        /// Opens the modal box and pauses play by clearing GamePlaying; both confirm and cancel set
        /// it again. The custom area is emptied first, so no slider or selector from an earlier
        /// call remains.
        /// </summary>
        public void ShowAlertScreen(string title, string text, string textButton, string cancelTextButton, AlertScreenAction alertScreenAction)
        {
            alertScreenCustomNode.RemoveAllChildren(true);

            GameController.Scene.GamePlaying = false;

            CurrentAlertScreenAction = alertScreenAction;
            alertScreenSprite.Visible = true;
            alertScreenTitleLabel.Text = title;
            alertScreenTextLabel.Text = text;
            alertScreenConfirmButton.Node.Visible = true;
            // A slider of an earlier dialog may have disabled it.
            alertScreenConfirmButton.Enabled = true;
            alertScreenConfirmButton.Caption = textButton;
            alertScreenConfirmButton.Draw(null);
            // A null or empty cancel text hides the cancel button, so confirm is the only way out,
            // as in the game over box.
            if (!string.IsNullOrEmpty(cancelTextButton))
            {
                alertScreenCancelButton.Node.Visible = true;
                alertScreenCancelButton.Caption = cancelTextButton;
                alertScreenCancelButton.Draw(null);
            }
            else
                alertScreenCancelButton.Node.Visible = false;



            // First step of a purchase: a slider from 0 up to the seller's stock of
            // CurrentTradingResource, so BuyButton_Click must set that resource before this call.
            // The text starts at amount 0 and price 0.
            if (alertScreenAction == AlertScreenAction.ChooseDestinationCity)
            {
                Slider amountSlider = new Slider(150, 0, CurrentTradingResource.Count);
                amountSlider.Change += AmountSlider_Change;
                amountSlider.Node.PositionX = 150;
                amountSlider.Node.PositionY = 70;
                alertScreenCustomNode.AddChild(amountSlider.Node, 0);
                alertScreenTextLabel.Text = "Amount: " + 0 + Environment.NewLine + "价格：" + 0 + " GP";
            }
            else if (alertScreenAction == AlertScreenAction.BuyResource)
            {
                // Second step of a purchase: a selector over the player's cities, starting on the
                // first one. This step needs the player to own at least one city.
                selector = new Selector(28, 1);
                selector.Node.PositionX = 140;
                selector.Node.PositionY = 43;

                selector.ShowSprites = false;
                selector.Items = MC.Curr.World.PlayerCiv.Cities.ToList<GameEntity>();
                selector.CurrentEntity = selector.Items[0];
                alertScreenCustomNode.AddChild(selector.Node, 0);
                selector.Draw();
            }


        }
        /// <summary>
        /// Turns the slider value into a whole amount by rounding up, prices it at the market
        /// price, and stores both on CurrentTradingResource. Confirm is disabled when the total is
        /// more than the player's gold. For example, 2.3 becomes 3, and at 4.5 GP each the total is
        /// 13.5 GP.
        /// </summary>
        private void AmountSlider_Change(object sender, EventArgs e)
        {

            Slider slider = (Slider)sender;
            // Changes are ignored while the slider's node is hidden.
            if (slider.Node.Visible)
            {
                int value = (int)Math.Ceiling(slider.CurrentValue);
                float priceOne = MC.Curr.World.TradeMarket.GetStorageResource(CurrentTradingResource.GetType()).MarketPrice;
                float totalPrice = value * priceOne;
                if (totalPrice > MC.Curr.World.PlayerCiv.Gold.Count)
                {
                    alertScreenConfirmButton.Enabled = false;
                    alertScreenConfirmButton.Draw(null);
                }
                else
                {
                    alertScreenConfirmButton.Enabled = true;
                    alertScreenConfirmButton.Draw(null);
                }
                CurrentTradingResource.TradingAmount = value;
                CurrentTradingResource.TradingPrice = totalPrice;
                alertScreenTextLabel.Text = "Amount: " + value + Environment.NewLine + "价格" + totalPrice + " GP";

            }
        }
        /// <summary>
        /// Lets play resume first, then runs CurrentAlertScreenAction. ChooseDestinationCity
        /// reopens the box as the city step, keeping the amount and price the slider stored.
        /// BuyResource closes the box, buys into the chosen city, tells the seller, and redraws the
        /// trade tab.
        /// </summary>
        private void AlertScreenConfirmButton_Click(object sender, EventArgs e)
        {
            if (alertScreenSprite.Visible)
            {
                GameController.Scene.GamePlaying = true;
                if (CurrentAlertScreenAction == AlertScreenAction.CloseWindow)
                {
                    alertScreenSprite.Visible = false;
                }
                else if (CurrentAlertScreenAction == AlertScreenAction.EndGame)
                {
                    alertScreenSprite.Visible = false;
                    GameController.Scene.BackToMenu();
                    // Blocks resuming the lost game. Play was set running above, so BackToMenu
                    // allowed it.
                    GameController.Scene.CanResume = false;

                }
                else if (CurrentAlertScreenAction == AlertScreenAction.ChooseDestinationCity)
                {
                    // Reopening replaces the slider with the city selector and clears GamePlaying
                    // again.
                    ShowAlertScreen("选择贸易路线的目的地", "",
                        "Buy", "Cancel", AlertScreenAction.BuyResource);
                }
                else if (CurrentAlertScreenAction == AlertScreenAction.BuyResource)
                {
                    alertScreenSprite.Visible = false;
                    // The buyer is updated first, then the seller. Both receive the same resource
                    // object, which carries TradingAmount and TradingPrice.
                    MC.Curr.World.PlayerCiv.BuyResource(CurrentTradingResource, (City)selector.CurrentEntity);
                    CurrentTradingRelation.Civilization.SellResource(CurrentTradingResource);
                    CurrentCivTab = CivMenuTabs.Trade;
                    Update();

                }


            }
        }

        /// <summary>
        /// Uses the EndGame action and no cancel text, so confirming is the only way to leave the
        /// box.
        /// </summary>
        internal void ShowGameOverScreen(Civilization otherCiv)
        {
            ShowAlertScreen("我们输了", "无耻的"+otherCiv.Name +"征服了我们的最后一个城市。 我们的文明没有承受住时间的考验。", "游戏结束", "", AlertScreenAction.EndGame);
        }
        /// <summary>
        /// Toggles the trade tab. Opening it clears the chosen partner, so the list of partners is
        /// shown first.
        /// </summary>
        private void CivStatsButton_Click(object sender, EventArgs e)
        {
            MC.Curr.PlaySound("click1", 0.7F);
            if (CurrentCivTab != CivMenuTabs.Trade)
            {
                CurrentTradingRelation = null;
                CurrentCivTab = CivMenuTabs.Trade;
            }
            else
                CurrentCivTab = CivMenuTabs.None;
            Update();
        }




        /// <summary>
        /// Toggles the diplomacy tab. From any other civ tab, including ContactLeader, it switches
        /// straight to the leader list.
        /// </summary>
        private void DiplomacyButton_Click(object sender, EventArgs e)
        {
            MC.Curr.PlaySound("click1", 0.7F);

            if (CurrentCivTab != CivMenuTabs.Diplomacy)
                CurrentCivTab = CivMenuTabs.Diplomacy;
            else
                CurrentCivTab = CivMenuTabs.None;
            Update();
        }

        /// <summary>
        /// A hidden or inactive road button does nothing. Otherwise the current turn's selected
        /// unit builds a road and the overlay is redrawn.
        /// </summary>
        private void BuildRoadButton_Click(object sender, EventArgs e)
        {
            if (!buildRoadButton.Node.Visible)
                return;

            MC.Curr.PlaySound("click1", 0.7F);

            if (buildRoadButton.IsActive)
            {
                MC.Curr.World.CurrentCivTurn.SelectedUnit.BuildRoad();
                Update();
            }
        }



        /// <summary>
        /// Switches the city panel to the buildings tab and redraws it through Update.
        /// </summary>
        private void IbBuildingsBuilt_Click(object sender, EventArgs e)
        {
            MC.Curr.PlaySound("click1", 0.7F);

            CurrentCityTab = CityMenuTabs.Buildings;
            Update();
        }

        /// <summary>
        /// Skips the selected unit, moves the selection on to the next unit, and redraws. A hidden
        /// button does nothing.
        /// </summary>
        private void SkipTurnButton_Click(object sender, EventArgs e)
        {
            if (!skipTurnButton.Node.Visible)
                return;

            MC.Curr.PlaySound("click1", 0.7F);
            UnitEntity unit = MC.Curr.World.CurrentCivTurn.SelectedUnit;
            if (unit != null)
            {
                unit.SkipTurn();
                Cycle();
                Update();
            }
        }

        /// <summary>
        /// Switches the city panel to the production tab and redraws it through Update.
        /// </summary>
        private void IbCityBuild_Click(object sender, EventArgs e)
        {
            MC.Curr.PlaySound("click1", 0.7F);

            CurrentCityTab = CityMenuTabs.Production;
            Update();
        }

        /// <summary>
        /// Switches the city panel to the stats tab and redraws it through Update.
        /// </summary>
        private void IbCityStats_Click(object sender, EventArgs e)
        {
            MC.Curr.PlaySound("click1", 0.7F);

            CurrentCityTab = CityMenuTabs.Stats;
            Update();
        }

        /// <summary>
        /// Empty slots are ignored; a filled slot selects its unit.
        /// </summary>
        private void CarriedUnitSlot_Click(object sender, EventArgs e)
        {
            MC.Curr.PlaySound("click1", 0.7F);

            ImageButton ib = (ImageButton)sender;
            if (ib.Entity != null)
                SelectButton(ib);
        }


        /// <summary>
        /// Makes the clicked slot's entity the only selected one among the slots. A unit on a tile
        /// becomes the player's selected unit, is woken, and is the only unit left visible there. A
        /// unit carried by another unit has its node moved to the carrier's position. The final
        /// Update shows the new selection.
        /// </summary>
        private void SelectButton(ImageButton ib)
        {
            foreach (ImageButton ibtn in carriedUnitButtons)
            {
                if (ibtn.Entity != null && ib != ibtn)
                {
                    ibtn.IsSelected = false;
                    ibtn.Entity.IsSelected = false;
                    ibtn.Draw(ibtn.Entity.Sprite);
                }
            }
            ib.Entity.IsSelected = true;
            if (ib.Entity is UnitEntity)
            {
                UnitEntity unit = (UnitEntity)ib.Entity;



                if (unit.AttachedToTile != null)
                {
                    unit.AttachedToTile.HideAllUnitsExcept(unit);
                    MC.Curr.World.PlayerCiv.SelectedUnit = unit;
                    unit.Visible = true;
                    unit.Wake();
                }

                if (unit.CarriedOn != null)
                    unit.Node.Position = unit.CarriedOn.Node.Position;
                unit.Sprite.Visible = true;
                unit.Visible = true;
            }
            ib.IsSelected = ib.Entity.IsSelected;
            ib.Draw(ib.Entity.Sprite);
            Update();
        }
        /// <summary>
        /// Dispatches on ButtonAction, which Update set from the selected unit's type. Founding a
        /// city also scales its bar to the current zoom and centres the camera on it. An unknown
        /// action returns without redrawing.
        /// </summary>
        private void ImproveTileButton_Click(object sender, EventArgs e)
        {
            if (!improveTileButton.Node.Visible)
                return;

            MC.Curr.PlaySound("click1", 0.7F);

            if (improveTileButton.IsActive)
            {
                if (improveTileButton.ButtonAction == ButtonAction.FoundCity)
                {
                    var city = MC.Curr.World.CurrentCivTurn.FoundCity(MC.Curr.World.CurrentCivTurn.SelectedUnit);
                    if (city != null)
                    {
                        // The bar's scale follows the zoom relative to the starting zoom. At twice
                        // InitialZoom, for example, the bar is drawn at twice CityBarScale.
                        city.CityBar.Scale = MC.Curr.TouchScreen.CurrentZoom / GConst.InitialZoom * GConst.CityBarScale;
                        MC.Curr.TouchScreen.CenterCameraAroundCity(city);
                    }
                }
                else if (improveTileButton.ButtonAction == ButtonAction.BuildFarm)
                {
                    MC.Curr.World.CurrentCivTurn.SelectedUnit.BuildFarm();
                }
                else if (improveTileButton.ButtonAction == ButtonAction.BuildCattleFarm)
                {
                    MC.Curr.World.CurrentCivTurn.SelectedUnit.BuildCattleFarm();
                }
                else if (improveTileButton.ButtonAction == ButtonAction.BuildHorsePasture)
                {
                    MC.Curr.World.CurrentCivTurn.SelectedUnit.BuildHorsePasture();
                }
                else if (improveTileButton.ButtonAction == ButtonAction.BuildCamp)
                {
                    MC.Curr.World.CurrentCivTurn.SelectedUnit.BuildCamp();
                }
                else if (improveTileButton.ButtonAction == ButtonAction.BuildMine)
                {
                    MC.Curr.World.CurrentCivTurn.SelectedUnit.BuildMine();
                }
                else if (improveTileButton.ButtonAction == ButtonAction.BuildFish)
                {
                    MC.Curr.World.CurrentCivTurn.SelectedUnit.BuildFish();
                }
                else
                    return;

                Update();
            }
        }

        /// <summary>
        /// Toggles sleep for the current turn's selected unit. When a unit falls asleep on a city
        /// tile, only the city stays visible on that tile.
        /// </summary>
        private void SleepButton_Click(object sender, EventArgs e)
        {
            if (!sleepButton.Node.Visible)
                return;

            MC.Curr.PlaySound("click1", 0.7F);

            UnitEntity unit = MC.Curr.World.CurrentCivTurn.SelectedUnit;
            if (unit != null)
            {
                if (!unit.IsSleeping)
                {
                    unit.GoSleeping();
                    if (unit.IsOnCityTile)
                    {
                        City cityStandingOn = unit.GetCityStandingOn();
                        cityStandingOn.AttachedToTile.HideAllUnitsExcept(cityStandingOn);
                    }
                }
                else
                {
                    unit.Wake();
                }

                Update(); //needed for cities, to force showing buttons

            }
        }

        /// <summary>
        /// Flips between the full detail panels and the small unit frame.
        /// </summary>
        private void ToggleUnitDetails_Click(object sender, EventArgs e)
        {
            MC.Curr.PlaySound("click1", 0.7F);

            ShowUnitDetails = !ShowUnitDetails;
            Update();
        }

        /// <summary>
        /// Fills the name and stats labels for a selection that is not a city, and is skipped on an
        /// AI turn. Workers show fractional moves and their charges; other units show their
        /// strength.
        /// </summary>
        public void ShowSelectedUnitStats()
        {

            if (MC.Curr.World.CurrentCivTurn.PlayerType == PlayerType.AI)
                return;

            if (!(MC.Curr.World.PlayerCiv.SelectedUnit is City))
            {
                currentUnitName30.Text = MC.Curr.World.PlayerCiv.SelectedUnit.Caption;
                currentUnitName22.Text = MC.Curr.World.PlayerCiv.SelectedUnit.Caption;
            }

            if (MC.Curr.World.PlayerCiv.SelectedUnit is Worker)
            {
                // Moves are formatted with one decimal and any comma is replaced by a dot, so a
                // culture with decimal commas still shows 1.5.
                string movesLeft = MC.Curr.World.PlayerCiv.SelectedUnit.MovesLeft.ToString("0.0").Replace(",", ".");
                currentUnitStats.Text = String.Format("   行动: {0}/{1}\r\n   HP: {2}/{3}\r\n   费用: {4}/{5}\r\n                    ",
                    movesLeft, MC.Curr.World.PlayerCiv.SelectedUnit.InitialMoves, MC.Curr.World.PlayerCiv.SelectedUnit.HP, MC.Curr.World.PlayerCiv.SelectedUnit.InitialHP, MC.Curr.World.PlayerCiv.SelectedUnit.ChargesLeft, MC.Curr.World.PlayerCiv.SelectedUnit.InitialCharges);
            }
            else
            {
                currentUnitStats.Text = String.Format("   行动: {0}/{1}\r\n   HP: {2}/{3}\r\n   力量: {4}\r\n                    ",
                MC.Curr.World.PlayerCiv.SelectedUnit.MovesLeft, MC.Curr.World.PlayerCiv.SelectedUnit.InitialMoves, MC.Curr.World.PlayerCiv.SelectedUnit.HP, MC.Curr.World.PlayerCiv.SelectedUnit.InitialHP, MC.Curr.World.PlayerCiv.SelectedUnit.Strength);
            }
        }
        /// <summary>
        /// Draws the selected city's population, name, growth bar and one row per storage resource
        /// with its stock and net gain. It expects SelectedUnit to be a City, which Update checks
        /// first, and returns early for an AI city.
        /// </summary>
        private void ShowCityTabStats()
        {
            City city = (City)MC.Curr.World.PlayerCiv.SelectedUnit;

            if (city.AssignedCivilization.PlayerType == PlayerType.AI)
                return;

            // Storage is recalculated before any count is read.
            city.CalculateStorageResources();

            lblCityPopulation.Text = city.Population.ToString();
            currentUnitName30.Text = city.Caption;
            currentUnitName22.Text = city.Caption;

            UpdatePopulationProgressBar(city);

            //-------------Storage resources
            if (MC.Curr.World.CurrentCivTurn.PlayerType == PlayerType.Human)
                city.CityBar.Visible = false;

            // Each resource object owns its sprite. When another city is shown, the old city's
            // sprites are removed from the tab and the new city's resources are marked to be laid
            // out again.
            if (previouslySelectedCity != null
                && previouslySelectedCity != city)
            {
                foreach (StorageResource sr in previouslySelectedCity.StorageResources)
                {
                    cityStatsTab.RemoveChild(sr.Sprite, true);
                }
                foreach (StorageResource sr in city.StorageResources)
                {
                    sr.ShowYieldsInitialized = false;
                }
            }
            float initalYCoordinate = 0;
            float initalXCoordinate = 0;
            int rowsInColumn = 0;


            // Rows are 16 px apart, starting at (417, 224). After six rows the column moves 70 px
            // right, so the seventh resource sits at (487, 224).
            foreach (StorageResource sr in city.StorageResources)
            {
                float foodConsumed;

                // Labels are created once per resource and reused afterwards. The sprite is placed
                // and added to the tab only on the first layout for the current city.
                if (!sr.ShowYieldsInitialized)
                {
                    if (sr.LblCount == null)
                    {
                        CCLabel name = MC.Curr.GetLabel("", 28, "Munro");
                        name.Dimensions = new CCSize(200, 30);
                        name.HorizontalAlignment = CCTextAlignment.Left;
                        name.PositionX = 75;
                        name.PositionY = 11;
                        name.Scale = 0.5F;
                        sr.LblCount = name;

                        sr.Sprite.AddChild(sr.LblCount, 0);
                    }

                    if (sr.LblSurplus == null)
                    {
                        CCLabel name = MC.Curr.GetLabel("", 28, "Munro");
                        name.Dimensions = new CCSize(200, 30);
                        name.HorizontalAlignment = CCTextAlignment.Left;
                        name.PositionX = 95;
                        name.PositionY = 11;
                        name.Scale = 0.5F;
                        sr.LblSurplus = name;

                        sr.Sprite.AddChild(sr.LblSurplus, 0);
                    }
                    sr.Initialize();
                    sr.Sprite.PositionX = 417 + initalXCoordinate;
                    sr.Sprite.PositionY = 224 + initalYCoordinate;
                    sr.Sprite.AnchorPoint = new CCPoint(0, 0);
                    cityStatsTab.AddChild(sr.Sprite, 0);
                    sr.ShowYieldsInitialized = true;
                    sr.LblSurplus.PositionX = 100;

                }

                // The food count shows stock over consumption, where consumption is the
                // per-population constant times the population. With a constant of 2 and 3 people,
                // 10 food reads 10\6.
                foodConsumed = GConst.FoodSurplusPerPopulation * city.Population;
                sr.LblCount.Text = sr.Count.ToString();
                if (sr is FoodResource)
                    sr.LblCount.Text += "\\" + foodConsumed;

                // Net gain is the yield minus what the current production still needs of the same
                // type, and it is floored at zero while something is in production. For example,
                // yield 5 with 10 required and 7 done gives +2, and yield 2 gives a blank label. A
                // negative value can show only when nothing is in production.
                float surplus = sr.Yield;
                if (city.CurrentlyProducing != null)
                {
                    // Resources are matched by their full type name.
                    foreach (StorageResource sr2 in ((UnitEntity)city.CurrentlyProducing).RequiredProduction.GetAllForProduction())
                    {
                        if (sr2.GetType().ToString() == sr.GetType().ToString())
                        {
                            surplus -= (sr2.RequiredProduction - sr2.CurrentlyProduced);
                            break;
                        }
                    }
                    if (surplus < 0)
                        surplus = 0;
                }
                if (surplus > 0)
                {
                    sr.LblSurplus.Color = new CCColor3B(0, 255, 0);
                    sr.LblSurplus.Text = "+" + surplus.ToString();
                }
                else if (surplus < 0)
                {
                    sr.LblSurplus.Color = new CCColor3B(255, 0, 0);
                    sr.LblSurplus.Text = surplus.ToString();
                }
                else
                    sr.LblSurplus.Text = "";

                initalYCoordinate -= 16;
                rowsInColumn++;
                if (rowsInColumn > 5)
                {
                    rowsInColumn = 0;
                    initalYCoordinate = 0;
                    initalXCoordinate += 70;
                }

            }
            // Remembered so that the next call can detect a switch to another city.
            previouslySelectedCity = city;
        }

       

        /// <summary>
        /// Redraws the growth bar at (420, 259) in cityStatsTab, creating the bar and its label on
        /// first use. The turns left pick the look: a positive count shows the turns to growth in
        /// orange, zero shows a yellow stagnation bar, and a negative count shows a red starvation
        /// bar. The width is 136 times PopulationGrowthRatio, so 0.5 gives 68 px.
        /// </summary>
        private void UpdatePopulationProgressBar(City city)
        {
            if (populationProgressBar == null)
            {
                populationProgressBar = new CCDrawNode();
                populationProgressBar.PositionX = 420;
                populationProgressBar.PositionY = 255 +4;
                cityStatsTab.AddChild(populationProgressBar, 1);

                currentlyPopulationGrowthTurns = MC.Curr.GetLabel("", 22, "Munro");
                currentlyPopulationGrowthTurns.Scale = 1.0F;
                currentlyPopulationGrowthTurns.PositionX = 65;
                currentlyPopulationGrowthTurns.PositionY = 11;
                currentlyPopulationGrowthTurns.Dimensions = new CCSize(136, 23);
                currentlyPopulationGrowthTurns.HorizontalAlignment = CCTextAlignment.Center;
                currentlyPopulationGrowthTurns.VerticalAlignment = CCVerticalTextAlignment.Center;
                populationProgressBar.AddChild(currentlyPopulationGrowthTurns, 99);
                
            }
            populationProgressBar.Clear();

            PopulationGrowthRate popGrowthRate = city.GetPopulationGrowthRate();
            CCColor4B backColor = new CCColor4B(210, 125, 44, 255);
            CCColor4B borderColor = new CCColor4B(155, 92, 32, 255);

            if (popGrowthRate.TurnsLeftTopPopulationGrowth > 0)
                currentlyPopulationGrowthTurns.Text = String.Format("{0}回合中的成长", popGrowthRate.TurnsLeftTopPopulationGrowth);
            else if (popGrowthRate.TurnsLeftTopPopulationGrowth == 0)
            {
                backColor = new CCColor4B(255, 216, 0, 255);
                borderColor = new CCColor4B(191, 159, 0, 255);
                currentlyPopulationGrowthTurns.Text = String.Format("STAGNATION");

            }
            else if (popGrowthRate.TurnsLeftTopPopulationGrowth < 0)
            {
                backColor = new CCColor4B(255, 0, 0, 255);
                borderColor = new CCColor4B(178, 0, 0, 255);
                currentlyPopulationGrowthTurns.Text = String.Format("STARVATION");
            }
                

            populationProgressBar.Clear();

            populationProgressBar.DrawRect(
              new CCRect(
                  0,
                  0,
                   (136) * popGrowthRate.PopulationGrowthRatio,
                   24),
              backColor,
              1,
              borderColor
              );

        }

        /// <summary>
        /// Flips the grid option, makes civilization borders follow it, shows or hides the chunk's
        /// grid, and marks the tap as an overlay action.
        /// </summary>
        private void ToggleGridButton_Click(object sender, EventArgs e)
        {
            MC.Curr.PlaySound("click1", 0.7F);

            OverlayAction = true;
            MC.Curr.Options.ShowGrid = !MC.Curr.Options.ShowGrid;
            MC.Curr.Options.ShowCivBorders = MC.Curr.Options.ShowGrid;
            MC.Curr.World.CurrentChunk.TileGrid.Visible = MC.Curr.Options.ShowGrid;
            Update();
        }

        /// <summary>
        /// Central redraw. The civ tab is applied first on every call, so GamePlaying is recomputed
        /// even on AI turns; everything after that is skipped while an AI civilization has the
        /// turn. It then refreshes the resource bar, the unit or city panel, the grid button, the
        /// sleep, skip, improve and road buttons, the detail frames, the turn number and the end
        /// turn sprite.
        /// </summary>
        public void Update(bool updateAfterSave = false)
        {
            ShovCivTab();

            if (MC.Curr.World.CurrentCivTurn.PlayerType == PlayerType.AI)
                return;

            // After a load, ChangedProduction is set so that the production tab is rebuilt.
            if (updateAfterSave)
            {
                updateAfterSave = true;
                ChangedProduction = true;
                
            }

            // The current turn's selection drives the action buttons, while the detail panels read
            // PlayerCiv.SelectedUnit.
            UnitEntity nextUnit = MC.Curr.World.CurrentCivTurn.SelectedUnit;

            ShowCivStatsBar();

            if (MC.Curr.World.PlayerCiv.SelectedUnit != null)
            {
                if (MC.Curr.World.PlayerCiv.SelectedUnit is City)
                    ShowCityTabStats();
                else
                    ShowSelectedUnitStats();

                // Captions longer than eight characters use the 23 point label. A seven-letter
                // caption keeps the larger label, and a nine-letter one switches to the smaller.
                if (MC.Curr.World.PlayerCiv.SelectedUnit.Caption.Length > 8)
                {
                    currentUnitName30.Visible = false;
                    currentUnitName22.Visible = true;
                }
                else
                {
                    currentUnitName30.Visible = true;
                    currentUnitName22.Visible = false;
                }
            }
            else
            {
                currentUnitName30.Visible = false;
                currentUnitName22.Visible = false;
                cityDetailsSprite.Visible = false;
                cityProductionSprite.Visible = false;
                cityDetails.Visible = false;
            }

            // A highlighted image marks the grid as on. Without it the button has no image.
            if (MC.Curr.Options.ShowGrid)
                toggleGridButton.SpriteFileName = "toggleGridButtonActive.png";
            else
                toggleGridButton.SpriteFileName = "";
            toggleGridButton.Draw(null);


            // Sleep and skip apply only to units that are not cities. On a city tile the sleep
            // button is hidden when the city has no space left; otherwise its sprite shows whether
            // the unit is sleeping.
            if (nextUnit != null && !(nextUnit is City))
            {
                skipTurnButton.Node.Visible = true;
                bool buttonAvailable = true;
                if (nextUnit.IsOnCityTile)
                    buttonAvailable = nextUnit.GetCityStandingOn().IsSpaceLeft;
                
                if (buttonAvailable)
                {
                    sleepButton.Node.Visible = true;
                    if (nextUnit.IsSleeping)
                        sleepButton.SpriteFileName = "sleepButton.png";
                    else
                        sleepButton.SpriteFileName = "sleepButtonActive.png";
                }
                else
                    sleepButton.Node.Visible = false;
            }
            else
            {
                sleepButton.Node.Visible = false;
                skipTurnButton.Node.Visible = false;
            }
            sleepButton.Draw(null);

            // The road button is hidden on every call and shown again only for workers.
            buildRoadButton.Node.Visible = false;
            if (nextUnit != null)
            {
                // Settlers get the found-city action and fishing boats the fish action. Workers
                // get the first improvement they can build, in the order farm, cattle farm, horse
                // pasture, camp, mine. A worker that can build none keeps a visible but inactive
                // button, and any other unit hides the button.
                if (nextUnit is Settler)
                {
                    improveTileButton.Node.Visible = true;
                    improveTileButton.ButtonAction = ButtonAction.FoundCity;
                    if (nextUnit.CanFoundCity)
                    {
                        improveTileButton.IsActive = true;
                        improveTileButton.SpriteFileName = "buildCityButtonActive.png";
                    }
                    else
                    {
                        improveTileButton.IsActive = false;
                        improveTileButton.SpriteFileName = "buildCityButton.png";
                    }
                }
                else if (nextUnit is FishingBoat)
                {
                    improveTileButton.Node.Visible = true;
                    improveTileButton.ButtonAction = ButtonAction.BuildFish;
                    if (nextUnit.CanBuildFish)
                    {
                        improveTileButton.IsActive = true;
                        improveTileButton.SpriteFileName = "buildFishButtonActive.png";
                    }
                    else
                    {
                        improveTileButton.IsActive = false;
                        improveTileButton.SpriteFileName = "buildFishButton.png";
                    }
                }
                else if (nextUnit is Worker)
                {
                    improveTileButton.Node.Visible = true;
                    buildRoadButton.Node.Visible = true;
                    if (nextUnit.CanBuildFarm)
                    {
                        improveTileButton.ButtonAction = ButtonAction.BuildFarm;
                        improveTileButton.IsActive = true;
                        improveTileButton.SpriteFileName = "buildFarmButtonActive.png";
                    }
                    else if (nextUnit.CanBuildCattleFarm)
                    {
                        improveTileButton.ButtonAction = ButtonAction.BuildCattleFarm;
                        improveTileButton.IsActive = true;
                        improveTileButton.SpriteFileName = "buildCampButtonActive.png";
                    }
                    else if (nextUnit.CanBuildHorsePasture)
                    {
                        improveTileButton.ButtonAction = ButtonAction.BuildHorsePasture;
                        improveTileButton.IsActive = true;
                        improveTileButton.SpriteFileName = "buildCampButtonActive.png";
                    }
                    else if (nextUnit.CanBuildCamp)
                    {
                        improveTileButton.ButtonAction = ButtonAction.BuildCamp;
                        improveTileButton.IsActive = true;
                        improveTileButton.SpriteFileName = "buildCampButtonActive.png";
                    }
                    else if (nextUnit.CanBuildMine)
                    {
                        improveTileButton.ButtonAction = ButtonAction.BuildMine;
                        improveTileButton.IsActive = true;
                        improveTileButton.SpriteFileName = "buildMineButtonActive.png";
                    }
                    else
                    {
                        improveTileButton.IsActive = false;
                        improveTileButton.SpriteFileName = "";
                    }

                    if (nextUnit.CanBuildRoad)
                    {
                        buildRoadButton.IsActive = true;
                        buildRoadButton.SpriteFileName = "buildRoadButtonActive.png";
                    }
                    else
                    {
                        buildRoadButton.IsActive = false;
                        buildRoadButton.SpriteFileName = "buildCampButton.png";
                    }

                    buildRoadButton.Draw(null);

                }
                else
                    HideImproveTileButton();
            }
            else
                HideImproveTileButton();


            improveTileButton.Draw(null);

            // The population badge and its label appear only while a city is selected.
            cityDetailsPopulation.Visible = (MC.Curr.World.PlayerCiv.SelectedUnit is City);
            lblCityPopulation.Visible = (MC.Curr.World.PlayerCiv.SelectedUnit is City);

            // With details on, a selected city gets its full menu. Otherwise the city frames are
            // hidden. A unit then gets the large frame, with carried slots if it can carry units.
            // When details are off or nothing is selected, the small frame is shown instead.
            if (ShowUnitDetails && MC.Curr.World.PlayerCiv.SelectedUnit is City)
                ShowCityMenu((City)MC.Curr.World.PlayerCiv.SelectedUnit);
            else
            {

                cityStatsTab.Visible = false;
                cityDetailsSprite.Visible = false;
                cityProductionSprite.Visible = false;
                cityDetails.Visible = false;

                if (ShowUnitDetails && MC.Curr.World.PlayerCiv.SelectedUnit != null)
                {
                    ShowCarriedUnits(MC.Curr.World.PlayerCiv.SelectedUnit);
                    if (MC.Curr.World.PlayerCiv.SelectedUnit.CanCarryUnits)
                    {
                        unitDetailsLarge.Visible = true;
                        carriedUnitSlots.Visible = true;
                    }
                    else
                    {
                        unitDetailsLargeNoCarriage.Visible = true;
                    }

                    currentUnitStats.Visible = true;
                    unitDetailsSmall.Visible = false;
                }
                else
                {
                    carriedUnitSlots.Visible = false;
                    unitDetailsLarge.Visible = false;
                    unitDetailsLargeNoCarriage.Visible = false;
                    currentUnitStats.Visible = false;
                    unitDetailsSmall.Visible = true;
                }
            }

            turnNumber.Text = string.Format("回合数：{0}", MC.Curr.World.TurnNumber);

            // Any state not listed falls back to the normal sprite.
            switch (EndTurnButtonState)
            {
                case TurnButtonStates.Normal:
                    endTurnButton.SpriteFileName = "endTurnButton.png";
                    break;
                case TurnButtonStates.Glow:
                    endTurnButton.SpriteFileName = "endTurnButtonActive.png";
                    break;
                case TurnButtonStates.Disabled:
                    endTurnButton.SpriteFileName = "endTurnButtonDisabled.png";
                    break;
                case TurnButtonStates.Cycle:
                    endTurnButton.SpriteFileName = "endTurnButtonCycle.png";
                    break;
                default:
                    endTurnButton.SpriteFileName = "endTurnButton.png";
                    break;
            }

            endTurnButton.Draw(null);

        }

        /// <summary>
        /// Applies CurrentCivTab. It clears GamePlaying first and sets it back only for None, so
        /// any open civ tab pauses play. Each case highlights its own button and shows or hides
        /// civDetails and the diplomacy frame.
        /// </summary>
        private void ShovCivTab()
        {
            GameController.Scene.GamePlaying = false;
            switch (CurrentCivTab)
            {
                
                case CivMenuTabs.None:
                    HideCivStatsButton();
                    HideDiplomacyButton();
                    civDiplomacySprite.Visible = false;
                    civDetails.Visible = false;
                    GameController.Scene.GamePlaying = true;
                    break;
                case CivMenuTabs.Trade:
                    civStatsButton.SpriteFileName = "civStatsButtonActive.png";
                    civStatsButton.Draw(null);
                    civDetails.Visible = true;
                    civDiplomacySprite.Visible = false;
                    ShowCivStatsTab();
                    HideDiplomacyButton();
                    break;
                case CivMenuTabs.Diplomacy:
                    HideCivStatsButton();
                    civDetails.Visible = true;
                    civDiplomacySprite.Visible = true;
                    ShowDiplomacyTab();
                    diplomacyButton.SpriteFileName = "diplomacyButtonActive.png";
                    diplomacyButton.Draw(null);

                    break;
                case CivMenuTabs.ContactLeader:
                    HideCivStatsButton();
                    civDetails.Visible = true;
                    civDiplomacySprite.Visible = true;
                    // Either shows the contacted leader's message and answers or, after
                    // EndConversation, goes on to the next notification.
                    ShowCurrentDiplomacyRelation();
                    if (CurrentCivTab == CivMenuTabs.Diplomacy)
                    {
                        diplomacyButton.SpriteFileName = "diplomacyButtonActive.png";
                        diplomacyButton.Draw(null);
                    }
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// The containers must exist before the table is filled.
        /// </summary>
        private void ShowCivStatsTab()
        {
            InitializeCivStatsTab();
            ShowCurrentCivResources();
        }



        /// <summary>
        /// Rebuilds the player's resource table from scratch on every call. Market prices are
        /// recalculated first, then one row per resource is added, 22 px apart from y 266, with
        /// name, count and market price. Gold shows no price.
        /// </summary>
        private void ShowCurrentCivResources()
        {
            civResourcesStatsNode.RemoveAllChildren(true);
            Civilization currentCiv = MC.Curr.World.PlayerCiv;
            currentCiv.CalculateStorageResources();

            ShowTradingTableLayout();

            float initalYCoordinate = 0;
            MC.Curr.World.TradeMarket.CalculateResourcesMarketPrices();
            foreach (var sr in currentCiv.StorageResources)
            {

                // A new sprite copies the texture region of the resource's sprite, because
                // ShowCivStatsBar has already placed that resource's own sprite in the top bar.
                CCSprite sprite = new CCSprite(sr.Sprite.Texture)
                {
                    TextureRectInPixels = sr.Sprite.TextureRectInPixels,
                    ContentSize = sr.Sprite.TextureRectInPixels.Size
                };

                CCLabel caption = MC.Curr.GetLabel(sr.Caption, 28, "Munro");
                caption.Dimensions = new CCSize(200, 30);
                caption.HorizontalAlignment = CCTextAlignment.Left;
                caption.PositionX = 80;
                caption.PositionY = 11;
                caption.Scale = 0.5F;
                sprite.AddChild(caption, 0);

                CCLabel amount = MC.Curr.GetLabel(sr.Count.ToString(), 28, "Munro");
                amount.Dimensions = new CCSize(260, 30);
                amount.HorizontalAlignment = CCTextAlignment.Center;
                amount.PositionX = 115;
                amount.PositionY = 11;
                amount.Scale = 0.5F;
                sprite.AddChild(amount, 0);

                string tradingPrice = "";
                if (sr is GoldResource)
                    tradingPrice = "-";
                else
                {


                    float price = MC.Curr.World.TradeMarket.GetStorageResource(sr.GetType()).MarketPrice;
                    tradingPrice = string.Format("{0} GP", price); 
                }

                CCLabel priceSR = MC.Curr.GetLabel(tradingPrice, 28, "Munro");
                priceSR.Dimensions = new CCSize(260, 30);
                priceSR.HorizontalAlignment = CCTextAlignment.Center;
                priceSR.PositionX = 185;
                priceSR.PositionY = 11;
                priceSR.Scale = 0.5F;
                sprite.AddChild(priceSR, 0);

                sprite.PositionX = 15;
                sprite.PositionY = 266 + initalYCoordinate;
                sprite.AnchorPoint = new CCPoint(0, 0);
                civResourcesStatsNode.AddChild(sprite, 1000);
                initalYCoordinate -= 22;
            }

        }
        /// <summary>
        /// Adds the three separator lines, the column headings and the partner area, then fills the
        /// right side with either the list of partners or the chosen partner's resources. The
        /// available-to-buy heading appears only once a partner is chosen.
        /// </summary>
        private void ShowTradingTableLayout()
        {
            CCDrawNode drawNodeLine = new CCDrawNode();
            drawNodeLine.DrawLine(new CCPoint(8, 296), new CCPoint(395, 296), 1, new CCColor4B(48, 42, 52, 255), CCLineCap.Butt);
            drawNodeLine.DrawLine(new CCPoint(8, 295), new CCPoint(395, 295), 1, new CCColor4B(210, 125, 44, 255), CCLineCap.Butt);
            drawNodeLine.DrawLine(new CCPoint(8, 294), new CCPoint(395, 294), 1, new CCColor4B(20, 12, 28, 255), CCLineCap.Butt);
            civResourcesStatsNode.AddChild(drawNodeLine, 2000);

            CCLabel title = MC.Curr.GetLabel("资源", 30, "Munro");

            title.Scale = 0.5F;
            title.PositionX = 50;
            title.PositionY = 305;
            title.Dimensions = new CCSize(260, 24);
            title.HorizontalAlignment = CCTextAlignment.Center;
            title.VerticalAlignment = CCVerticalTextAlignment.Center;
            civResourcesStatsNode.AddChild(title, 2000);

            CCLabel amount = MC.Curr.GetLabel("数量", 30, "Munro");
            amount.Scale = 0.5F;
            amount.PositionX = 130;
            amount.PositionY = 305;
            amount.Dimensions = new CCSize(260, 24);
            amount.HorizontalAlignment = CCTextAlignment.Center;
            amount.VerticalAlignment = CCVerticalTextAlignment.Center;
            civResourcesStatsNode.AddChild(amount, 2000);

            CCLabel price = MC.Curr.GetLabel("价格", 30, "Munro");
            price.Scale = 0.5F;
            price.PositionX = 200;
            price.PositionY = 305;
            price.Dimensions = new CCSize(260, 24);
            price.HorizontalAlignment = CCTextAlignment.Center;
            price.VerticalAlignment = CCVerticalTextAlignment.Center;
            civResourcesStatsNode.AddChild(price, 2000);

            lblAvailable = MC.Curr.GetLabel("可购买", 30, "Munro");
            lblAvailable.Scale = 0.5F;
            lblAvailable.PositionX = 250;
            lblAvailable.PositionY = 305;
            lblAvailable.Dimensions = new CCSize(260, 24);
            lblAvailable.HorizontalAlignment = CCTextAlignment.Center;
            lblAvailable.VerticalAlignment = CCVerticalTextAlignment.Center;
            civResourcesStatsNode.AddChild(lblAvailable, 2000);
            lblAvailable.Visible = false;

            lblTradingTitleText = MC.Curr.GetLabel("你准备和谁交易？", 28, "CloisterBlack");
            lblTradingTitleText.Scale = 0.5F;
            lblTradingTitleText.PositionX = 330;
            lblTradingTitleText.PositionY = 307;
            lblTradingTitleText.Dimensions = new CCSize(400, 24);
            lblTradingTitleText.HorizontalAlignment = CCTextAlignment.Left;       
            lblTradingTitleText.VerticalAlignment = CCVerticalTextAlignment.Center;
            civResourcesStatsNode.AddChild(lblTradingTitleText, 2000);

            tradingSelectLeader = new CCNode();
            tradingSelectLeader.PositionX = 330;
            tradingSelectLeader.PositionY = 265;
            civResourcesStatsNode.AddChild(tradingSelectLeader, 2000);
            if (CurrentTradingRelation == null)
            {
                ShowChoseTradingLeader();

            }
            else
                ShowTradingForCurrentLeader();
        }
        /// <summary>
        /// Hides the partner list and shows the chosen partner's small leader head, a change button
        /// and the partner's resource column.
        /// </summary>
        private void ShowTradingForCurrentLeader()
        {
            civOtherCivResourcesStatsNode.Visible = true;
            lblTradingTitleText.Visible = false;
            tradingSelectLeader.Visible = false;

            lblAvailable.Visible = true;
            civOtherCivResourcesStatsNode.RemoveAllChildren(true);
            CCNode leaderHeadThumb = new CCNode();
            leaderHeadThumb.Scale = 0.2F;
            leaderHeadThumb.AddChild(CurrentTradingRelation.Civilization.LeaderHead, 0);
            leaderHeadThumb.PositionX = 300;
            leaderHeadThumb.PositionY = 299;
            civOtherCivResourcesStatsNode.AddChild(leaderHeadThumb, 0);

            ImageButton ibtnChange = new ImageButton("Change", 15, "buttonSmall.png", 34, 19, false, false);
            ibtnChange.Label.Color = new CCColor3B(133, 76, 48);
            ibtnChange.Node.PositionX = 325;
            ibtnChange.Node.PositionY = 298;
            ibtnChange.Click += ChangeTradingLeader_Click;
            civOtherCivResourcesStatsNode.AddChild(ibtnChange.Node, 0);

            ShowOtherCivResources();

        }

        /// <summary>
        /// Clears the chosen partner, so the next redraw shows the list of partners again.
        /// </summary>
        private void ChangeTradingLeader_Click(object sender, EventArgs e)
        {
            var ib = ((ImageButton)sender);
            if (ib.Node.Visible)
            {
                CurrentTradingRelation = null;
                CurrentCivTab = CivMenuTabs.Trade;
                Update();
            }
        }

        /// <summary>
        /// Writes the partner's counts and Buy buttons beside the player's rows. Rows are matched
        /// by position in each StorageResources list, using the same 22 px step. Gold and resources
        /// with a zero count get no Buy button.
        /// </summary>
        private void ShowOtherCivResources()
        {
            Civilization currentCiv = CurrentTradingRelation.Civilization;
            currentCiv.CalculateStorageResources();

            float initalYCoordinate = 0;
            foreach (var sr in currentCiv.StorageResources)
            {

                CCLabel amount = MC.Curr.GetLabel(sr.Count.ToString(), 28, "Munro");
                amount.Dimensions = new CCSize(260, 30);
                amount.HorizontalAlignment = CCTextAlignment.Center;
                amount.PositionX = 250;
                amount.PositionY = 277+ initalYCoordinate;
                amount.Scale = 0.5F;
                civOtherCivResourcesStatsNode.AddChild(amount, 1000);

                if (!(sr is GoldResource))
                {
                   
                    if (sr.Count > 0)
                    {
                        ImageButton ibtnBuy = new ImageButton("买", 15, "buttonSmall.png", 34, 19, false, false);
                        ibtnBuy.Label.Color = new CCColor3B(133, 76, 48);
                        ibtnBuy.Node.PositionX = 280;
                        ibtnBuy.Node.PositionY = 271+ initalYCoordinate;
                        // The button carries the partner's resource object, which later becomes
                        // CurrentTradingResource.
                        ibtnBuy.Entity = sr;
                        ibtnBuy.Click += BuyButton_Click;
                        civOtherCivResourcesStatsNode.AddChild(ibtnBuy.Node, 1000);
                    }
                   
                }

                initalYCoordinate -= 22;

            }
        }

        /// <summary>
        /// Acts only on a visible button while the trade tab is open. It opens the first step of
        /// the purchase.
        /// </summary>
        private void BuyButton_Click(object sender, EventArgs e)
        {
            var iBtnBuy = (ImageButton)sender;
            if (iBtnBuy.Node.Visible && CurrentCivTab == CivMenuTabs.Trade)
            {
                var storageResource = (StorageResource)iBtnBuy.Entity;
                CurrentTradingResource = storageResource;
                ShowAlertScreen("多少钱" + storageResource.Caption+"你想买吗?", "","买","取消", AlertScreenAction.ChooseDestinationCity);
            }
        }
        /// <summary>
        /// Lists each trading partner with a scaled leader head, a name and a choose button, 28 px
        /// apart. With no partners, only the title text changes.
        /// </summary>
        private void ShowChoseTradingLeader()
        {
            civOtherCivResourcesStatsNode.Visible = false;
            tradingSelectLeader.RemoveAllChildren(true);
            tradingSelectLeader.Visible = true;

            if (MC.Curr.World.PlayerCiv.TradingRelations.Count == 0)
                lblTradingTitleText.Text = "我们没有任何贸易合同。";
            else
                lblTradingTitleText.Text = "你准备和谁交易？";

            float offsetY = 0;
            foreach (DiplomaticRelation dr in MC.Curr.World.PlayerCiv.TradingRelations)
            {
                CCNode leaderHeadThumb = new CCNode();
                leaderHeadThumb.Scale = 0.25F;
                leaderHeadThumb.AddChild(dr.Civilization.LeaderHead, 0);
                leaderHeadThumb.PositionX = -90;
                leaderHeadThumb.PositionY = offsetY;
                tradingSelectLeader.AddChild(leaderHeadThumb, 0);

                CCLabel name = MC.Curr.GetLabel(dr.Civilization.Name, 20, "CloisterBlack");
                name.Scale = 1.0F;
                name.PositionX = 140;
                name.PositionY = 12 + offsetY;
                name.Dimensions = new CCSize(400, 32);
                name.HorizontalAlignment = CCTextAlignment.Left;
                name.VerticalAlignment = CCVerticalTextAlignment.Center;
                tradingSelectLeader.AddChild(name, 0);

                ImageButton ibtnChoose = new ImageButton("选择", 15, "buttonSmall.png", 34, 19, false, false);
                ibtnChoose.Label.Color = new CCColor3B(133, 76, 48);
                ibtnChoose.Node.PositionX = 10;
                ibtnChoose.Node.PositionY = 1 + offsetY;
                ibtnChoose.DiplomaticRelation = dr;
                ibtnChoose.Click += ChoseTradingLeader_Click;
                tradingSelectLeader.AddChild(ibtnChoose.Node, 0);

                offsetY -= 28;

            }
        }
        /// <summary>
        /// Records the chosen partner and redraws the trade tab with that partner's resources.
        /// </summary>
        private void ChoseTradingLeader_Click(object sender, EventArgs e)
        {
            ImageButton ibtn = ((ImageButton)sender);
            if (ibtn.Node.Visible && CurrentCivTab == CivMenuTabs.Trade && ibtn.DiplomaticRelation != null)
            {
                CurrentTradingRelation = ibtn.DiplomaticRelation;
                CurrentCivTab = CivMenuTabs.Trade;
                Update();
            }
        }

        /// <summary>
        /// Builds the trade tab containers and their two background frames on the first call only.
        /// </summary>
        private void InitializeCivStatsTab()
        {
            if (civStatsNode == null)
            {
                civStatsNode = new CCNode();
                civDetails.AddChild(civStatsNode, 0);

                civResourcesStatsNode = new CCNode();
                civStatsNode.AddChild(civResourcesStatsNode, 100);
                civOtherCivResourcesStatsNode = new CCNode();
                civStatsNode.AddChild(civOtherCivResourcesStatsNode, 100);

                CCSprite civResourcesSprite = new CCSprite(GameController.SpriteSheet.Frames.Find(i => i.TextureFilename == "alertScreenSprite.png"));
                civResourcesSprite.BlendFunc = CCBlendFunc.AlphaBlend;
                civResourcesSprite.AnchorPoint = new CCPoint(0, 1);
                civResourcesSprite.PositionX = 0;
                civResourcesSprite.PositionY = 328;

                CCSprite otherCivResSprite = new CCSprite(GameController.SpriteSheet.Frames.Find(i => i.TextureFilename == "alertScreenSpritePart2.png"));
                otherCivResSprite.BlendFunc = CCBlendFunc.AlphaBlend;
                otherCivResSprite.AnchorPoint = new CCPoint(0, 1);
                otherCivResSprite.PositionX = 0;
                otherCivResSprite.PositionY = 228;



                civStatsNode.AddChild(civResourcesSprite, 1);
                civStatsNode.AddChild(otherCivResSprite, 1);
            }
        }
        /// <summary>
        /// Shows the leader list and hides the answer area, with a title that depends on whether
        /// any relations exist.
        /// </summary>
        private void ShowDiplomacyTab()
        {
            InitializeDiplomacyTab();
            currentLeaderHead.RemoveAllChildren(true);

            if (MC.Curr.World.PlayerCiv.DiplomaticRelations.Count == 0)
                diplomacyText.Text = "我们完全没有外交关系呢。";
            else
                diplomacyText.Text = "你想和谁谈谈呀？";

            diplomacySelectLeader.Visible = true;
            diplomacySelectAnswer.Visible = false;
        }
        /// <summary>
        /// Creates the text label and the leader head holder once. The leader list is built on
        /// first use, or again when force is set, as ShowNextNotification does, so relations added
        /// later are listed. The answer holder is also created only once.
        /// </summary>
        public void InitializeDiplomacyTab(bool force = false)
        {
            if (diplomacyText == null)
            {

                diplomacyText = MC.Curr.GetLabel("", 22, "CloisterBlack");
                diplomacyText.Scale = 1.0F;
                diplomacyText.PositionX = 250;
                diplomacyText.PositionY = 170;
                diplomacyText.Dimensions = new CCSize(260, 75);
                diplomacyText.HorizontalAlignment = CCTextAlignment.Left;
                diplomacyText.VerticalAlignment = CCVerticalTextAlignment.Top;
                civDiplomacySprite.AddChild(diplomacyText, 0);

                currentLeaderHead = new CCNode();
                currentLeaderHead.PositionX = 11;
                currentLeaderHead.PositionY = 126;
                civDiplomacySprite.AddChild(currentLeaderHead, 0);
            }

            if (diplomacySelectLeader == null || force)
            {
                diplomacySelectLeader = new CCNode();
                diplomacySelectLeader.PositionX = 120;
                diplomacySelectLeader.PositionY = 85;
                civDiplomacySprite.AddChild(diplomacySelectLeader, 0);

                float offsetY = 0;
                foreach (DiplomaticRelation dr in MC.Curr.World.PlayerCiv.DiplomaticRelations)
                {
                    CCNode leaderHeadThumb = new CCNode();
                    leaderHeadThumb.Scale = 0.25F;
                    leaderHeadThumb.AddChild(dr.Civilization.LeaderHead, 0);
                    leaderHeadThumb.PositionY = offsetY;
                    diplomacySelectLeader.AddChild(leaderHeadThumb, 0);

                    CCLabel name = MC.Curr.GetLabel(dr.Civilization.LeaderName + " " + dr.Civilization.Name, 20, "CloisterBlack");
                    name.Scale = 1.0F;
                    name.PositionX = 230;
                    name.PositionY = 12 + offsetY;
                    name.Dimensions = new CCSize(400, 32);
                    name.HorizontalAlignment = CCTextAlignment.Left;
                    name.VerticalAlignment = CCVerticalTextAlignment.Center;
                    diplomacySelectLeader.AddChild(name, 0);

                    ImageButton ibtnChoose = new ImageButton("选择", 15, "buttonSmall.png", 34, 19, false, false);
                    ibtnChoose.Label.Color = new CCColor3B(133, 76, 48);
                    ibtnChoose.Node.PositionX = 200;
                    ibtnChoose.Node.PositionY = 1 + offsetY;
                    ibtnChoose.DiplomaticRelation = dr;
                    ibtnChoose.Click += ChooseLeader_Click;
                    diplomacySelectLeader.AddChild(ibtnChoose.Node, 0);



                    offsetY -= 28;

                }
            }


            if (diplomacySelectAnswer == null)
            {
                diplomacySelectAnswer = new CCNode();
                diplomacySelectAnswer.PositionX = 15;
                diplomacySelectAnswer.PositionY = 90;
                civDiplomacySprite.AddChild(diplomacySelectAnswer, 0);

            }
        }

        /// <summary>
        /// Sends the chosen answer to the contacted civilization. Its reply becomes
        /// CurrentDiploMessage, and the redraw shows the next text and answers or ends the talk.
        /// </summary>
        private void ChooseAnswer_Click(object sender, EventArgs e)
        {
            ImageButton ibtnAnswer = ((ImageButton)sender);
            if (ibtnAnswer.Node.Visible && CurrentCivTab == CivMenuTabs.ContactLeader)
            {
                MC.Curr.PlaySound("click1", 0.7F);
                if (ibtnAnswer.DiplomaticAnswer != null)
                {

                    CurrentDiploMessage = CurrentDiplomaticRelation.Civilization.SendMessage(MC.Curr.World.PlayerCiv,
                        ibtnAnswer.DiplomaticAnswer, CurrentDiplomaticRelation);


                    Update();
                }

            }
        }

        /// <summary>
        /// Starts a talk: gets the leader's greeting, remembers the relation and switches to the
        /// ContactLeader tab.
        /// </summary>
        private void ChooseLeader_Click(object sender, EventArgs e)
        {
            ImageButton ibtnChoose = ((ImageButton)sender);
            if (ibtnChoose.Node.Visible && CurrentCivTab == CivMenuTabs.Diplomacy && ibtnChoose.DiplomaticRelation != null)
            {
                CurrentDiploMessage = ibtnChoose.DiplomaticRelation.Civilization.GetGreetings(MC.Curr.World.PlayerCiv);
                CurrentDiplomaticRelation = ibtnChoose.DiplomaticRelation;
                CurrentCivTab = CivMenuTabs.ContactLeader;
                Update();
            }

        }
        /// <summary>
        /// On EndConversation, shows the next queued notification or closes the civ tab. Otherwise
        /// it shows the leader, the message, one button per answer 28 px apart, and the relation's
        /// modifiers. Requests for a trade agreement are left out once an agreement is signed.
        /// </summary>
        private void ShowCurrentDiplomacyRelation()
        {
            InitializeDiplomacyTab();

            if(CurrentDiploMessage == DiplomaticMessageType.EndConversation)
            {
                if (Notifications.Count > 0)
                    ShowNextNotification();
                else
                {
                    CurrentCivTab = CivMenuTabs.None;
                    Update();
                }
            }
            else if (CurrentDiplomaticRelation != null)
            {
                diplomacySelectLeader.Visible = false;
                diplomacySelectAnswer.Visible = true;
                currentLeaderHead.RemoveAllChildren(true);
                currentLeaderHead.AddChild(CurrentDiplomaticRelation.Civilization.LeaderHead, 0);

                diplomacyText.Text = CurrentDiplomaticRelation.Civilization.GetCivMessage(CurrentDiploMessage);

                diplomacySelectLeader.Visible = false;
                diplomacySelectAnswer.RemoveAllChildren(true);

                float offsetY = 0;
                var diplomacyAnswers = CurrentDiplomaticRelation.Civilization.GetAnswers(CurrentDiploMessage).ToList();
                if (CurrentDiplomaticRelation.IsTradingAggrementSigned)
                    diplomacyAnswers.RemoveAll(i => i.AnswerType == DiplomacyAnswerType.AskForTradeAgreement);
                foreach (DiplomacyAnswer da in diplomacyAnswers)
                {
                    ImageButton ibtnChoose = new ImageButton("", 15, "buttonSmall.png", 34, 19, false, false);
                    ibtnChoose.Node.PositionX = 105;
                    ibtnChoose.Node.PositionY = 1 + offsetY;
                    ibtnChoose.DiplomaticAnswer = da;
                    ibtnChoose.Click += ChooseAnswer_Click;
                    diplomacySelectAnswer.AddChild(ibtnChoose.Node, 0);

                    CCLabel answerLabel = MC.Curr.GetLabel(da.Text, 20, "Munro");
                    answerLabel.Scale = 1.0F;
                    answerLabel.PositionX = 260;
                    answerLabel.PositionY = 10 + offsetY;
                    answerLabel.Dimensions = new CCSize(225, 32);
                    answerLabel.HorizontalAlignment = CCTextAlignment.Left;
                    answerLabel.VerticalAlignment = CCVerticalTextAlignment.Center;
                    diplomacySelectAnswer.AddChild(answerLabel, 0);
                    offsetY -= 28;
                }

                ShowDiploModifiers();
            }
        }

        /// <summary>
        /// Adds the attitude heading and its value, then one line per modifier, 14 px apart from y
        /// -14. Positive values get a plus sign and green, negative values red, and zero keeps the
        /// default colour. For example, a modifier of 3 reads "+3" followed by its text.
        /// </summary>
        private void ShowDiploModifiers()
        {
            CCLabel diplomacyRelationLabelText = MC.Curr.GetLabel("我们的关系", 22, "CloisterBlack");
            diplomacyRelationLabelText.Scale = 1.0F;
            diplomacyRelationLabelText.PositionX = 43;
            diplomacyRelationLabelText.PositionY = 10;
            diplomacyRelationLabelText.Dimensions = new CCSize(113, 32);
            diplomacyRelationLabelText.HorizontalAlignment = CCTextAlignment.Center;
            diplomacyRelationLabelText.VerticalAlignment = CCVerticalTextAlignment.Top;
            diplomacySelectAnswer.AddChild(diplomacyRelationLabelText, 0);


            CCLabel diplomacyRelationValue = MC.Curr.GetLabel(CurrentDiplomaticRelation.CurrentAttitude.ToString(), 19, "CloisterBlack");
            diplomacyRelationValue.Scale = 1.0F;
            diplomacyRelationValue.Color = CurrentDiplomaticRelation.CurrentAttitudeColor;
            diplomacyRelationValue.PositionX = 43;
            diplomacyRelationValue.PositionY = -8;
            diplomacyRelationValue.Dimensions = new CCSize(113, 32);
            diplomacyRelationValue.HorizontalAlignment = CCTextAlignment.Center;
            diplomacyRelationValue.VerticalAlignment = CCVerticalTextAlignment.Top;
            diplomacySelectAnswer.AddChild(diplomacyRelationValue, 0);

            float offsetY = -14;
            foreach (DiplomaticModifier mdf in CurrentDiplomaticRelation.Modifiers)
            {
                string mod = mdf.Modifier + " " + mdf.Text;
                if (mdf.Modifier > 0)
                    mod = "+" + mod;

                CCLabel modLabel = MC.Curr.GetLabel(mod, 18, "Munro");
                modLabel.Scale = 1.0F;
                if (mdf.Modifier > 0)
                    modLabel.Color = CCColor3B.Green;
                else if (mdf.Modifier < 0)
                    modLabel.Color = CCColor3B.Red;
                modLabel.PositionX = 45;
                modLabel.PositionY = 0 + offsetY;
                modLabel.Dimensions = new CCSize(90, 32);
                modLabel.HorizontalAlignment = CCTextAlignment.Left;
                modLabel.VerticalAlignment = CCVerticalTextAlignment.Center;
                diplomacySelectAnswer.AddChild(modLabel, 0);
                offsetY -= 14;

            }

        }
        /// <summary>
        /// Clearing the sprite name and redrawing removes the highlight.
        /// </summary>
        private void HideDiplomacyButton()
        {
            diplomacyButton.SpriteFileName = "";
            diplomacyButton.Draw(null);
        }
        /// <summary>
        /// Clearing the sprite name and redrawing removes the highlight.
        /// </summary>
        private void HideCivStatsButton()
        {
            civStatsButton.SpriteFileName = "";
            civStatsButton.Draw(null);
        }
        /// <summary>
        /// An inactive, hidden button makes ImproveTileButton_Click return at once.
        /// </summary>
        private void HideImproveTileButton()
        {
            improveTileButton.IsActive = false;
            improveTileButton.Node.Visible = false;
        }
        /// <summary>
        /// Maintains the top bar of the player's resources. Labels and placement are set on first
        /// display, and counts are updated on every call. Slots are 34 px apart from x 5, and the
        /// loop returns after six, so resources after the sixth are never placed.
        /// </summary>
        private void ShowCivStatsBar()
        {
            Civilization currentCiv = MC.Curr.World.PlayerCiv;
            currentCiv.CalculateStorageResources();

            float offsetX = 0;
            int shown = 0;
            foreach (StorageResource sr in currentCiv.StorageResources)
            {
                if (!sr.ShowYieldsInitialized)
                {
                    if (sr.LblCount == null)
                    {
                        CCLabel name = MC.Curr.GetLabel("", 28, "Munro");
                        name.Dimensions = new CCSize(200, 30);
                        name.HorizontalAlignment = CCTextAlignment.Left;
                        name.PositionX = 75;
                        name.PositionY = 11;
                        name.Scale = 0.5F;
                        sr.LblCount = name;

                        sr.Sprite.AddChild(sr.LblCount, 0);
                    }



                    sr.Sprite.PositionX = 5 + offsetX;
                    sr.Sprite.PositionY = 330;
                    sr.Sprite.AnchorPoint = new CCPoint(0, 0);
                    Node.AddChild(sr.Sprite, 100);
                    sr.ShowYieldsInitialized = true;
                    
                }

                sr.LblCount.Text = sr.Count.ToString();


                offsetX += 34;
                shown++;
                if (shown > 5)
                    return;

            }
        }


        /// <summary>
        /// Shows the city tab chosen by CurrentCityTab and hides the unit frames, returning early
        /// for AI cities. The stats tab also shows the slots for units on the city tile. The stats
        /// content itself comes from ShowCityTabStats, which Update calls first.
        /// </summary>
        private void ShowCityMenu(City city)
        {
            if (city.AssignedCivilization.PlayerType == PlayerType.AI)
                return;

            city.UpdateCityBar();
            ShowCarriedUnits(city);

            cityDetails.Visible = true;
            currentUnitStats.Visible = false;
            unitDetailsSmall.Visible = false;
            unitDetailsLarge.Visible = false;
            unitDetailsLargeNoCarriage.Visible = false;
            if (CurrentCityTab == CityMenuTabs.Stats)
            {

                carriedUnitSlots.Visible = true;
                cityDetailsSprite.Visible = true;
                cityProductionSprite.Visible = false;
                cityStatsTab.Visible = true;
                cityProductionTab.Visible = false;
                cityBuildingsTab.Visible = false;

                ibCityStats.SpriteFileName = "ibCityStatsActive.png";
                ibCityStats.Draw(null);

                ibCityBuild.SpriteFileName = "";
                ibCityBuild.Draw(null);

                ibBuildingsBuilt.SpriteFileName = "";
                ibBuildingsBuilt.Draw(null);
            }
            else if (CurrentCityTab == CityMenuTabs.Production)
            {
                carriedUnitSlots.Visible = false;
                cityDetailsSprite.Visible = false;
                cityProductionSprite.Visible = true;
                cityStatsTab.Visible = false;
                cityProductionTab.Visible = true;
                cityBuildingsTab.Visible = false;

                ibCityStats.SpriteFileName = "";
                ibCityStats.Draw(null);

                ibCityBuild.SpriteFileName = "ibCityBuildActive.png";
                ibCityBuild.Draw(null);

                ibBuildingsBuilt.SpriteFileName = "";
                ibBuildingsBuilt.Draw(null);

                ShowCityTabProduction(city);
            }
            else if (CurrentCityTab == CityMenuTabs.Buildings)
            {
                carriedUnitSlots.Visible = false;
                cityDetailsSprite.Visible = false;
                cityProductionSprite.Visible = true;
                cityStatsTab.Visible = false;
                cityProductionTab.Visible = false;
                cityBuildingsTab.Visible = true;

                ibCityStats.SpriteFileName = "";
                ibCityStats.Draw(null);

                ibCityBuild.SpriteFileName = "";
                ibCityBuild.Draw(null);

                ibBuildingsBuilt.SpriteFileName = "ibBuildingsBuiltActive.png";
                ibBuildingsBuilt.Draw(null);

                ShowCityTabBuildings(city);
            }






        }

        /// <summary>
        /// Rebuilds the list of built buildings on each call: one row per building, 22 px apart
        /// from (435, 210), with a half-size sprite, its caption and its yield bonuses.
        /// </summary>
        private void ShowCityTabBuildings(City city)
        {
            if (builtBuildingsNodes == null)
            {
                builtBuildingsNodes = new CCNode();
                cityBuildingsTab.AddChild(builtBuildingsNodes, 0);

            }

            builtBuildingsNodes.RemoveAllChildren(true);

            float initalYCoordinate = 0;
            foreach (Building building in city.Buildings)
            {
                CCNode bNode = new CCNode();
                bNode.PositionX = 435;
                bNode.PositionY = 210 + initalYCoordinate;
                builtBuildingsNodes.AddChild(bNode, 0);

                CCSprite sprite = new CCSprite(building.Sprite.SpriteFrame);
                sprite.Scale = 0.5F;
                bNode.AddChild(sprite, 0);

                CCLabel name = MC.Curr.GetLabel(building.Caption, 28, "Munro");
                name.Scale = 0.5F;
                name.PositionX = 39;
                name.Dimensions = new CCSize(100, 26);
                name.HorizontalAlignment = CCTextAlignment.Left;
                name.VerticalAlignment = CCVerticalTextAlignment.Center;
                bNode.AddChild(name, 0);

                ShowBuildingBonus(building, initalYCoordinate, bNode);

                initalYCoordinate -= 22;
            }
        }

        /// <summary>
        /// Adds each yield resource of the building as an icon, 20 px apart from x 60. The label is
        /// green with a plus for gains, red for losses and blank for zero. Sprites and labels are
        /// created once per resource object and added again on each call.
        /// </summary>
        private void ShowBuildingBonus(Building building, float offsetY, CCNode buildingNode)
        {


            var all = building.Yield.GetAll();
            float offsetX = 0;
            foreach (StorageResource sr in all)
            {
                if (sr.LblCount == null)
                {
                    sr.Initialize();

                    sr.Sprite.PositionX = 60 + offsetX;
                    sr.Sprite.PositionY = 0;


                    CCLabel name = MC.Curr.GetLabel("", 28, "Munro");
                    name.Dimensions = new CCSize(70, 30);
                    name.HorizontalAlignment = CCTextAlignment.Left;
                    name.PositionX = 39;
                    name.PositionY = 12;
                    name.Scale = 0.5F;
                    sr.LblCount = name;
                }

                buildingNode.AddChild(sr.Sprite, 999999999);
                sr.Sprite.AddChild(sr.LblCount, 0);
                if (sr.Count > 0)
                {
                    sr.LblCount.Text = "+" + sr.Count.ToString();
                    sr.LblCount.Color = new CCColor3B(0, 255, 0);
                }
                else if (sr.Count < 0)
                {
                    sr.LblCount.Text = sr.Count.ToString();
                    sr.LblCount.Color = new CCColor3B(255, 0, 0);
                }
                else
                    sr.LblCount.Text = "";

                offsetX += 20;


            }

        }
        /// <summary>
        /// Empties the required-resource node, so the next ShowRequiredProduction with
        /// ChangedProduction set adds the sprites again.
        /// </summary>
        public void ResetProduction()
        {
            if (requiredProduction != null)
                requiredProduction.RemoveAllChildren(true);

        }
        /// <summary>
        /// Draws the production tab. With something in production, it replaces the producing sprite
        /// and caption when no sprite exists or ChangedProduction is set, and otherwise only
        /// refreshes the required resources. With nothing in production, it clears all of that. The
        /// list of choices is rebuilt only in those same two cases, and the flag is cleared at the
        /// end.
        /// </summary>
        private void ShowCityTabProduction(City city)
        {
            if (currentProdNode == null)
            {
                currentProdNode = new CCNode();
                currentProdNode.PositionX = 435;
                currentProdNode.PositionY = 270;
                cityProductionTab.AddChild(currentProdNode, 0);

                productionProgressBar = new CCDrawNode();
                cityProductionTab.AddChild(productionProgressBar, -100);

                currentlyProducintLabel = MC.Curr.GetLabel("", 22, "Munro");
                currentlyProducintLabel.IsAntialiased = true;
                currentlyProducintLabel.Scale = 1.0F;
                currentlyProducintLabel.PositionX = 85;
                currentlyProducintLabel.PositionY = 0;
                currentlyProducintLabel.Dimensions = new CCSize(136, 23);
                currentlyProducintLabel.HorizontalAlignment = CCTextAlignment.Left;
                currentlyProducintLabel.VerticalAlignment = CCVerticalTextAlignment.Center;
                currentProdNode.AddChild(currentlyProducintLabel, 9999);



            }
            if (city.CurrentlyProducing != null)
            {
                if (currentlyProducingSprite == null || ChangedProduction)
                {
                    if (city.CurrentlyProducing != null)
                    {
                        city.CurrentlyProducing.Initialize();

                        if (currentlyProducingSprite != null)
                            currentProdNode.RemoveChild(currentlyProducingSprite, true);

                        currentlyProducingSprite = new CCSprite(city.CurrentlyProducing.Sprite.SpriteFrame);


                        if (city.CurrentlyProducing is Building)
                            currentlyProducingSprite.Scale = 0.7F;

                        currentProdNode.AddChild(currentlyProducingSprite, 0);

                        currentlyProducintLabel.Text = city.CurrentlyProducing.Caption;
                        currentlyProducintLabel.PositionX = 85;

                        if (city.CurrentlyProducing != null)
                            ShowRequiredProduction(city);
                    }

                }
                else
                    ShowRequiredProduction(city);

            }
            else
            {
                if (requiredProduction != null)
                    requiredProduction.RemoveAllChildren(true);

                if (currentlyProducingSprite != null)
                    currentProdNode.RemoveChild(currentlyProducingSprite, true);

                currentlyProducintLabel.PositionX = 55;
                productionProgressBar.Clear();
            }


            // The up arrow shows when firstProductionIdx is above 0. The down arrow shows when
            // another entry follows and the list is longer than one page. With 10 entries and
            // index 3, entries 3 to 8 are read, minus the one in production.
            if (city.CurrentlyProducing == null || ChangedProduction)
            {

                if (city.CurrentlyProducing == null)
                {
                    currentlyProducintLabel.Text = "选择产品";
                    currentlyProducintLabel.PositionX = 65;
                }

                if (availableProductionNodes == null)
                {
                    availableProductionNodes = new CCNode();
                    cityProductionTab.AddChild(availableProductionNodes, 0);
                }
                if (ChangedProduction || city.CurrentlyProducing == null)
                    availableProductionNodes.RemoveAllChildren(true);

                ImageButton ibtnUp = new ImageButton(" ", 15, "arrowUp.png", 14, 14, false, false);
                ibtnUp.Node.PositionX = 422;
                ibtnUp.Node.PositionY = 210;
                ibtnUp.Entity = city;
                ibtnUp.Click += ArrowUp_Click;
                availableProductionNodes.AddChild(ibtnUp.Node, 0);

                ImageButton ibtnDwn = new ImageButton(" ", 15, "arrowDown.png", 14, 14, false, false);
                ibtnDwn.Node.PositionX = 422;
                ibtnDwn.Node.PositionY = 80;
                ibtnDwn.Entity = city;
                ibtnDwn.Click += ArrowDown_Click;
                availableProductionNodes.AddChild(ibtnDwn.Node, 0);

                var allEntities = city.AvailableProduction.ToList();

                if (firstProductionIdx > 0)
                    ibtnUp.Node.Visible = true;
                else
                    ibtnUp.Node.Visible = false;

                if (firstProductionIdx + 1 < allEntities.Count && allEntities.Count > productionPerPage)
                    ibtnDwn.Node.Visible = true;
                else
                    ibtnDwn.Node.Visible = false;

                float offsetY = 0;
                int lastIdx = Math.Min(allEntities.Count, firstProductionIdx + productionPerPage);

                for (int i = firstProductionIdx; i < lastIdx; i++)
                {
                    var entity = allEntities[i];

                    // The entry already in production is not offered again, and it does not use up
                    // a row.
                    if (city.CurrentlyProducing == null || city.CurrentlyProducing.GetType().ToString() != entity.GetType().ToString())
                    {
                        // Each choice gets a fresh instance created by type name from the
                        // executing assembly, so the Build button hands over an entity separate
                        // from the listed one.
                        var newEntity = (GameEntity)System.Activator.CreateInstance(System.Reflection.Assembly.GetExecutingAssembly().GetName().Name, entity.GetType().ToString()).Unwrap();

                        CCNode entityNode = new CCNode();
                        entityNode.PositionX = 448;
                        entityNode.PositionY = 210 + offsetY;
                        availableProductionNodes.AddChild(entityNode, 0);

                        CCSprite sprite = new CCSprite(newEntity.Sprite.SpriteFrame);

                        // Icons scale from the listed entity's node scale: 0.2 smaller for units
                        // and 0.1 larger for buildings.
                        sprite.Scale = (entity.Node.ScaleX - 0.2F);

                        if (newEntity is Building)
                            sprite.Scale = (entity.Node.ScaleX + 0.1F);


                        entityNode.AddChild(sprite, 0);

                        CCLabel name = MC.Curr.GetLabel(newEntity.Caption, 28, "Munro");
                        name.Scale = 0.5F;
                        name.PositionX = 38;
                        name.Dimensions = new CCSize(100, 26);
                        name.HorizontalAlignment = CCTextAlignment.Left;
                        name.VerticalAlignment = CCVerticalTextAlignment.Center;
                        entityNode.AddChild(name, 0);

                        ImageButton ibtnBuild = new ImageButton("建造", 15, "buttonSmall.png", 34, 19, false, false);
                        ibtnBuild.Label.Color = new CCColor3B(133, 76, 48);
                        ibtnBuild.Entity = newEntity;
                        ibtnBuild.Node.PositionY = -9;
                        ibtnBuild.Click += BuildUnit_Click;

                        if (newEntity is Building)
                            ibtnBuild.Node.PositionX = 72;
                        else
                            ibtnBuild.Node.PositionX = 72;

                        entityNode.AddChild(ibtnBuild.Node, 0);

                        offsetY -= 22;
                    }

                }



            }
            ChangedProduction = false;

        }
        /// <summary>
        /// Moves the page down by one entry while another entry follows, then redraws the list.
        /// </summary>
        private void ArrowDown_Click(object sender, EventArgs e)
        {
            var ibtn = (ImageButton)sender;
            if (ibtn.Node.Visible)
            {
                City city = (City)ibtn.Entity;
                if (firstProductionIdx + 1 < city.AvailableProduction.Count())
                    firstProductionIdx++;

                // The list is drawn again only for a changed production, also while the city
                // produces something.
                ChangedProduction = true;
                ResetProduction();
                ShowCityTabProduction(city);
            }
        }

        /// <summary>
        /// Moves the page up by one entry, never below index 0, then redraws the list.
        /// </summary>
        private void ArrowUp_Click(object sender, EventArgs e)
        {
            var ibtn = (ImageButton)sender;
            if (ibtn.Node.Visible)
            {
                City city = (City)ibtn.Entity;
                if (firstProductionIdx - 1 >= 0)
                    firstProductionIdx--;
                ChangedProduction = true;
                ResetProduction();
                ShowCityTabProduction(city);
            }
        }

        /// <summary>
        /// Shows each resource the current production needs as produced\required. With
        /// ChangedProduction set, the sprites are added 50 px apart from (431, 243). Each call
        /// recolours the labels: white when the city yields that resource, red when its yield is
        /// zero, green once the amount is complete. The caption shows the estimated turns, or a red
        /// "!" when the rate reports -1.
        /// </summary>
        private void ShowRequiredProduction(City city)
        {
            GameEntity currProd = city.CurrentlyProducing;

            if (requiredProduction == null)
            {
                requiredProduction = new CCNode();
                cityProductionTab.AddChild(requiredProduction, (999999999));

            }

            var allReqs = currProd.RequiredProduction.GetAllForProduction();


            float offsetX = 0;
            if (ChangedProduction)
            {
                foreach (StorageResource sr in allReqs)
                {
                    if (sr.LblCount == null)
                    {
                        sr.Initialize();


                        sr.Sprite.PositionX = 431 + offsetX;
                        sr.Sprite.PositionY = 243;

                        CCLabel name = MC.Curr.GetLabel("", 28, "Munro");
                        name.Dimensions = new CCSize(70, 30);
                        name.HorizontalAlignment = CCTextAlignment.Left;
                        name.PositionX = 42;
                        name.PositionY = 12;
                        name.Scale = 0.5F;
                        sr.LblCount = name;
                        sr.Sprite.AddChild(sr.LblCount, 0);
                    }

                    requiredProduction.AddChild(sr.Sprite, (999999999));

                    sr.LblCount.Text = sr.CurrentlyProduced + "\\" + sr.RequiredProduction;

                    if (sr.CurrentlyProduced == sr.RequiredProduction)
                        sr.LblCount.Color = new CCColor3B(0, 255, 0);

                    offsetX += 50;

                }
            }

            {
                foreach (StorageResource sr in allReqs)
                {
                    if (city.GetStorageResource(sr.GetType()).Yield != 0)
                        sr.LblCount.Color = CCColor3B.White;
                    else
                        sr.LblCount.Color = CCColor3B.Red;

                    sr.LblCount.Text = sr.CurrentlyProduced + "\\" + sr.RequiredProduction;

                    if (sr.CurrentlyProduced == sr.RequiredProduction)
                        sr.LblCount.Color = new CCColor3B(0, 255, 0);
                }

            }

            ProductionRate pr = city.GetProductionRate();
            if (pr.EstimatedTurnsToFinish != -1)
            {
                currentlyProducintLabel.Color = CCColor3B.White;
                currentlyProducintLabel.Text = String.Format("{0} ({1})", city.CurrentlyProducing.Caption, pr.EstimatedTurnsToFinish);

            }
            else
            {
                currentlyProducintLabel.Color = CCColor3B.Red;
                currentlyProducintLabel.Text = String.Format("{0} ({1})", city.CurrentlyProducing.Caption, "!");
            }

            productionProgressBar.Clear();

            // The bar is 136 times ProductionGrowthRatio wide, at (420, 259); a ratio of 0.25
            // gives 34 px.
            productionProgressBar.DrawRect(
                new CCRect(
                    420,
                    259,
                     (136) * pr.ProductionGrowthRatio,
                     24),
                new CCColor4B(109, 170, 44, 255),
                1,
                new CCColor4B(52, 101, 36, 255)
                );
        }
        /// <summary>
        /// Switches the selected city to the clicked entity and sets the button's entity to null,
        /// so a second tap does nothing. It then forces a full rebuild of the production tab.
        /// </summary>
        private void BuildUnit_Click(object sender, EventArgs e)
        {
            MC.Curr.PlaySound("click1", 0.7F);

            var ibtn = (ImageButton)sender;
            if (ibtn.Entity != null)
            {
                ((City)MC.Curr.World.PlayerCiv.SelectedUnit).ChangeProduction(ibtn.Entity);
                ibtn.Entity = null;
                ChangedProduction = true;
                ResetProduction();
                Update();
            }
        }

        /// <summary>
        /// Fills the four slots from one list: for a city, first the units standing on its tile,
        /// then any unit entities in the inventory that have sprites. Only the first four appear,
        /// and the remaining slots are emptied and unselected. For a city, the row moves 87 px
        /// down.
        /// </summary>
        private void ShowCarriedUnits(UnitEntity unit)
        {
            if (unit is City)
                carriedUnitSlots.PositionY = -87;
            else
                carriedUnitSlots.PositionY = 0;
            int idx = 0;

            List<UnitEntity> carriedUnitsAndStanding = new List<UnitEntity>();

            if (unit is City && unit.AttachedToTile!=null)
                carriedUnitsAndStanding.AddRange(unit.AttachedToTile.Units);

            if (unit.Inventory.Items.Count > 0)
            {
                foreach (InventoryItem ii in unit.Inventory.Items)
                {
                    if (ii.Entity != null
                        && ii.Entity is UnitEntity
                        && ii.Entity.Sprite != null)
                        carriedUnitsAndStanding.Add((UnitEntity)ii.Entity);
                }
            }

            foreach (ImageButton ibtn in carriedUnitButtons)
            {
                if (idx < carriedUnitsAndStanding.Count)
                {
                    carriedUnitButtons[idx].Entity = carriedUnitsAndStanding[idx];
                    carriedUnitButtons[idx].Draw(carriedUnitsAndStanding[idx].Sprite);
                }
                else
                {
                    carriedUnitButtons[idx].Entity = null;
                    carriedUnitButtons[idx].IsSelected = false;
                    carriedUnitButtons[idx].Draw(null);
                }
                idx++;
            }
        }



        /// <summary>
        /// Raises OverlayAction on every tap. It acts only while GamePlaying is set and on a human
        /// turn. Normal or Glow ends the turn: unselect, clear the path, disable the button, finish
        /// the turn, cycle and redraw. Cycle only moves to the next unit, and Disabled does
        /// nothing.
        /// </summary>
        private void EndTurnButton_Click(object sender, EventArgs e)
        {

            OverlayAction = true;
            if (GameController.Scene.GamePlaying)
            {
                MC.Curr.PlaySound("click1", 0.7F);

                if (MC.Curr.World.CurrentCivTurn.PlayerType == PlayerType.AI)
                    return;

               



                if (EndTurnButtonState == TurnButtonStates.Glow || EndTurnButtonState == TurnButtonStates.Normal)
                {


                    if (MC.Curr.World.PlayerCiv.SelectedUnit != null)
                        MC.Curr.World.PlayerCiv.SelectedUnit.UnSelect();

                    MC.Curr.TouchScreen.ClearPathToTile();

                    // The button is disabled before FinishTurn, so more taps during the change of
                    // turn do nothing.
                    SetEndTurnButtonStatus(TurnButtonStates.Disabled);

                    MC.Curr.World.FinishTurn();

                    Cycle();
                    Update();
                }
                else if (EndTurnButtonState == TurnButtonStates.Cycle)
                {
                     Cycle();
                }
            }
        }

        /// <summary>
        /// Asks the current civilization for its next unit and selects it in place of the current
        /// selection. On a human turn the cursor moves to it, a city opens its menu while other
        /// units hide nearby city bars, and the camera centres. A null next unit leads only to
        /// recentring and a minimap redraw.
        /// </summary>
        public void Cycle()
        {
            MC.Curr.World.CurrentCivTurn.GetNextUnit();

            UnitEntity nextUnit = MC.Curr.World.CurrentCivTurn.NextUnit;
            if (nextUnit != null)
            {
                if (MC.Curr.World.CurrentCivTurn.SelectedUnit != null)
                    MC.Curr.World.CurrentCivTurn.SelectedUnit.UnSelect();

                nextUnit.Select();

                if (MC.Curr.World.CurrentCivTurn.PlayerType == PlayerType.Human)
                    MC.Curr.World.GameCursor.SetLoc(nextUnit.LocationX, nextUnit.LocationY);

                if (MC.Curr.World.CurrentCivTurn.PlayerType == PlayerType.Human)
                {
                    if (nextUnit is City)
                        MC.Curr.World.Overlay.ShowCityMenu((City)nextUnit);
                    else
                        nextUnit.HideNearbyCityBar();
                }


                if (MC.Curr.World.CurrentCivTurn.PlayerType == PlayerType.Human)
                    GameController.Scene.CenterCameraAroundCursor();
            }

            if (MC.Curr.World.CurrentCivTurn.PlayerType == PlayerType.Human)
            {
                // On a human turn, a selected unit that belongs to an AI civilization is cleared.
                if (MC.Curr.World.CurrentCivTurn.SelectedUnit != null && MC.Curr.World.CurrentCivTurn.SelectedUnit.AssignedCivilization.PlayerType == PlayerType.AI)
                    MC.Curr.World.CurrentCivTurn.SelectedUnit = null;
                GameController.Scene.CenterCameraAroundCursor();
                MC.Curr.World.PlayerUI.UpdateMiniMap(MC.Curr.World.CurrentChunk);
            }
        }


        /// <summary>
        /// OverlayAction is cleared each time the running timer passes one second. The timer is not
        /// restarted when the flag is raised, so the flag can clear sooner than one second after
        /// being raised.
        /// </summary>
        private void Activity(float seconds)
        {

            overlayActionTimer += seconds;
            if (overlayActionTimer > 1)
            {
                overlayActionTimer = 0; OverlayAction = false;
            }


        }

        /// <summary>
        /// Touches are ignored while the overlay is hidden. Any exception from touch handling is
        /// caught and logged, so it does not leave the event handler.
        /// </summary>
        private void HandleTouchesBegan(List<CCTouch> touches, CCEvent touchEvent)
        {
            try
            {
                if (!Node.Visible)
                    return;

                GoToMinimap(touches);
            }
            catch (Exception e)
            {
                MC.Curr.LogException(e);
            }
        }
        /// <summary>
        /// Shows the oldest notification by taking its tab, relation and message, rebuilding the
        /// leader list and redrawing. It is removed from the queue only after that redraw. With an
        /// empty queue, the civ tab is closed.
        /// </summary>
        public void ShowNextNotification()
        {
            if (Notifications.Count > 0)
            {
                var notification = Notifications[0];
                CurrentCivTab = notification.CivTab;
                CurrentDiplomaticRelation = notification.DiplomaticRelation;
                CurrentDiploMessage = notification.DiploMessage;
                InitializeDiplomacyTab(true);
                Update();
                Notifications.Remove(notification);
            }
            else
            {
                CurrentCivTab = CivMenuTabs.None;
                Update();
            }
        }
        /// <summary>
        /// Appends to the end of the queue. Nothing is shown until ShowNextNotification runs.
        /// </summary>
        public void AddNotification(Notification notification)
        {



            Notifications.Add(notification);
        }


        /// <summary>
        /// A single touch inside the minimap corner, with x below 138 and y below 92, moves the
        /// cursor to the tile under it. The tile is the offset from the map's corner divided by
        /// MinimapScale and rounded, plus 2 on x. With a scale of 2, a touch at (54, 33) gives tile
        /// (22, 10). Results are clamped to the chunk.
        /// </summary>
        private void GoToMinimap(List<CCTouch> touches)
        {
            if (touches.Count == 1
                && touches[0].Location.X < 138 && touches[0].Location.Y < 92)
            {

                int sx = Convert.ToInt32((touches[0].Location.X - 14) / GConst.MinimapScale) + 2;
                int sy = Convert.ToInt32((touches[0].Location.Y - 13) / GConst.MinimapScale);

                if (sx < 0) sx = 0;
                if (sy < 0) sy = 0;
                if (sx >= GConst.ChunkWidth) sx = GConst.ChunkWidth - 1;
                if (sy >= GConst.ChunkHeight) sy = GConst.ChunkHeight - 1;

                MC.Curr.World.GameCursor.SetLoc(sx, sy);
                GameController.Scene.CenterCameraAroundCursor();
                MC.Curr.World.PlayerUI.UpdateMiniMap(MC.Curr.World.CurrentChunk);
            }
        }
        /// <summary>
        /// Stores the state and redraws at once, so the end turn sprite always matches the stored
        /// state.
        /// </summary>
        public void SetEndTurnButtonStatus(TurnButtonStates state)
        {
            EndTurnButtonState = state;
            Update();
        }



    }
}
