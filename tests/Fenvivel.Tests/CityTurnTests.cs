using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Fenvivel.Entities;
using Fenvivel.Entities.GameEntities;
using Fenvivel.Utils;
using Xunit;

namespace Fenvivel.Tests
{
    /// <summary>
    /// Cities and turns (issue 8): the city panel, production, worked tiles, the end of a turn and
    /// the AI civilizations' turns, driven by taps on the HUD and the map.
    /// </summary>
    [Collection("game")]
    public class CityTurnTests
    {
        // HUD buttons, design points inside them (Overlay.Initialize).
        const float ImproveX = 498, ImproveY = 31;      // found city (settler)
        const float SleepX = 464, SleepY = 31;
        const float EndTurnX = 374, EndTurnY = 33;
        const float TabX = 579;
        const float ProductionTabY = 231, BuildingsTabY = 194;

        [Fact]
        public void TheCityPanelShowsPopulationStockSurplusGrowthAndBuildingsAndTheMapShowsTheCityBar()
        {
            using (var h = new Harness())
            {
                h.StartNewGame(0);
                City city = FoundCity(h);

                string hud = Hud(h);
                Assert.Contains("sprite cityDetails.png", hud);
                Assert.Contains(Label(city.Caption), hud);
                Assert.Contains(Label(city.Population.ToString()), hud);
                foreach (StorageResource r in city.StorageResources)
                {
                    string count = r.Count.ToString(CultureInfo.InvariantCulture);
                    if (r is FoodResource)
                        count += "\\" + GConst.FoodSurplusPerPopulation * city.Population;
                    Assert.Equal(count, r.LblCount.Text);
                    Assert.Equal(r.Yield > 0 ? "+" + r.Yield : r.Yield < 0 ? r.Yield.ToString() : "", r.LblSurplus.Text);
                    Assert.Contains(Label(r.LblCount.Text), hud);
                }
                Assert.Contains(city.StorageResources.Cast<StorageResource>(), r => r.Yield > 0);
                // The growth bar counts the turns until the food stock reaches the next citizen's
                // share (20 per citizen).
                var food = city.StorageResources.OfType<FoodResource>().Single();
                int turns = (int)Math.Ceiling((GConst.FoodSurplusPerPopulation * city.Population - food.Count) / food.Yield);
                Assert.Contains(Label(turns > 0 ? turns + "回合中的成长" : turns == 0 ? "STAGNATION" : "STARVATION"), hud);

                city.AddBuilding(new Granary());
                h.Game.Tap(TabX, BuildingsTabY);
                hud = Hud(h);
                Assert.Contains("sprite ibBuildingsBuiltActive.png", hud);
                Assert.Contains(Label("粮仓"), hud);

                // A tap on the city's tile selects the explorer standing there; put to sleep, it
                // leaves nothing selected, and the city's bar shows on the map.
                h.TapNode(city.Node);
                Assert.IsType<Explorer>(MC.Curr.World.PlayerCiv.SelectedUnit);
                h.Game.Tap(SleepX, SleepY);
                Assert.Null(MC.Curr.World.PlayerCiv.SelectedUnit);
                string map = Map(h);
                Assert.Contains(Label(city.Caption), map);
                Assert.Contains(Label(city.Population.ToString()), map);
                Assert.Contains("rect fill 0,255,0,255", map);      // health
                Assert.Contains("rect fill 210,125,44,255", map);   // growth
                // The bar is drawn anew on each of its updates: each rectangle shows once.
                var rects = Regex.Matches(map, "rect .*").Select(m => m.Value).ToList();
                Assert.Equal(rects.Distinct(), rects);
            }
        }

