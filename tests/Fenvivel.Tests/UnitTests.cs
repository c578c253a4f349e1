/*
 * Each case starts a new game, puts units on the map for the player or an AI with
 * Civilization.AddUnit, moves the cursor and camera onto them, and turns map tiles into design
 * points with TilePoint so the Harness can touch them as a player would. FindTile picks land that
 * is empty, unowned and away from foreign units. Call reaches world, feature and city methods by
 * name through reflection, public or not. Walk runs frames alongside real sleeps until movement
 * ends. Results are checked on the units, tiles and civilizations, and on the text dump of the
 * screen.
 */
using System;
using System.Linq;
using System.Reflection;
using CocosSharp;
using Fenvivel.Entities;
using Fenvivel.Entities.GameEntities;
using Fenvivel.Shared.Entities.GameEntities;
using Fenvivel.Utils;
using Xunit;

namespace Fenvivel.Tests
{
    /// <summary>
    /// The unit jobs (issue 7): select and cycle, move, carry, sleep/skip/details, found a city,
    /// improve tiles, combat. Units are placed with Civilization.AddUnit on free land away from the
    /// other civilizations, the camera is centred on them, and then they are driven by taps.
    /// </summary>
    [Collection("game")]
    public class UnitTests
    {
        // HUD buttons (design points inside them).
        const float SleepX = 464, SkipX = 531, ImproveX = 498, RoadX = 568, ButtonY = 31;
        /// <summary>
        /// The end-turn button, the details toggle, and the first slot for a carried unit in a
        /// carrier's panel.
        /// </summary>
        const float EndTurnX = 374, EndTurnY = 33, DetailsX = 571, DetailsY = 337, SlotX = 443, SlotY = 186;

        /// <summary>
        /// The current world, read again on every use, so it follows whatever game is running now.
        /// </summary>
        static World W => MC.Curr.World;

        /// <summary>Walkable free land: no owner, no unit, no mountain.</summary>
        static bool Free(Tile t)
        {
            // A null tile counts as not free, so a neighbour that GetTileAt cannot give fails the
            // check instead of throwing.
            return t != null && t.IsLand && t.IsPassable && t.MovementCost < 10 && !t.HasMountain && t.CivilizationOwner == null
                && !t.Entities.Any(e => e is UnitEntity);
        }

        /// <summary>
        /// A tile that passes the test, at least 8 tiles from every unit of another civilization
        /// (so no first contact opens the diplomacy tab), and whose tiles within radius are free land.
        /// </summary>
        static Tile FindTile(int radius, Func<Tile, bool> test = null)
        {
            // Foreign units are gathered once. A tile is skipped when any of them differs from it
            // by less than 8 in both x and y.
            var foreign = W.Civilizations.Where(c => c != W.PlayerCiv).SelectMany(c => c.Units).ToList();
            // The scan runs row by row from (4, 4) and returns the first match in that order. It
            // throws when no tile qualifies.
            for (int y = 4; y < 38; y++)
                for (int x = 4; x < 60; x++)
                {
                    Tile t = W.GetTileAt(x, y);
                    if (foreign.Any(u => Math.Abs(u.LocationX - x) < 8 && Math.Abs(u.LocationY - y) < 8))
                        continue;
                    // Every tile returned around the candidate for this radius must be Free before
                    // the caller's test is applied to the candidate itself.
                    if (W.GetSurroundingTilesDiagonal(x, y, radius, true, false).All(Free) && (test == null || test(t)))
                        return t;
                }
            throw new InvalidOperationException("no such tile on this map");
        }

        static T Place<T>(Civilization civ, Tile t) where T : UnitEntity, new()
        {
            // The unit goes onto the tile for the given civilization. The caller moves the camera
            // separately.
            var unit = new T();
            civ.AddUnit(unit, t, true, false);
            return unit;
        }

        /// <summary>Puts a terrain feature on a tile, as the map generator does.</summary>
        static T AddFeature<T>(Tile t) where T : TerrainFeature, new()
        {
            var feature = new T();
            // The feature is first added to the world at the tile's coordinates and then attached
            // to the tile, both through Call.
            Call(W, "AddEntity", feature, t.LocalX, t.LocalY, false, true);
            Call(feature, "Attach", t, false);
            return feature;
        }

