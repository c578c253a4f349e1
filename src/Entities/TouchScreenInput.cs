/*
 * Turns touches on the game map into game actions: selecting and deselecting units, working city
 * tiles, attacking, unloading carried units, previewing movement routes, panning the cursor and
 * pinch zooming. A touch begin highlights the touched tile and stores gesture state (tappedUnit,
 * carryOffUnit, StartedShowingPath and the selected unit's TargetedUnit), and the matching touch
 * end reads that state to decide what happens. Touch moves either redraw the route while
 * StartedShowingPath is set or pan the cursor, which sets IsPanning and makes the end handler skip
 * unit actions. The begin, move and end handlers check CanClick before acting on tiles or units.
 * Route previews are drawn through GetPathToTile and DrawPathfindingPreview onto the current
 * chunk's PathfindingPreview, and ClearPathToTile wipes it.
 */
using CocosSharp;
using Fenvivel.Entities;
using Fenvivel.Entities.GameEntities;
using Fenvivel.Entities.UI;
using Fenvivel.Shared.Entities.GameEntities;
using Fenvivel.Utils;
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Fenvivel.Entities
{
    /// <summary>
    /// Listens for touches on the owner's node and on itself, and keeps gesture state between the
    /// begin, move and end callbacks. The zoom it holds is also read by panning and by city bar
    /// scaling.
    /// </summary>
    public class TouchScreenInput : CCNode
    {
        public CCLayer GameplayLayer { get; set; }

        /// <summary>
        /// Kept as a field so Dispose can remove it from the owner's node.
        /// </summary>
        private CCEventListenerTouchAllAtOnce touchListener;
        /// <summary>
        /// Unit whose node hosts the main touch listener.
        /// </summary>
        private UnitEntity owner;

        public ActionTypes CurrentAction;
        [NonSerialized]
        private Fenvivel.Entities.UI.ImageButton changeAction;
        public bool WasJumpPressed { get; set; }
        public bool WasActionPressed { get; set; }
        public CCPoint ActionPoint { get; private set; }
        public InventoryItem DigInventoryItem { get; private set; }
        public InventoryItem PlaceInventoryItem { get; private set; }

        /// <summary>
        /// Reset to false at each touch begin that passes CanClick, and set to true by PanScreen
        /// once a move exceeds 3 on either axis. While it is true, the touch end only refreshes the
        /// minimap and skips unit actions.
        /// </summary>
        public bool IsPanning { get; private set; }

        /// <summary>
        /// Set when a touch begins on the tile holding the selected non-city unit. While it is set,
        /// moves redraw the route instead of panning, and the release may send the unit to any tile
        /// instead of only an adjacent one.
        /// </summary>
        public bool StartedShowingPath { get; private set; }

        /// <summary>
        /// Tile highlighted by the last touch begin. The touch end clears its highlight, reapplies
        /// light to it and hides the terrain panel.
        /// </summary>
        private Tile highlightedTile;

        /// <summary>
        /// Cargo unit marked at touch begin for unloading onto its CarryOffTile. It is reset to
        /// null at each begin that hits a tile, and the touch end acts on it.
        /// </summary>
        private UnitEntity carryOffUnit;
        /// <summary>
        /// First unit entity on the tile touched at begin, or null if the tile has none. The end
        /// handler uses it to select a unit.
        /// </summary>
        private UnitEntity tappedUnit;

        private float lastActionTime;

        /// <summary>
        /// Starts at InitialZoom, is clamped by PinchZoom to MinZoom..MaxZoom, and is set to
        /// CityZoom when centering on a city. The ratio CurrentZoom / InitialZoom scales the city
        /// bars and the pan limits.
        /// </summary>
        public float CurrentZoom = GConst.InitialZoom;
        /// <summary>
        /// Zoom value from before the latest pinch step.
        /// </summary>
        public float PreviousZoom;
        /// <summary>
        /// Two listeners are registered. The main one goes on owner.Node for begin, move and end; a
        /// second one on this node handles begin only. Activity is then scheduled every frame.
        /// Because the main listener lives on another node, Dispose has to remove it there.
        /// </summary>
        public TouchScreenInput(UnitEntity owner)
        {
            CurrentAction = ActionTypes.Dig;

            this.owner = owner;

            touchListener = new CCEventListenerTouchAllAtOnce();
            touchListener.OnTouchesMoved = HandleTouchesMoved;
            touchListener.OnTouchesBegan = HandleTouchesBegan;
            touchListener.OnTouchesEnded = HandleTouchesEnded;
            owner.Node.AddEventListener(touchListener);

            var controllerListener = new CCEventListenerTouchAllAtOnce();
            controllerListener.OnTouchesBegan = HandleTouchesBeganForController;
            AddEventListener(controllerListener);

            this.Schedule(Activity);
        }


        /// <summary>
        /// Finishes the gesture begun in HandleTouchesBegan, reading the state stored there. It
        /// refreshes the minimap after a pan, gates on CanClick, clears the highlight, and then, on
        /// a human turn that was not a pan, attacks, unloads, moves or selects.
        /// </summary>
        private void HandleTouchesEnded(List<CCTouch> touches, CCEvent e)
        {
            //Only select tiles when touching actual world tiles
            if (IsPanning)
            {
                // Runs before the CanClick gate, so a pan that ends over a blocked screen region
                // still refreshes the minimap.
                MC.Curr.World.PlayerUI.UpdateMiniMap(MC.Curr.World.CurrentChunk);
            }

            // Only the first touch is considered, including in multi-finger gestures.
            if (!CanClick(touches[0])) return;


            if (highlightedTile != null)
            {
                highlightedTile.Highlighted = false;
                highlightedTile.CurrentChunk.ApplyLight(highlightedTile, true);
                highlightedTile = null;
                MC.Curr.World.Overlay.HideTerrainInfoPanel();
            }

            // Unit actions happen only on a human civ's turn and only when the gesture was not a
            // pan.
            if (MC.Curr.World.CurrentCivTurn.PlayerType == PlayerType.Human && !IsPanning)
            {
                if (MC.Curr.World.PlayerCiv.SelectedUnit != null)
                {

                    // Taken from the release position, which can differ from the tile touched at
                    // begin if the finger moved.
                    var clickLocation = new Location(touches[0].Location);


                    var selectedUnit = MC.Curr.World.PlayerCiv.SelectedUnit;

                    //do not let them attack the tile of the unit their on
                    if (clickLocation.X != selectedUnit.LocationX || clickLocation.Y != selectedUnit.LocationY)
                    {
                        // TargetedUnit was set at touch begin from the tapped unit. If the target
                        // belongs to the same civ, the selected unit heads to its position;
                        // otherwise an attack is tried.
                        if (selectedUnit.TargetedUnit != null)
                        {
                            if (selectedUnit.CivilizationID == selectedUnit.TargetedUnit.CivilizationID)
                            {
                                 selectedUnit.DesiredLocation = selectedUnit.TargetedUnit.Node.Position;
                            }
                            else
                            {

                                // Both axis distances must be within AttackRange. For example,
                                // with AttackRange 1 and the unit at (4,4), a target at (5,3)
                                // gives diffX 1 and diffY 1, so it is in range; a target at (6,4)
                                // gives diffX 2, so it is not.
                                var diffX = Math.Abs(selectedUnit.LocationX - selectedUnit.TargetedUnit.LocationX);
                                var diffY = Math.Abs(selectedUnit.LocationY - selectedUnit.TargetedUnit.LocationY);

                                //Attack confirmationation
                                if (diffX <= selectedUnit.AttackRange && diffY <= selectedUnit.AttackRange && selectedUnit.MovesLeft > 0 && selectedUnit.AssignedCivilization.IsAtWarWith(selectedUnit.TargetedUnit.AssignedCivilization.ID))
                                {
                                    // The attack also needs moves left and a war with the target's
                                    // civ. The target is hit by the selected unit first, then the
                                    // selected unit by the target, then the overlay refreshes.
                                    selectedUnit.PlayFightSound();
                                    selectedUnit.TargetedUnit.Hit(selectedUnit);
                                    selectedUnit.Hit(selectedUnit.TargetedUnit);
                                    MC.Curr.World.Overlay.Update();
                                }

                            }
                        }
                        else if (carryOffUnit != null && carryOffUnit.CarryOffTile != null && selectedUnit != null)
                        {

                            // Unloading needs a carry-off tile with no city or with a city of the
                            // cargo's own civ. The cargo is carried off, detached, placed at the
                            // selected unit's position and sent toward the tile.
                            if (!carryOffUnit.CarryOffTile.HasCity || carryOffUnit.CarryOffTile.City.CivilizationID == carryOffUnit.CivilizationID)
                            {
                                carryOffUnit.CarryOff();
                                carryOffUnit.IsAttached = false;
                                carryOffUnit.Node.Position = selectedUnit.Node.Position;
                                carryOffUnit.DesiredLocation = carryOffUnit.CarryOffTile.Node.Position;
                                MC.Curr.World.Overlay.Update();
                            }
                        }
                    }

                    // Distance from the release tile to the selected unit; it decides between
                    // moving and selecting.
                    var diffrenceX = Math.Abs(clickLocation.X - selectedUnit.LocationX);
                    var diffrenceY = Math.Abs(clickLocation.Y - selectedUnit.LocationY);

                    // Without a route drag, a release more than one tile from the unit stops here.
                    // For example, with the unit at (3,3), a release at (5,3) gives diffrenceX 2.
                    if (!StartedShowingPath && (diffrenceX > 1 || diffrenceY > 1))
                    {
                        return;
                    }
                    
                    // Moves when the release is on a different tile and either a route drag was in
                    // progress or the tile is adjacent. For example, with the unit at (3,3), a
                    // release at (4,4) gives a sum of 2 and both distances of 1, so GoToPoint
                    // runs.
                    if (diffrenceX + diffrenceY > 0 && (StartedShowingPath || diffrenceX <= 1 && diffrenceY <= 1))
                    {
                        var success = selectedUnit.GoToPoint(clickLocation.X, clickLocation.Y);

                        // The sailing sound plays only for a swimming unit with moves left whose
                        // GoToPoint succeeded.
                        if (MC.Curr.World.PlayerCiv.SelectedUnit.MovesLeft > 0 && success && MC.Curr.World.PlayerCiv.SelectedUnit.CanSwim)
                        {
                            MC.Curr.PlaySound("seasailing", .5f);
                        }
                    }
                    else if (tappedUnit == selectedUnit && StartedShowingPath)
                    {
                        // A touch on the already selected unit always starts a path drag, so the
                        // tap that ends on its own tile deselects it here.
                        selectedUnit.UnSelect();
                    }
                    else
                    {
                        // A release on the unit's own tile without a drag tries to select the
                        // tapped unit instead.
                        SelectUnit(selectedUnit, tappedUnit);
                    }

                    // The drag flag and the preview are reset after every release that reaches
                    // this point.
                    StartedShowingPath = false;
                    ClearPathToTile();
                    
                }

            }


        }

        /// <summary>
        /// Used before each redraw, on deselect and when a path is empty.
        /// </summary>
        public void ClearPathToTile()
        {
            MC.Curr.World.CurrentChunk.PathfindingPreview.Clear();
        }

        /// <summary>
        /// Scheduled every frame by the constructor. It adds the elapsed seconds to lastActionTime
        /// and shows any exception.
        /// </summary>
        public void Activity(float seconds)
        {
            try
            {
                lastActionTime += seconds;
            }
            catch (Exception ex)
            {
                MC.Curr.ShowException(ex);
            }
        }


        /// <summary>
        /// Gates on CanClick, resets IsPanning and recenters the camera, then works on the touched
        /// tile. It highlights the tile, toggles a worked tile for a selected city, marks a cargo
        /// unload, starts a route drag, sets the target, and selects or deselects a unit.
        /// Exceptions from any step are logged and the touch is dropped.
        /// </summary>
        private void HandleTouchesBegan(List<CCTouch> touches, CCEvent touchEvent)
        {

            try
            {
                if (!CanClick(touches[0])) return;

                // Each new touch starts out as a non-pan. PanScreen sets the flag again if the
                // finger moves far enough.
                IsPanning = false;
                GameController.Scene.CenterCameraAroundCursor();
                var touchLocation = new Location(touches[0].Location);

                //handle the click
                var clickedOnTile = MC.Curr.World.GetTile(touchLocation.X, touchLocation.Y);

                // A touch off the map has no tile, so nothing beyond the camera recentering
                // happens.
                if (clickedOnTile != null)
                {
                    if (highlightedTile != null) highlightedTile.Highlighted = false;

                    MC.Curr.World.Overlay.ShowTerrainInfoPanel(clickedOnTile);

                    highlightedTile = clickedOnTile;
                    clickedOnTile.Highlight();


                    //do they have a city selected, if so are they selecting
                    //a nearby tile
                    carryOffUnit = null;
                    List<Microsoft.Xna.Framework.Point> path = null;
                    // With a city selected, tapping another tile that the city owns toggles
                    // whether that tile is worked.
                    if (MC.Curr.World.PlayerCiv.SelectedUnit != null && MC.Curr.World.PlayerCiv.SelectedUnit is City)
                    {


                        if (MC.Curr.World.PlayerCiv.SelectedUnit.LocationX != touchLocation.X || MC.Curr.World.PlayerCiv.SelectedUnit.LocationY != touchLocation.Y)
                        {
                            var city = (City)MC.Curr.World.PlayerCiv.SelectedUnit;
                            if (clickedOnTile.CityOwner == city)
                            {
                                if (clickedOnTile.IsWorked)
                                {
                                    city.UnWorkTile(clickedOnTile);
                                }
                                else
                                {
                                    city.WorkTile(clickedOnTile);
                                }
                                MC.Curr.World.Overlay.Update();
                            }
                        }
                    }


                    if (MC.Curr.World.CurrentCivTurn.PlayerType == PlayerType.Human)
                    {
                        var selectedUnit = MC.Curr.World.PlayerCiv.SelectedUnit;
                        UnitEntity cargoUnit = null;

                        // 99 acts as a sentinel so the adjacency tests below fail when no
                        // human-owned selected unit exists.
                        var diffX = 99;
                        var diffY = 99;

                        if (selectedUnit != null && selectedUnit.AssignedCivilization.PlayerType == PlayerType.Human)
                        {
                            // The cargo is a unit stored in the selected unit's inventory. If
                            // there is none and the selected unit rides on a carrier, the roles
                            // swap: the carrier becomes the local selectedUnit and the selected
                            // unit becomes the cargo. From here on the local selectedUnit can
                            // differ from PlayerCiv.SelectedUnit.
                            cargoUnit = (UnitEntity)selectedUnit.Inventory.GetItem(typeof(UnitEntity));

                            if (cargoUnit == null && selectedUnit.CarriedOn != null)
                            {
                                cargoUnit = selectedUnit;
                                selectedUnit = selectedUnit.CarriedOn;
                            }

                            if (selectedUnit != null)
                            {
                                // Distance is measured against the tile's LocalX/LocalY.
                                diffX = Math.Abs(selectedUnit.LocationX - clickedOnTile.LocalX);
                                diffY = Math.Abs(selectedUnit.LocationY - clickedOnTile.LocalY);
                            }
                        }

                        // A valid unload target must be adjacent to a carrier, passable, below
                        // MovementCost 99, and match the cargo's terrain: water for swimmers, land
                        // for others.
                        if (selectedUnit != null && cargoUnit != null && selectedUnit.IsCarrier && clickedOnTile.IsPassable)
                        {
                            if (((!cargoUnit.CanSwim && !clickedOnTile.IsWater) || (cargoUnit.CanSwim && clickedOnTile.IsWater)) && clickedOnTile.MovementCost < 99 && diffX <= 1 && diffY <= 1)
                            {
                                // Only a selected cargo is marked. Either way the method returns,
                                // so this tap neither targets nor selects; the unload itself
                                // happens at touch end.
                                if (cargoUnit.IsSelected)
                                {
                                    cargoUnit.CarryOffTile = clickedOnTile;
                                    carryOffUnit = cargoUnit;
                                }
                                return;
                            }
                        }


                        tappedUnit = (UnitEntity)clickedOnTile.Entities.FirstOrDefault(u => u is UnitEntity);
                        if (tappedUnit != null && MC.Curr.World.PlayerCiv.SelectedUnit != null)
                        {
                            // A touch on the tile holding the selected non-city unit starts a
                            // route drag and draws the first preview, which runs from the unit to
                            // its own tile.
                            if (clickedOnTile.Entities.Any(u => u == MC.Curr.World.PlayerCiv.SelectedUnit) && !(MC.Curr.World.PlayerCiv.SelectedUnit is City))
                            {
                                if (MC.Curr.World.CurrentCivTurn.PlayerType == PlayerType.Human)
                                {
                                    path = GetPathToTile(MC.Curr.World.PlayerCiv.SelectedUnit, clickedOnTile,true);
                                    StartedShowingPath = true;
                                }
                            }

                        }


                        // Cities never become targets. A tap on a tile without units sets the
                        // target to null, and the touch end reads this value.
                        if (selectedUnit != null && !(tappedUnit is City))
                        {
                            selectedUnit.TargetedUnit = tappedUnit;
                        }

                        // Only units of the civ whose turn it is can be selected or deselected
                        // here.
                        if (tappedUnit != null && tappedUnit.CivilizationID == MC.Curr.World.CurrentCivTurn.ID)
                        {

                            if (tappedUnit != selectedUnit)
                            {
                                if (selectedUnit != null)
                                {
                                    // Distance is now measured to the tapped unit instead of the
                                    // tile.
                                    diffX = Math.Abs(selectedUnit.LocationX - tappedUnit.LocationX);
                                    diffY = Math.Abs(selectedUnit.LocationY - tappedUnit.LocationY);

                                }
                                //Convoluted, but basically if they tap a unit but don't want to select that, then this should allow them to tap another unit adjacent to the selected unit
                                //without selecting both units
                                if (selectedUnit != null && !(selectedUnit is City) && selectedUnit.MovesLeft > 0 && diffX <= 1 && diffY <= 1 && tappedUnit.CanCarryUnits && !(tappedUnit is City) && !tappedUnit.SamePosition(selectedUnit))
                                {
                                    selectedUnit.TargetedUnit = tappedUnit;
                                }
                                else if ((selectedUnit == null || selectedUnit.SamePosition(tappedUnit) || selectedUnit is City || selectedUnit.MovesLeft <= 0 || (path == null || path.Count == 0)) && !StartedShowingPath)
                                {

                                    // Selection happens only when no route drag was started by
                                    // this touch.
                                    SelectUnit(selectedUnit, tappedUnit);
                                }
                            }
                            else
                            {
                                // Tapping the already selected unit deselects it, unless that tap
                                // just started a path drag (then the release deselects it).
                                if (selectedUnit != null && !StartedShowingPath)
                                {
                                    // The preview is cleared so no route stays drawn for the
                                    // deselected unit.
                                    ClearPathToTile();
                                    selectedUnit.UnSelect();
                                }
                            }
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                MC.Curr.LogException(ex);
            }

        }

        /// <summary>
        /// Does nothing when the same unit is tapped again, so reselecting does not redraw or
        /// recenter, or when the touch began where no unit stands.
        /// </summary>
        private void SelectUnit(UnitEntity selectedUnit, UnitEntity tappedUnit)
        {
            // The previous unit is unselected before the new one is selected.
            if (selectedUnit != tappedUnit && tappedUnit != null)
            {
                if (selectedUnit != null)
                {
                    selectedUnit.UnSelect();
                }

                tappedUnit.Select();

                // A city recenters the camera at city zoom. For other units, the previously
                // selected unit's remaining route is drawn in gray from its CurrentPathNode.
                if (tappedUnit is City)
                {
                    CenterCameraAroundCity(tappedUnit);
                }
                else if (selectedUnit != null)
                {
                    DrawPathfindingPreview(selectedUnit, selectedUnit.CurrentPath, true, selectedUnit.CurrentPathNode);
                }

                if (!(tappedUnit is City)) tappedUnit.HideNearbyCityBar();

            }
        }

        /// <summary>
        /// Routes from the unit's tile to the tile's LocalX/LocalY, using the unit's swim and walk
        /// abilities. When drawPath is set, the old preview is cleared and the new one drawn. The
        /// returned path may be null or empty, and DrawPathfindingPreview treats that as a clear.
        /// </summary>
        public List<Microsoft.Xna.Framework.Point> GetPathToTile(UnitEntity unit, Tile tile, bool drawPath)
        {
            if (drawPath) ClearPathToTile();
            var start = new Microsoft.Xna.Framework.Point(unit.LocationX, unit.LocationY);
            var end = new Microsoft.Xna.Framework.Point(tile.LocalX, tile.LocalY);

            var Path = MC.Curr.GetPathTo(start, end, unit.CanSwim, unit.CanWalk, unit);
            
            if (drawPath) DrawPathfindingPreview(unit, Path);
            return Path;
        }

        /// <summary>
        /// Draws segments from the unit through each node. They are yellow while the route is
        /// reachable this turn and red after the first turn boundary, or all gray when gray is set.
        /// A dot marks each node where the moves run out. startingNode skips the segments before
        /// that index, so a partly walked path shows only what remains.
        /// </summary>
        public void DrawPathfindingPreview(UnitEntity unit, List<Microsoft.Xna.Framework.Point> Path, bool gray = false, int startingNode = 0)
        {
            if (Path != null && Path.Count > 0)
            {
                int i = 0;

                var goodColor = new CCColor4B(255, 255, 0, 150);
                var badColor = new CCColor4B(255, 0, 0, 150);

                if (gray)
                {
                    goodColor = new CCColor4B(50, 50, 50, 150);
                    badColor = new CCColor4B(50, 50, 50, 150);
                }
                CCColor4B currentColor = goodColor;
                // A unit with no moves left draws in the bad color from the start.
                if (unit.MovesLeft <= 0) currentColor = badColor;

                // The segment from the unit's own position is drawn only when drawing from the
                // path's start.
                if (startingNode <= 0)
                    MC.Curr.World.CurrentChunk.PathfindingPreview.DrawLine(unit.Node.Position, new CCPoint(Path[0].X * GConst.TileWidth, Path[0].Y * GConst.TileHeight), currentColor);

                // The budget is MovesLeft, or a full InitialMoves when none are left.
                var movementLeft = unit.MovesLeft;
                if (movementLeft <= 0) movementLeft = unit.InitialMoves;

                int turns = 0;
                foreach (var node in Path)
                {
                    if (startingNode <= i)
                    {
                        if (i > 0)
                            MC.Curr.World.CurrentChunk.PathfindingPreview.DrawLine(new CCPoint(Path[i - 1].X * GConst.TileWidth, Path[i - 1].Y * GConst.TileHeight), new CCPoint(Path[i].X * GConst.TileWidth, Path[i].Y * GConst.TileHeight), currentColor);

                        var tile = MC.Curr.World.GetTileAt(node.X, node.Y);
                        float cost = tile.MovementCost;

                        if (unit.IgnoresTerrainCost) cost = 1;

                        // Ignoring terrain makes each step cost 1, and a road or river halves the
                        // cost. For example, with a budget of 2 and node costs 1, 1 with a road,
                        // and 1, the budget goes 1, then 0.5, then -0.5, so the third node gets a
                        // dot, turns becomes 1, the color turns bad and the budget resets to 2.
                        if (tile.HasRoad || tile.HasRiver) cost = cost * .5f;
                        movementLeft -= cost;

                        if (movementLeft <= 0)
                        {
                            // The overshoot is dropped; the next turn starts with a full
                            // InitialMoves.
                            movementLeft = unit.InitialMoves;
                            turns++;
                            currentColor = badColor;
                            MC.Curr.World.CurrentChunk.PathfindingPreview.DrawSolidCircle(new CCPoint(node.X * GConst.TileWidth, node.Y * GConst.TileHeight), 4, currentColor);
                        }
                    }
                    // i counts every node, including the skipped ones, so it stays aligned with
                    // Path indices.
                    i++;
                }
            }
            else
            {
                // A null or empty path just clears the preview.
                ClearPathToTile();
            }
        }


        /// <summary>
        /// The cursor goes two tiles right of the city, the zoom is set to CityZoom, and the camera
        /// then centers on the cursor.
        /// </summary>
        public void CenterCameraAroundCity(UnitEntity city)
        {
            MC.Curr.World.GameCursor.SetLoc(city.LocationX + 2, city.LocationY);
            CurrentZoom = GConst.CityZoom;
            GameController.Scene.CenterCameraAroundCursor();
        }

        /// <summary>
        /// Returns false while a civ tab is open or the alert sprite is visible, and for touches in
        /// fixed screen-coordinate regions. Those regions use raw LocationOnScreen values, not
        /// world positions.
        /// </summary>
        bool CanClick(CCTouch touch)
        {
            //if the current civ tab is not handle it
            if (MC.Curr.World.Overlay != null)
            {
                if (MC.Curr.World.Overlay.CurrentCivTab != Fenvivel.Shared.Entities.UI.CivMenuTabs.None || MC.Curr.World.Overlay.alertScreenSprite.Visible)
                {
                    return false;
                }
            }

            // && binds tighter than ||, so there are three rejected regions: Y above 629 with X
            // above 736, Y below 117 with X above 1185, and Y below 58 at any X.
            if (touch.LocationOnScreen.Y > 552 + 77 && touch.LocationOnScreen.X > 672 + 64 || touch.LocationOnScreen.Y < 58 + 59 && touch.LocationOnScreen.X > 1127 + 58 || touch.LocationOnScreen.Y < 58) return false;

            if (MC.Curr.World.Overlay != null)
            {
                if (MC.Curr.World.Overlay.unitDetailsLarge.Visible || MC.Curr.World.Overlay.unitDetailsLargeNoCarriage.Visible)
                {
                    // This region is rejected only while either large unit details panel is
                    // visible.
                    if (touch.LocationOnScreen.Y < 437f && touch.LocationOnScreen.X > 808 + 64f) return false;
                }
            }
            if (touch.LocationOnScreen.Y > 555 && touch.LocationOnScreen.X < 374) return false;

            return true;
        }


        void SetActionPoint()
        {
            ActionPoint = new CCPoint(0.0f, 0.0f);
        }
        /// <summary>
        /// Compares the distance between the first two touches now with their previous distance,
        /// and adds the shrink times 1.25 to the zoom. For example, a distance of 200 falling to
        /// 180 adds 25. The zoom is then clamped, the player's city bars are rescaled and the
        /// camera recenters. With fewer than two touches nothing changes.
        /// </summary>
        private void PinchZoom(List<CCTouch> touches)
        {

            if (touches.Count >= 2)
            {
                PreviousZoom = CurrentZoom;

                var firstTouch = touches[0];
                var secondTouch = touches[1];

                var firstCurrentPoint = firstTouch.LocationOnScreen;
                var secondCurrentPoint = secondTouch.LocationOnScreen;

                var firstPreviousPoint = firstTouch.PreviousLocationOnScreen;
                var secondPreviousPoint = secondTouch.PreviousLocationOnScreen;

                var currentDistance = Math.Sqrt(Math.Pow(firstCurrentPoint.X - secondCurrentPoint.X, 2) + Math.Pow(firstCurrentPoint.Y - secondCurrentPoint.Y, 2));
                var previousDistance = Math.Sqrt(Math.Pow(firstPreviousPoint.X - secondPreviousPoint.X, 2) + Math.Pow(firstPreviousPoint.Y - secondPreviousPoint.Y, 2));
                var results = previousDistance - currentDistance;

                if (results > 0)
                {
                    MC.Curr.Tutorial.CompleteStep(TutorialStepName.Zooming);
                    CurrentZoom = (float)(CurrentZoom + results * 1.25);
                }
                else
                {
                    MC.Curr.Tutorial.CompleteStep(TutorialStepName.Zooming);
                    CurrentZoom = (float)(CurrentZoom + results * 1.25);
                }

                if (CurrentZoom < GConst.MinZoom) CurrentZoom = GConst.MinZoom;
                else if (CurrentZoom > GConst.MaxZoom) CurrentZoom = GConst.MaxZoom;


                foreach (var city in MC.Curr.World.PlayerCiv.Cities)
                {
                    // The scale follows the zoom ratio. For example, CurrentZoom at twice
                    // InitialZoom gives bars at 2 × CityBarScale.
                    city.CityBar.Scale = ((MC.Curr.TouchScreen.CurrentZoom / GConst.InitialZoom) * GConst.CityBarScale);
                }

                GameController.Scene.CenterCameraAroundCursor();

            }

        }

        /// <summary>
        /// Registered on this node rather than the owner's. It does nothing unless the game is
        /// playing, and it runs CanClick on the first touch inside a logged try.
        /// </summary>
        void HandleTouchesBeganForController(List<CCTouch> touches, CCEvent touchEvent)
        {
            if (!GameController.Scene.GamePlaying) return;

            try
            {
                CanClick(touches[0]);
            }
            catch (Exception ex)
            {
                MC.Curr.LogException(ex);
            }
        }
        /// <summary>
        /// Pinch zoom runs for the Standard and NoPlannedExpansion controller types. Then, on the
        /// same event, the route is redrawn during a drag, or the cursor pans otherwise.
        /// </summary>
        void HandleTouchesMoved(List<CCTouch> touches, CCEvent touchEvent)
        {


            if (!GameController.Scene.GamePlaying) return;

            if (!CanClick(touches[0])) return;

            try
            {


                if (MC.Curr.Options.ControllerType == ControllerType.Standard)
                {
                    PinchZoom(touches);
                }
                else if (MC.Curr.Options.ControllerType == ControllerType.NoPlannedExpansion)
                {
                    PinchZoom(touches);
                }


                // During a route drag the terrain panel is hidden and the route follows the
                // finger, for a selected non-city unit on a human turn.
                if (StartedShowingPath)
                {
                    MC.Curr.World.Overlay.HideTerrainInfoPanel();
                    if (MC.Curr.World.PlayerCiv.SelectedUnit != null && !(MC.Curr.World.PlayerCiv.SelectedUnit is City) && MC.Curr.World.CurrentCivTurn.PlayerType == PlayerType.Human)
                    {
                        var touchLocation = new Location(touches[0].Location);

                        //handle the click
                        var clickedOnTile = MC.Curr.World.GetTile(touchLocation.X, touchLocation.Y);

                        // Off the map there is no tile, and no route to show.
                        if (clickedOnTile != null)
                            GetPathToTile(MC.Curr.World.PlayerCiv.SelectedUnit,clickedOnTile,true);
                        else
                            ClearPathToTile();
                    }
                }
                else
                {
                    PanScreen(touches);
                }

            }
            catch (Exception ex)
            {
                MC.Curr.LogException(ex);
            }
        }

        /// <summary>
        /// Uses the first touch's delta. A move above 3 on an axis marks a pan and shifts the
        /// cursor node opposite to the finger by 1.5 × delta, within the halfScreen bounds. For
        /// example, at zoom ratio 1, halfScreenX is 23 × 0.5 − 1 = 10.5, so with the cursor at X 8
        /// a delta of +10 is refused, while −10 moves it +15 if 8 &lt; ChunkWidth − 10.5.
        /// </summary>
        private void PanScreen(List<CCTouch> touches)
        {
            if (touches.Count > 0)
            {
                var delta = touches[0].Delta;

                var halfScreenX = 23 * ((MC.Curr.TouchScreen.CurrentZoom / GConst.InitialZoom)) * .5f - 1;
                var halfScreenY = 11 * ((MC.Curr.TouchScreen.CurrentZoom / GConst.InitialZoom)) * .5f - 1;

                var cursorX = MC.Curr.World.GameCursor.LocationX;
                var cursorY = MC.Curr.World.GameCursor.LocationY;
                // Movements of 3 or less are ignored so a tap does not count as a pan.
                if (Math.Abs(delta.X) > 3)
                {
                    IsPanning = true;
                    if ((MC.Curr.World.GameCursor.LocationX >= halfScreenX) && delta.X > 0)
                    {
                        MC.Curr.World.GameCursor.Node.PositionX -= delta.X * 1.5f;
                    }
                    else if ((MC.Curr.World.GameCursor.LocationX < GConst.ChunkWidth - halfScreenX) && delta.X < 0)
                    {
                        MC.Curr.World.GameCursor.Node.PositionX -= delta.X * 1.5f;
                    }
                }

                if (Math.Abs(delta.Y) > 3)
                {
                    IsPanning = true;
                    if ((MC.Curr.World.GameCursor.LocationY >= halfScreenY) && delta.Y > 0)
                    {
                        MC.Curr.World.GameCursor.Node.PositionY -= delta.Y * 1.5f;
                    }
                    else if ((MC.Curr.World.GameCursor.LocationY < GConst.ChunkHeight - halfScreenY) && delta.Y < 0)
                    {
                        MC.Curr.World.GameCursor.Node.PositionY -= delta.Y * 1.5f;
                    }

                }
            }
        }



        /// <summary>
        /// The main listener was added to the owner's node, not this one, so it is removed there
        /// explicitly after the base dispose.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            owner.Node.RemoveEventListener(touchListener);
        }

    }
}