        [Fact]
        public void TheProductionTabListsWhatTheCityCanMakePagesWithTheArrowsAndBuildSetsProduction()
        {
            using (var h = new Harness())
            {
                h.StartNewGame(0);
                City city = FoundCoastalCity(h);

                // Without a harbor, a coastal city can make no ship.
                h.Game.Tap(TabX, ProductionTabY);
                string hud = Hud(h);
                foreach (string item in new[] { "定居者", "开荒者", "工人", "骑士", "粮仓", "港口" })
                    Assert.Contains(Label(item), hud);
                Assert.DoesNotContain(Label("渔船"), hud);
                Assert.DoesNotContain(Label("轮齿"), hud);
                Assert.DoesNotContain("arrowDown.png", hud);

                // With one, the ships join the list and the harbor leaves it: seven entries, six a page.
                city.AddBuilding(new Harbor());
                h.Game.Tap(TabX, ProductionTabY);
                hud = Hud(h);
                foreach (string item in new[] { "定居者", "开荒者", "工人", "骑士", "渔船", "轮齿" })
                    Assert.Contains(Label(item), hud);
                Assert.DoesNotContain(Label("粮仓"), hud);
                Assert.DoesNotContain(Label("港口"), hud);
                Assert.DoesNotContain("arrowUp.png", hud);
                h.Game.Tap(429, 87);
                hud = Hud(h);
                Assert.DoesNotContain(Label("定居者"), hud);
                Assert.Contains(Label("粮仓"), hud);
                Assert.Contains("arrowUp.png", hud);
                h.Game.Tap(429, 217);
                hud = Hud(h);
                Assert.Contains(Label("定居者"), hud);
                Assert.DoesNotContain(Label("粮仓"), hud);

                TapBuild(h, "工人");
                Assert.IsType<Worker>(city.CurrentlyProducing);
                hud = Hud(h);
                Assert.Matches("label \"工人 \\(\\d+\\)\"", hud);
                Assert.DoesNotContain(Label("工人"), hud);

                // While the city produces, the arrows still page the list, and paging back shows
                // the tab as it was.
                h.Game.Tap(429, 87);
                string paged = Hud(h);
                Assert.DoesNotContain(Label("定居者"), paged);
                Assert.Contains(Label("粮仓"), paged);
                Assert.Matches("label \"工人 \\(\\d+\\)\"", paged);
                h.Game.Tap(429, 217);
                Assert.Equal(hud, Hud(h));
            }
        }

        [Fact]
        public void ATouchOnTheCitysLandWorksATileWhenACitizenIsFreeAndASecondTouchFreesIt()
        {
            using (var h = new Harness())
            {
                h.StartNewGame(0);
                City city = FoundCity(h);
                // One citizen: it works one tile beside the city's own.
                Tile worked = city.ClaimedTiles.Single(t => t.IsWorked && t != city.AttachedToTile);
                Tile other = city.ClaimedTiles.First(t => !t.IsWorked && t.AnyYield);
                float yield = TotalYield(city);

                h.TapNode(other.Node);
                Assert.False(other.IsWorked);

                h.TapNode(worked.Node);
                Assert.False(worked.IsWorked);
                Assert.Equal(yield - worked.Yield.DefaultFocusYield, TotalYield(city));
                // The city's own tile yields 2 food, what its citizen eats: the city stands still.
                Assert.Equal(0, city.StorageResources.OfType<FoodResource>().Single().Yield);
                Assert.Contains(Label("STAGNATION"), Hud(h));

                h.TapNode(other.Node);
                Assert.True(other.IsWorked);
                Assert.Equal(yield - worked.Yield.DefaultFocusYield + other.Yield.DefaultFocusYield, TotalYield(city));

                h.TapNode(other.Node);
                Assert.False(other.IsWorked);
                Assert.True(city.AttachedToTile.IsWorked);
            }
        }