        static object Call(object target, string name, params object[] args)
        {
            // Takes the first instance method, public or non-public, that has the name and the
            // argument count. Overloads with the same count are not told apart, and First throws
            // when none matches.
            MethodInfo method = target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .First(m => m.Name == name && m.GetParameters().Length == args.Length);
            return method.Invoke(target, args);
        }

        /// <summary>Moves the cursor, and with it the camera, to the tile, as the minimap does.</summary>
        static void CenterOn(Tile t)
        {
            W.GameCursor.SetLoc(t.LocalX, t.LocalY);
            GameController.Scene.CenterCameraAroundCursor();
        }

        /// <summary>The design point at which the centre of the map tile shows.</summary>
        static CCPoint TilePoint(Tile t)
        {
            CCNode cursor = W.GameCursor.Node;
            CCPoint at = Harness.DesignPoint(cursor);
            CCCamera camera = cursor.Camera;
            // Zoom is the camera's height above its target divided by 400. At a height of 400 it
            // is 1 and a tile spans 32 design points; at 800 it is 2 and a tile spans 16.
            float zoom = (camera.CenterInWorldspace.Z - camera.TargetInWorldspace.Z) / 400;
            // Tiles are 32 world units apart. The tile's offset from the cursor, divided by zoom,
            // is added to the cursor's design point. For example, a tile 3 columns right of the
            // cursor at zoom 1 lands 96 points to the right.
            return new CCPoint(at.X + (t.LocalX * 32 - cursor.PositionWorldspace.X) / zoom, at.Y + (t.LocalY * 32 - cursor.PositionWorldspace.Y) / zoom);
        }

        static void TapTile(Harness h, Tile t)
        {
            CCPoint p = TilePoint(t);
            h.Game.Tap(p.X, p.Y);
        }

        /// <summary>
        /// Runs frames while real time passes too: the game searches paths on the thread pool,
        /// and the host's frames run faster than real time. It goes on (10 s at most) until the
        /// units are at rest.
        /// </summary>
        static void Walk(Harness h)
        {
            // Each round sleeps 25 ms and runs 0.1 s of frames. Rest is checked only from the 20th
            // round on, after 2 s of frames, so a path still being searched is not taken for rest.
            for (int i = 0; i < 400; i++)
            {
                System.Threading.Thread.Sleep(25);
                h.Game.Wait(0.1f);
                if (i >= 19 && Harness.UnitsAtRest())
                    break;
            }
        }

        static Tile Neighbour(Tile t, int dx, int dy)
        {
            return W.GetTileAt(t.LocalX + dx, t.LocalY + dy);
        }

        [Fact]
        public void TappingAUnitSelectsItTappingAgainDeselectsItAndTheCycleButtonSelectsTheNextUnit()
        {
            using (var h = new Harness())
            {
                h.StartNewGame();
                Tile a = FindTile(1);
                var explorer = Place<Explorer>(W.PlayerCiv, a);
                CenterOn(a);

                // The first tap selects the unit and fills the panel.
                TapTile(h, a);
                Assert.Same(explorer, W.PlayerCiv.SelectedUnit);
                string screen = h.Game.Screen();
                Assert.Contains("label \"开荒者\"", screen);
                // A fresh explorer shows 2 of 2 moves, 10 of 10 HP and strength 2.
                Assert.Contains("行动: 2/2", screen);
                Assert.Contains("HP: 10/10", screen);
                Assert.Contains("力量: 2", screen);

                // A touch that begins beside the unit and ends on it, with no drag, picks no unit.
                int mark = h.Log.Length;
                CCPoint beside = TilePoint(Neighbour(a, 1, 0)), on = TilePoint(a);
                h.Game.Press(beside.X, beside.Y);
                h.Game.Release(on.X, on.Y);
                Assert.Same(explorer, W.PlayerCiv.SelectedUnit);
                // The stray touch also logged nothing.
                Assert.Equal("", h.Log.Substring(mark));

                TapTile(h, a);
                // A second tap on the selected unit clears the selection and removes its panel.
                Assert.Null(W.PlayerCiv.SelectedUnit);
                Assert.DoesNotContain("开荒者", h.Game.Screen());

                // One step; when it ends, the end-turn button offers the next unit with moves.
                TapTile(h, a);
                // The unit is selected again, then the tap on the neighbour moves it.
                TapTile(h, Neighbour(a, 1, 0));
                Walk(h);
                Assert.Same(Neighbour(a, 1, 0), explorer.AttachedToTile);
                // The end-turn button shows its cycle image while some unit can still move.
                Assert.Contains("endTurnButtonCycle.png", h.Game.Screen());

                // In that state the button selects NextUnit and puts the cursor on it instead of
                // ending the turn.
                h.Game.Tap(EndTurnX, EndTurnY);
                UnitEntity next = W.PlayerCiv.SelectedUnit;
                Assert.NotNull(next);
                Assert.Same(W.PlayerCiv.NextUnit, next);
                Assert.True(next.MovesLeft > 0);
                Assert.Equal(next.LocationX, W.GameCursor.LocationX);
                Assert.Equal(next.LocationY, W.GameCursor.LocationY);

                // A touch on a stack selects its first unit and hides the others; a second touch
                // selects the next one and shows it again.
                Tile b = FindTile(0);
                var first = Place<Explorer>(W.PlayerCiv, b);
                var second = Place<Explorer>(W.PlayerCiv, b);
                CenterOn(b);
                CCPoint p = TilePoint(b);
                foreach (var (shown, hidden) in new[] { (first, second), (second, first) })
                {
                    // Touches go straight to the GameView, with no frames between began and ended.
                    h.Game.GameView.TouchBegan(p.X, p.Y);
                    h.Game.GameView.TouchEnded(p.X, p.Y);
                    Assert.Same(shown, W.PlayerCiv.SelectedUnit);
                    Assert.True(shown.Node.Visible);
                    Assert.False(hidden.Node.Visible);
                }
            }
        }

        [Fact]
        public void ADragFromTheUnitPreviewsTheRouteAndTheReleaseWalksItPayingEachTilesCost()
        {
            using (var h = new Harness())
            {
                h.StartNewGame();
                // Besides being free around itself, a must have a free tile at offset (2, 1),
                // which becomes the drag's end.
                Tile a = FindTile(1, t => Free(Neighbour(t, 2, 1)));
                Tile end = Neighbour(a, 2, 1);
                var settler = Place<Settler>(W.PlayerCiv, a);
                CenterOn(a);
                TapTile(h, a);

                // The route the game will walk, and what its tiles cost a settler (2 moves).
                var path = MC.Curr.TouchScreen.GetPathToTile(settler, end, false);
                Assert.NotEmpty(path);
                float moves = settler.MovesLeft;
                Tile stop = a;
                foreach (var node in path)
                {
                    stop = W.GetTileAt(node.X, node.Y);
                    float cost = stop.MovementCost;
                    if (stop.HasRoad || stop.HasRiver)
                        cost /= 2;
                    moves = Math.Max(0, moves - cost);
                    if (moves == 0)
                        break;
                }

                CCPoint from = TilePoint(a), to = TilePoint(end);
                // A drag from the unit: began, a move halfway, a move to the end, with 0.05 s of
                // frames after each step so the preview is drawn before the release.
                h.Game.GameView.TouchBegan(from.X, from.Y);
                h.Game.Wait(0.05f);
                h.Game.GameView.TouchMoved((from.X + to.X) / 2, (from.Y + to.Y) / 2);
                h.Game.Wait(0.05f);
                h.Game.GameView.TouchMoved(to.X, to.Y);
                h.Game.Wait(0.05f);
                Assert.True(MC.Curr.TouchScreen.StartedShowingPath);
                // A preview with width shows the route was drawn while the finger was down.
                Assert.True(W.CurrentChunk.PathfindingPreview.ContentSize.Width > 0);
                h.Game.GameView.TouchEnded(to.X, to.Y);
                Walk(h);

                Assert.Same(stop, settler.AttachedToTile);
                // The moves must equal the computed value to three decimal places.
                Assert.Equal(moves, settler.MovesLeft, 3);
                // FogOfWar is indexed one past the tile's coordinates in both directions.
                Assert.Equal(2, W.PlayerCiv.FogOfWar[stop.LocalX + 1, stop.LocalY + 1]);
                // The minimap (2 points a tile, from (12, 10)) shows the unit in white where it stopped.
                Assert.Contains("rect fill 255,255,255,255 border 0,0,0,0 (" + (12 + 2 * stop.LocalX) + ", " + (10 + 2 * stop.LocalY) + ", 2, 2)", h.Game.Screen());
                // The preview is cleared once the walk is over.
                Assert.Equal(0, W.CurrentChunk.PathfindingPreview.ContentSize.Width);
            }
        }