        [Fact]
        public void EndTurnRunsTheAITurnsCountsTheTurnRestoresMovesAndTheCityBuildsAWorkerOnItsTile()
        {
            using (var h = new Harness())
            {
                h.StartNewGame(0);
                var world = MC.Curr.World;
                City city = FoundCity(h);
                h.Game.Tap(TabX, ProductionTabY);
                TapBuild(h, "工人");

                EndTurn(h);
                // The explorer, selected for the new turn, walks a step and then sleeps; its moves
                // come back with the next turn.
                var explorer = Assert.IsType<Explorer>(world.PlayerCiv.SelectedUnit);
                Tile step = world.GetSurroundingTilesDiagonal(explorer.LocationX, explorer.LocationY, 1, false, false)
                    .First(t => t.IsLand && t.IsPassable && !t.HasCity);
                h.TapNode(step.Node);
                RunUntil(h, () => explorer.MovesLeft < explorer.InitialMoves, 5);

                Worker worker = null;
                for (int turn = 0; turn < 15 && worker == null; turn++)
                {
                    EndTurn(h);
                    Assert.Equal(explorer.InitialMoves, explorer.MovesLeft);
                    worker = world.PlayerCiv.Units.OfType<Worker>().SingleOrDefault();
                }
                Assert.NotNull(worker);
                Assert.Same(city.AttachedToTile, worker.AttachedToTile);
                Assert.Null(city.CurrentlyProducing);
                Assert.NotNull(world.PlayerCiv.SelectedUnit);

                // A city left without citizens needs 20 food for its first one: its stock grows,
                // and its bar shows the share of the 20.
                city.Population = 0;
                var food = city.StorageResources.OfType<FoodResource>().Single();
                food.Count = 0;
                // With the new worker asleep, the city, which makes nothing, is the next to see to,
                // whichever of the two the new turn selected: a granary, made of no food.
                worker.IsSleeping = true;
                h.Game.Tap(EndTurnX, EndTurnY);
                Assert.Same(city, world.PlayerCiv.SelectedUnit);
                h.Game.Tap(TabX, ProductionTabY);
                TapBuild(h, "粮仓");
                EndTurn(h);
                Assert.Equal(0, city.Population);
                Assert.InRange(food.Count, 1, GConst.FoodSurplusPerPopulation - 1);
                string map = Map(h);
                Match growth = Regex.Match(map, "rect fill 210,125,44,255 \\(([-\\d.]+), [-\\d.]+, ([-\\d.]+), [-\\d.]+\\)");
                Match health = Regex.Match(map, "rect fill 0,255,0,255 \\(" + Regex.Escape(growth.Groups[1].Value) + ", [-\\d.]+, ([-\\d.]+), [-\\d.]+\\)");
                Assert.True(health.Success, map);
                Assert.Equal(float.Parse(health.Groups[1].Value, CultureInfo.InvariantCulture) * food.Count / GConst.FoodSurplusPerPopulation,
                    float.Parse(growth.Groups[2].Value, CultureInfo.InvariantCulture), 1);
            }
        }

        [Fact]
        public void TheAICivilizationsSettleChooseProductionAndExplore()
        {
            using (var h = new Harness())
            {
                h.StartNewGame(0);
                var world = MC.Curr.World;
                var ais = world.Civilizations.Where(c => c != world.PlayerCiv).ToList();
                // The settlers that start on land, not on board a ship, and the explorers.
                var settlers = ais.SelectMany(c => c.Units.OfType<Settler>().Where(s => s.CarriedOn == null)).ToDictionary(s => s, s => s.AttachedToTile);
                var explorers = ais.SelectMany(c => c.Units.OfType<Explorer>()).ToDictionary(e => e, e => e.AttachedToTile);
                Assert.NotEmpty(settlers);
                Assert.NotEmpty(explorers);

                var explored = new System.Collections.Generic.HashSet<Explorer>();
                for (int turn = 0; turn < 3; turn++)
                {
                    EndTurn(h);
                    explored.UnionWith(explorers.Keys.Where(e => e.AttachedToTile != explorers[e]));
                }

                // A settler founds a city where it stands or walks to a site first (some walk for
                // several turns); each new city has chosen what to build, or has built it already,
                // and the explorers of the settled civilizations have gone exploring.
                Assert.All(settlers, s => Assert.True(s.Key.AssignedCivilization.Cities.Any() || s.Key.AttachedToTile != s.Value));
                var cities = ais.SelectMany(c => c.Cities).ToList();
                Assert.NotEmpty(cities);
                Assert.All(cities, c => Assert.True(c.CurrentlyProducing != null || c.AssignedCivilization.Units.Count > 2));
                Assert.All(explorers.Keys.Where(e => e.AssignedCivilization.Cities.Any()), e => Assert.Contains(e, explored));
            }
        }

        [Fact]
        public void AnAICivilizationsPassesOverItsUnitsComeAboutOnceASecondOfItsTurnNotOnEachFrame()
        {
            using (var h = new Harness())
            {
                h.StartNewGame(0);
                var world = MC.Curr.World;
                // Before each frame of an AI's turn, the unit that its passes decide for is cleared:
                // a pass in that frame sets it again. After two turns, in which each AI's frames
                // add up to more than a second, its passes still come in few of its frames.
                int frames = 0, passes = 0;
                Shared.Entities.GameEntities.Civilization watched = null;
                for (int turn = 0; turn < 5; turn++)
                    EndTurn(h, null, () =>
                    {
                        if (turn >= 2 && watched != null && watched == world.CurrentCivTurn && GameController.Scene.GamePlaying)
                        {
                            frames++;
                            if (watched.CurrAIUnit != null)
                                passes++;
                        }
                        watched = world.CurrentCivTurn != world.PlayerCiv ? world.CurrentCivTurn : null;
                        if (watched != null)
                            watched.CurrAIUnit = null;
                    });
                Assert.True(passes < frames / 2, passes + " passes in " + frames + " frames");
            }
        }