        [Fact]
        public void AReleaseOnANeighbourMovesOneStepAndATapNoPathReachesLeavesTheUnitAndItsMoves()
        {
            using (var h = new Harness())
            {
                h.StartNewGame();
                Tile a = FindTile(1);
                var explorer = Place<Explorer>(W.PlayerCiv, a);
                CenterOn(a);
                TapTile(h, a);
                // A diagonal step onto a free neighbour.
                TapTile(h, Neighbour(a, -1, 1));
                Walk(h);
                Assert.Same(Neighbour(a, -1, 1), explorer.AttachedToTile);
                // Fewer than the explorer's 2 moves are left, so the step was paid for.
                Assert.True(explorer.MovesLeft < 2);

                // A land unit beside water: no path leads into it.
                Tile shore = FindTile(0, t => W.GetSurroundingTilesDiagonal(t.LocalX, t.LocalY).Any(n => n.IsWater));
                Tile water = W.GetSurroundingTilesDiagonal(shore.LocalX, shore.LocalY).First(n => n.IsWater);
                var walker = Place<Explorer>(W.PlayerCiv, shore);
                CenterOn(shore);
                TapTile(h, shore);
                TapTile(h, water);
                Walk(h);
                Assert.Same(shore, walker.AttachedToTile);
                // The full 2 moves remain, so a tap that no path reaches costs nothing.
                Assert.Equal(2, walker.MovesLeft);
            }
        }

        [Fact]
        public void PathsKeepLandUnitsOffWaterShipsOnWaterAndUnitsOutOfForeignLandUntilWar()
        {
            using (var h = new Harness())
            {
                h.StartNewGame();
                var me = W.PlayerCiv;
                var ai = W.Civilizations.First(c => c != me);
                // Sea beside the shore, and more sea beside that.
                Func<Tile, bool> sea = n => n.TileType == Blocks.Water && W.GetSurroundingTilesDiagonal(n.LocalX, n.LocalY).Any(m => m.TileType == Blocks.Water);
                Tile shore = FindTile(0, t => W.GetSurroundingTilesDiagonal(t.LocalX, t.LocalY).Any(sea) && W.GetSurroundingTilesDiagonal(t.LocalX, t.LocalY).Any(Free));
                Tile water = W.GetSurroundingTilesDiagonal(shore.LocalX, shore.LocalY).First(sea);
                Tile otherWater = W.GetSurroundingTilesDiagonal(water.LocalX, water.LocalY).First(n => n.TileType == Blocks.Water);
                var walker = Place<Explorer>(me, shore);
                var ship = Place<Cog>(me, water);

                // A land unit into water and a ship onto land both give empty paths.
                Assert.Empty(MC.Curr.TouchScreen.GetPathToTile(walker, water, false));
                Assert.Empty(MC.Curr.TouchScreen.GetPathToTile(ship, shore, false));
                var sail = MC.Curr.TouchScreen.GetPathToTile(ship, otherWater, false);
                Assert.NotEmpty(sail);
                // Every node of the ship's route is water.
                Assert.All(sail, p => Assert.True(W.GetTileAt(p.X, p.Y).IsWater));

                Tile foreign = W.GetSurroundingTilesDiagonal(shore.LocalX, shore.LocalY).First(Free);
                // The tile is claimed for the AI with no city. The walker may not enter it until
                // both sides hold a relation and the player declares war. After that the path is a
                // single step, because the tile is adjacent.
                foreign.ClaimTile(ai, null);
                Assert.Empty(MC.Curr.TouchScreen.GetPathToTile(walker, foreign, false));
                me.AddDiplomaticRelation(ai);
                ai.AddDiplomaticRelation(me);
                me.DeclareWarOn(ai, true);
                Assert.Single(MC.Curr.TouchScreen.GetPathToTile(walker, foreign, false));
            }
        }

        [Fact]
        public void ALandUnitTappedOntoACogBoardsItAndATouchOnLandBesideItUnloadsIt()
        {
            using (var h = new Harness())
            {
                h.StartNewGame();
                // The chosen land needs a water neighbour that has at least two free tiles around
                // it: one for the explorer to start on and another to unload onto.
                Tile land = FindTile(0, t => W.GetSurroundingTilesDiagonal(t.LocalX, t.LocalY).Any(n => n.IsWater
                    && W.GetSurroundingTilesDiagonal(n.LocalX, n.LocalY).Count(Free) >= 2));
                Tile water = W.GetSurroundingTilesDiagonal(land.LocalX, land.LocalY).First(n => n.IsWater
                    && W.GetSurroundingTilesDiagonal(n.LocalX, n.LocalY).Count(Free) >= 2);
                var cog = Place<Cog>(W.PlayerCiv, water);
                var explorer = Place<Explorer>(W.PlayerCiv, land);
                // The explorer already stands on land, so Free skips that tile and other is a
                // different tile.
                Tile other = W.GetSurroundingTilesDiagonal(water.LocalX, water.LocalY).First(Free);
                CenterOn(water);

                // The explorer is selected and then sent onto the cog's water tile, which makes it
                // board.
                TapTile(h, land);
                TapTile(h, water);
                Walk(h);
                Assert.Same(cog, explorer.CarriedOn);
                Assert.Single(cog.Inventory.Items);
                // After boarding, the cog becomes the selected unit.
                Assert.Same(cog, W.PlayerCiv.SelectedUnit);

                // The carried unit is chosen in the cog's panel, then a touch on land unloads it.
                h.Game.Tap(SlotX, SlotY);
                TapTile(h, other);
                Walk(h);
                Assert.Null(explorer.CarriedOn);
                Assert.Empty(cog.Inventory.Items);
                Assert.Same(other, explorer.AttachedToTile);
            }
        }

        [Fact]
        public void SleepWakeSkipAndTheDetailsButton()
        {
            using (var h = new Harness())
            {
                h.StartNewGame();
                Tile a = FindTile(0);
                var explorer = Place<Explorer>(W.PlayerCiv, a);
                CenterOn(a);
                TapTile(h, a);

                // The details toggle alternates. The first tap shows the small panel without
                // moves, and the second shows the large one with moves, without the carriage part.
                h.Game.Tap(DetailsX, DetailsY);
                string screen = h.Game.Screen();
                Assert.Contains("unitDetailsSmall.png", screen);
                Assert.DoesNotContain("行动:", screen);
                h.Game.Tap(DetailsX, DetailsY);
                screen = h.Game.Screen();
                Assert.Contains("unitDetailsLargeNoCarriage.png", screen);
                Assert.Contains("行动: 2/2", screen);

                // Sleep clears the selection. Tapping the sleeping unit selects it again and wakes
                // it.
                h.Game.Tap(SleepX, ButtonY);
                Assert.True(explorer.IsSleeping);
                Assert.Null(W.PlayerCiv.SelectedUnit);
                TapTile(h, a);
                Assert.Same(explorer, W.PlayerCiv.SelectedUnit);
                Assert.False(explorer.IsSleeping);

                // Skip moves the selection to another unit that still has moves, here one of the
                // player's starting units.
                h.Game.Tap(SkipX, ButtonY);
                Assert.True(explorer.IsSkippingTurn);
                Assert.NotSame(explorer, W.PlayerCiv.SelectedUnit);
                Assert.True(W.PlayerCiv.SelectedUnit.MovesLeft > 0);
            }
        }

        [Fact]
        public void TheImproveButtonFoundsTheNextNamedCityWithItsTilesRoadAndPanel()
        {
            using (var h = new Harness())
            {
                h.StartNewGame();
                var me = W.PlayerCiv;
                Tile a = FindTile(1);
                var settler = Place<Settler>(me, a);
                // Taken before founding, because founding removes the name from CityNames.
                string name = me.CityNames[0];
                CenterOn(a);
                TapTile(h, a);
                Assert.Contains("buildCityButtonActive.png", h.Game.Screen());

                // With a settler selected, the improve button founds the city.
                h.Game.Tap(ImproveX, ButtonY);
                City city = Assert.Single(me.Cities);
                Assert.Same(a, city.AttachedToTile);
                Assert.Equal(name, city.Caption);
                Assert.DoesNotContain(name, me.CityNames);
                Assert.DoesNotContain(settler, me.Units);
                // The founded city owns every tile in the ring of radius 1 around it, and its
                // centre gets a road.
                Assert.All(W.GetSurroundingTilesDiagonal(a.LocalX, a.LocalY, 1, true), t => Assert.Same(me, t.CivilizationOwner));
                Assert.True(a.HasRoad);
                string screen = h.Game.Screen();
                Assert.Contains("cityDetails.png", screen);
                Assert.Contains("label \"" + name + "\"", screen);
            }
        }