        [Fact]
        public void AnAICivilizationWhoseCityIsItsOnlyBusyUnitEndsOnlyItsOwnTurn()
        {
            using (var h = new Harness())
            {
                h.StartNewGame(0);
                var world = MC.Curr.World;
                // Without explorers, founding the city leaves an AI nothing else to move: the pass
                // that the city's choice of production runs inside the founding pass ends the turn.
                foreach (var civ in world.Civilizations.Where(c => c != world.PlayerCiv))
                    foreach (var explorer in civ.Units.OfType<Explorer>().ToList())
                        civ.RemoveUnit(explorer);

                for (int turn = 0; turn < 3; turn++)
                    EndTurn(h);
            }
        }

        [Fact]
        public void AnAISettlerWhoseSiteIsTakenFirstFoundsItsCityElsewhere()
        {
            using (var h = new Harness())
            {
                h.StartNewGame(0);
                var world = MC.Curr.World;
                // An AI settler stands on the site it walked to, and the player founds a city
                // beside it first.
                var settler = world.Civilizations.Where(c => c != world.PlayerCiv).SelectMany(c => c.Units.OfType<Settler>()).First(s => s.CarriedOn == null);
                Tile site = settler.AttachedToTile;
                settler.AIUnitState = AIUnitState.FindNearestLandToSettle;
                var first = new Settler();
                world.PlayerCiv.AddUnit(first, world.GetSurroundingTilesDiagonal(site.LocalX, site.LocalY, 2, false, false)
                    .First(t => t.IsLand && t.IsPassable && !t.HasMountain && !t.Entities.Any(e => e is UnitEntity)));
                first.Select();
                FoundCity(h);
                h.Game.Tap(TabX, ProductionTabY);
                TapBuild(h, "工人");
                Assert.False(site.CanFoundCity);

                for (int turn = 0; turn < 5 && !settler.AssignedCivilization.Cities.Any(); turn++)
                    EndTurn(h);
                Assert.NotSame(site, Assert.Single(settler.AssignedCivilization.Cities).AttachedToTile);
            }
        }

        /// <summary>
        /// Walks the selected settler to the nearest coastal tile where a city may stand, ending
        /// turns when its moves run out, and founds the city there.
        /// </summary>
        static City FoundCoastalCity(Harness h)
        {
            var world = MC.Curr.World;
            var settler = Assert.IsType<Settler>(world.PlayerCiv.SelectedUnit);
            var from = new Microsoft.Xna.Framework.Point(settler.LocationX, settler.LocationY);
            Tile site = null;
            int best = int.MaxValue;
            foreach (Tile t in world.GetSurroundingTilesDiagonal(settler.LocationX, settler.LocationY, 3, true, false))
            {
                if (t == null || !t.IsLand || !t.CanFoundCity || !world.GetSurroundingTilesDiagonal(t.LocalX, t.LocalY, 1, false, false).Any(n => n.IsWater))
                    continue;
                var path = t == settler.AttachedToTile ? new System.Collections.Generic.List<Microsoft.Xna.Framework.Point>()
                    : MC.Curr.GetPathTo(from, new Microsoft.Xna.Framework.Point(t.LocalX, t.LocalY), false, true, settler);
                if (path != null && (path.Count > 0 || t == settler.AttachedToTile) && path.Count < best)
                {
                    best = path.Count;
                    site = t;
                }
            }
            Assert.NotNull(site);
            if (site != settler.AttachedToTile)
                h.Game.Drag(Harness.DesignPoint(settler.Node).X, Harness.DesignPoint(settler.Node).Y, Harness.DesignPoint(site.Node).X, Harness.DesignPoint(site.Node).Y);
            for (int turn = 0; turn < 4 && (settler.AttachedToTile != site || settler.MovesLeft == 0); turn++)
            {
                RunUntil(h, () => settler.AttachedToTile == site && settler.MovesLeft > 0 || Harness.UnitsAtRest(), 5);
                if (settler.AttachedToTile != site || settler.MovesLeft == 0)
                    EndTurn(h, settler);
            }
            if (world.PlayerCiv.SelectedUnit != settler)
                h.TapNode(settler.Node);
            City city = FoundCity(h);
            Assert.True(city.IsCoastal);
            return city;
        }