        [Fact]
        public void WorkersImproveTheirTilesSpendChargesAndBuildRoadsAndAFishingBoatBuildsAFishery()
        {
            using (var h = new Harness())
            {
                h.StartNewGame();
                var me = W.PlayerCiv;
                // The farm and camp tiles hold no feature of the map's own, which would be improved first.
                Tile a = FindTile(1, t => Free(Neighbour(t, 0, 2)) && !Neighbour(t, 1, 0).Entities.Any() && !Neighbour(t, -1, 0).Entities.Any());
                Place<Settler>(me, a);
                CenterOn(a);
                TapTile(h, a);
                h.Game.Tap(ImproveX, ButtonY);
                City city = me.Cities.Single();

                // A farm: the first improvement that fits a tile with wheat (and hills).
                Tile farmTile = Neighbour(a, 1, 0);
                // Wheat is added first and then hills. Only the wheat is improved, because a farm
                // fits it first.
                var wheat = AddFeature<Wheat>(farmTile);
                var hills = AddFeature<Hills>(farmTile);
                var worker = Place<Worker>(me, farmTile);
                CenterOn(farmTile);
                TapTile(h, farmTile);
                string screen = h.Game.Screen();
                Assert.Contains("buildFarmButtonActive.png", screen);
                // A fresh worker has 4 charges, as the road worker's 4 later confirms. The farm
                // spends one charge and all the worker's moves.
                Assert.Contains("费用: 4/4", screen);
                h.Game.Tap(ImproveX, ButtonY);
                Assert.True(wheat.IsImproved);
                Assert.False(hills.IsImproved);
                Assert.Equal(3, worker.ChargesLeft);
                Assert.Equal(0, worker.MovesLeft);

                // A worker on its last charge is gone once it has built a camp.
                Tile campTile = Neighbour(a, -1, 0);
                var deer = AddFeature<Deer>(campTile);
                var lastWorker = Place<Worker>(me, campTile);
                // On its last charge, the worker is spent by the camp and leaves the
                // civilization's units.
                lastWorker.ChargesLeft = 1;
                CenterOn(campTile);
                TapTile(h, campTile);
                h.Game.Tap(ImproveX, ButtonY);
                Assert.True(deer.IsImproved);
                Assert.DoesNotContain(lastWorker, me.Units);

                // A road, also outside the borders, spends the moves and no charge.
                Tile roadTile = Neighbour(a, 0, 2);
                var roadWorker = Place<Worker>(me, roadTile);
                CenterOn(roadTile);
                TapTile(h, roadTile);
                // The road button spends the moves but no charge, even on a tile outside the
                // borders.
                h.Game.Tap(RoadX, ButtonY);
                Assert.True(roadTile.HasRoad);
                Assert.Equal(4, roadWorker.ChargesLeft);
                Assert.Equal(0, roadWorker.MovesLeft);

                // A fishing boat on fish inside the borders builds a fishery with its one charge.
                Tile sea = FindTile(0, t => W.GetSurroundingTilesDiagonal(t.LocalX, t.LocalY, 2).Any(n => n.IsWater && n.CivilizationOwner == null && !n.Entities.Any()));
                sea = W.GetSurroundingTilesDiagonal(sea.LocalX, sea.LocalY, 2).First(n => n.IsWater && n.CivilizationOwner == null && !n.Entities.Any());
                sea.ClaimTile(me, city);
                var fishes = AddFeature<Fishes>(sea);
                var boat = Place<FishingBoat>(me, sea);
                CenterOn(sea);
                TapTile(h, sea);
                Assert.Contains("buildFishButtonActive.png", h.Game.Screen());
                // The fishing boat uses its one charge on the fishery and is gone afterwards.
                h.Game.Tap(ImproveX, ButtonY);
                Assert.True(fishes.IsImproved);
                Assert.DoesNotContain(boat, me.Units);
            }
        }