        /// <summary>Taps 建造 on the production list's row of the given caption.</summary>
        static void TapBuild(Harness h, string caption)
        {
            Match row = Regex.Match(Hud(h), Regex.Escape(Label(caption)) + " \\(([-\\d.]+), ([-\\d.]+), ([-\\d.]+), ([-\\d.]+)\\)");
            Assert.True(row.Success, caption + " is not listed");
            float y = float.Parse(row.Groups[2].Value, CultureInfo.InvariantCulture) + float.Parse(row.Groups[4].Value, CultureInfo.InvariantCulture) / 2;
            h.Game.Tap(537, y);
        }

        /// <summary>
        /// Ends the player's turn with the end-turn button (a selected unit that still has moves is
        /// put to sleep first, except keep) and runs frames until the player's next turn, answering
        /// the leaders who speak up on the way. The turn number goes up by one. eachFrame runs
        /// between the frames; the leaders are then looked for only while they hold the game, which
        /// keeps the frames quick.
        /// </summary>
        internal static void EndTurn(Harness h, UnitEntity keep = null, Action eachFrame = null)
        {
            var world = MC.Curr.World;
            int turn = world.TurnNumber;
            for (int i = 0; i < 4 && world.CurrentCivTurn == world.PlayerCiv && world.TurnNumber == turn; i++)
            {
                AnswerLeaders(h);
                var selected = world.PlayerCiv.SelectedUnit;
                if (selected != null && selected != keep && !(selected is City) && selected.MovesLeft > 0)
                    h.Game.Tap(SleepX, SleepY);
                h.Game.Tap(EndTurnX, EndTurnY);
            }
            RunUntil(h, () =>
            {
                if (eachFrame == null || !GameController.Scene.GamePlaying)
                    AnswerLeaders(h);
                eachFrame?.Invoke();
                return world.CurrentCivTurn == world.PlayerCiv && GameController.Scene.GamePlaying;
            }, 60);
            Assert.Equal(turn + 1, world.TurnNumber);
            Assert.Contains(Label("回合数：" + world.TurnNumber), Hud(h));
        }

        /// <summary>
        /// A leader met on the way opens the conversation panel and holds the game until answered:
        /// the first answer is taken until the panel closes.
        /// </summary>
        static void AnswerLeaders(Harness h)
        {
            for (int i = 0; i < 10; i++)
            {
                string hud = Hud(h);
                Match panel = Regex.Match(hud, "sprite civDiplomacySprite.png \\(([-\\d.]+), ([-\\d.]+), ([-\\d.]+), ([-\\d.]+)\\)");
                if (!panel.Success)
                    return;
                float[] p = Enumerable.Range(1, 4).Select(g => float.Parse(panel.Groups[g].Value, CultureInfo.InvariantCulture)).ToArray();
                var answers = Regex.Matches(hud, "button \\(([-\\d.]+), ([-\\d.]+), 34, 19\\)")
                    .Select(m => new { X = float.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture), Y = float.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture) })
                    .Where(b => b.X >= p[0] && b.X < p[0] + p[2] && b.Y >= p[1] && b.Y < p[1] + p[3])
                    .OrderByDescending(b => b.Y).ToList();
                Assert.NotEmpty(answers);
                h.Game.Tap(answers[0].X + 17, answers[0].Y + 9.5f);
            }
        }

        static void RunUntil(Harness h, Func<bool> done, double seconds)
        {
            Assert.True(h.RunUntil(done, seconds), "timed out");
        }

        static float TotalYield(City city)
        {
            return city.StorageResources.Cast<StorageResource>().Sum(r => r.Yield);
        }

        /// <summary>Taps the found-city button for the selected settler; the city is selected.</summary>
        static City FoundCity(Harness h)
        {
            Assert.IsType<Settler>(MC.Curr.World.PlayerCiv.SelectedUnit);
            h.Game.Tap(ImproveX, ImproveY);
            City city = MC.Curr.World.PlayerCiv.Cities.Single();
            Assert.Same(city, MC.Curr.World.PlayerCiv.SelectedUnit);
            return city;
        }

        static string Label(string text)
        {
            return "label \"" + text + "\"";
        }

        // The screen's HUD layer (design coordinates) and the map under it (world coordinates).
        static string Hud(Harness h)
        {
            string screen = h.Game.Screen();
            return screen.Substring(screen.IndexOf("layer showing (0, 0, 600, 360)"));
        }

        static string Map(Harness h)
        {
            string screen = h.Game.Screen();
            return screen.Substring(0, screen.IndexOf("layer showing (0, 0, 600, 360)"));
        }
    }
}