        /// <summary>Both sides at war, with the first-contact notices read.</summary>
        static Civilization Enemy()
        {
            var me = W.PlayerCiv;
            var ai = W.Civilizations.First(c => c != me);
            // Relations are set both ways before each side declares war on the other.
            me.AddDiplomaticRelation(ai);
            ai.AddDiplomaticRelation(me);
            me.DeclareWarOn(ai, true);
            ai.DeclareWarOn(me, true);
            // Cleared so no notice covers the taps that follow.
            W.Overlay.Notifications.Clear();
            return ai;
        }

        [Fact]
        public void AUnitReleasedOnAnEnemyInRangeAttacksItAndAUnitAtNoHPLeavesTheMap()
        {
            using (var h = new Harness())
            {
                h.StartNewGame();
                var ai = Enemy();
                Tile a = FindTile(1);
                Tile b = Neighbour(a, 1, 0);
                var attacker = Place<Explorer>(W.PlayerCiv, a);
                var foe = Place<Explorer>(ai, b);
                CenterOn(a);
                TapTile(h, a);
                TapTile(h, b);

                // Strength 2 against 2: the foe loses 5..10 HP over its tile's defence, and strikes back.
                float defence = b.TotalDefenseMultiplier;
                Assert.InRange(foe.HP, 10 - 10 / defence - 0.01f, 10 - 5 / defence + 0.01f);
                Assert.True(attacker.HP < 10);
                // An attack spends all remaining moves.
                Assert.Equal(0, attacker.MovesLeft);
                // Its bar shows the health it has now: the frame and one line, none of before.
                Assert.Equal(2, attacker.UnitDrawBar.Describe().Split('\n').Length);

                Tile c = Neighbour(b, 0, 1);
                var second = Place<Explorer>(W.PlayerCiv, c);
                // At 0.01 HP any hit kills the foe. The second explorer attacks it from the tile
                // at offset (0, 1) from the foe.
                foe.HP = 0.01f;
                TapTile(h, c);
                TapTile(h, b);
                Assert.DoesNotContain(foe, ai.Units);
                Assert.DoesNotContain(foe, b.Entities);
                // The dead unit's node is also taken out of the scene.
                Assert.Null(foe.Node.Parent);
                Assert.True(second.HP > 0);
            }
        }

        [Fact]
        public void ACapturedCityJoinsTheAttackerAndLosingTheLastCityEndsTheGame()
        {
            using (var h = new Harness())
            {
                h.StartNewGame();
                var me = W.PlayerCiv;
                var ai = Enemy();
                Tile a = FindTile(1);
                // b is more than 4 tiles from a in x or y, so the two cities' one-tile rings
                // cannot touch.
                Tile b = FindTile(1, t => Math.Abs(t.LocalX - a.LocalX) > 4 || Math.Abs(t.LocalY - a.LocalY) > 4);
                foreach (Tile t in new[] { a, b })
                {
                    Place<Settler>(me, t);
                    CenterOn(t);
                    TapTile(h, t);
                    h.Game.Tap(ImproveX, ButtonY);
                }
                City first = me.Cities.Single(c => c.AttachedToTile == a), last = me.Cities.Single(c => c.AttachedToTile == b);

                first.HP = 0.01f;
                // Hit is called through reflection, with an AI explorer placed beside the city as
                // the attacker. At 0.01 HP the city falls and passes to the AI.
                Call(first, "Hit", Place<Explorer>(ai, Neighbour(a, 1, 0)), null, true);
                Assert.Same(ai, first.AssignedCivilization);
                Assert.Contains(first, ai.Cities);
                Assert.Equal(new[] { last }, me.Cities);
                Assert.False(me.Conquered);

                last.HP = 0.01f;
                Call(last, "Hit", Place<Explorer>(ai, Neighbour(b, 1, 0)), null, true);
                // Losing the last city marks the player conquered, and the alert shows 我们输了.
                Assert.True(me.Conquered);
                Assert.Contains(last, ai.Cities);
                Assert.Contains("label \"我们输了\"", h.Game.Screen());

                CCPoint ok = Harness.DesignPoint(W.Overlay.alertScreenConfirmButton.Node);
                // The confirm button is tapped at an offset of (33, 10) from its node's design
                // point.
                h.Game.Tap(ok.X + 33, ok.Y + 10);
                Assert.Contains("label \"开始新游戏\"", h.Game.Screen());
                Assert.False(GameController.Scene.GamePlaying);
                // After a loss the menu offers no way to resume the game.
                Assert.False(GameController.Scene.CanResume);
            }
        }
    }
}
