/*
 * Builds a new game through the Harness and checks the generated 64x42 chunk, the civilizations'
 * spawns, the cursor and camera, map panning, the minimap, terrain touches, the grid toggle, the
 * time of day and the territory borders. Each test compares state read from MC.Curr.World with the
 * screen's text dump or with design-space points from Harness.DesignPoint, on a 600x360 screen
 * whose centre is (300, 180). The helpers at the end pick city sites, list node children, bound
 * the map's touchable area, compare points within a point and pull the minimap's view outline from
 * the dump.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using CocosSharp;
using Fenvivel.ContentLoading;
using Fenvivel.ContentLoading.Animations;
using Fenvivel.ContentRuntime.Animations;
using Fenvivel.Entities;
using Fenvivel.Entities.GameEntities;
using Fenvivel.Utils;
using Xunit;

namespace Fenvivel.Tests
{
    /// <summary>
    /// Shares the non-parallel "game" collection, because the tests read and write static game
    /// state.
    /// </summary>
    [Collection("game")]
    public class MapTests
    {
        /// <summary>
        /// Checks the generated map, the frames its terrain features use, and each civilization's
        /// starting units, spacing and selection, with the camera and minimap showing the player's
        /// start.
        /// </summary>
        [Fact]
        public void ANewGameBuildsTheMapAndSpawnsEveryCivilizationWithItsUnits()
        {
            using (var h = new Harness())
            {
                h.StartNewGame();
                World w = MC.Curr.World;

                Assert.Equal(0, w.CurrentChunk.X);
                Assert.Equal(64 * 42, w.CurrentChunk.Map.Length);
                // Index i maps to x = i % 64 and y = i / 64, so i = 130 is tile (2, 2).
                var tiles = Enumerable.Range(0, 64 * 42).Select(i => w.GetTileAt(i % 64, i / 64)).ToList();
                Assert.Contains(tiles, t => t.IsLand);
                Assert.Contains(tiles, t => t.TileType == Blocks.Coast);
                Assert.Contains(tiles, t => t.TileType == Blocks.Water);
                // The outer ring of tiles is all Bounds.
                Assert.All(tiles.Where(t => t.LocalX == 0 || t.LocalX == 63 || t.LocalY == 0 || t.LocalY == 41), t => Assert.Equal(Blocks.Bounds, t.TileType));
                Assert.Contains(tiles, t => t.TerrainFeatures.Any());
                // Jungles, oases and mountains show their own frames and hills on land one of the
                // hill frames; a silver deposit yields silver and no gold.
                var frames = XmlDeserializer.Self.XmlDeserialize<AnimationChainListSave>("Content/Animations/entitiesanimations.achx").AnimationChains
                    .ToDictionary(c => c.Name, c => Animation.FromAnimationSave(c).Frames[0].SourceRectangle);
                var features = tiles.SelectMany(t => t.TerrainFeatures).ToList();
                Assert.All(features.OfType<Jungle>(), f => Assert.Equal(frames["Jungle"], f.Sprite.TextureRectInPixels));
                Assert.All(features.OfType<Oasis>(), f => Assert.Equal(frames["Oasis"], f.Sprite.TextureRectInPixels));
                Assert.All(features.OfType<Mountain>(), f => Assert.Equal(frames["DirtBlock"], f.Sprite.TextureRectInPixels));
                var hillFrames = new[] { "GrasslandHill", "PlainsHill", "DesertHill", "TundraHill" }.Select(n => frames[n]).ToList();
                // Only hills on these four terrains are checked against the hill frames.
                Assert.All(features.OfType<Hills>().Where(f => new[] { Blocks.GrassLand, Blocks.Plains, Blocks.Desert, Blocks.Tundra }.Contains(f.AttachedToTile.TileType)),
                    f => Assert.Contains(f.Sprite.TextureRectInPixels, hillFrames));
                Assert.All(features.OfType<SilverFeature>(), f => Assert.Equal((0f, 1f), (f.Yield.Gold.Count, f.Yield.Silver.Count)));

                foreach (var civ in w.Civilizations)
                {
                    Tile spawn = civ.SpawnedTile;
                    Assert.True(civ.IsSpawned);
                    // Each civilization starts with two units, both standing on its spawn tile.
                    Assert.Equal(2, civ.Units.Count);
                    Assert.All(civ.Units, u => Assert.Equal((spawn.LocalX, spawn.LocalY), (u.LocationX, u.LocationY)));
                    var settler = civ.Units.OfType<Settler>().Single();
                    // A land spawn has an explorer. A coast spawn has the settler carried on a
                    // Cog.
                    if (spawn.IsLand)
                        Assert.Single(civ.Units.OfType<Explorer>());
                    else
                    {
                        Assert.Equal(Blocks.Coast, spawn.TileType);
                        Assert.Same(civ.Units.OfType<Cog>().Single(), settler.CarriedOn);
                    }
                    foreach (var other in w.Civilizations.Where(c => c != civ))
                        Assert.True(Math.Max(Math.Abs(other.SpawnedTile.LocalX - spawn.LocalX), Math.Abs(other.SpawnedTile.LocalY - spawn.LocalY)) >= 5);
                }

                Tile home = w.PlayerCiv.SpawnedTile;
                var selected = w.PlayerCiv.SelectedUnit;
                // The selected unit is the settler on land, or the Cog carrying it on the coast.
                Assert.IsType(home.IsLand ? typeof(Settler) : typeof(Cog), selected);
                Assert.Equal((home.LocalX, home.LocalY), (w.GameCursor.LocationX, w.GameCursor.LocationY));
                // The cursor's node has one parent, the player node that scrolls with the world.
                Assert.Same(w.PlayerNode, w.GameCursor.Node.Parent);
                Assert.DoesNotContain(w.GameCursor.Node, Children(w.Node));
                // The camera starts centred on the spawn tile.
                AssertNear(new CCPoint(300, 180), Harness.DesignPoint(home.Node));
                string screen = h.Game.Screen();
                Assert.Contains("label \"" + selected.Caption + "\"", screen);
                // The minimap cell of the spawn (minimap at (12, 10), 2 points a tile) is white: units stand there.
                Assert.Contains(string.Format("rect fill 255,255,255,255 border 0,0,0,0 ({0}, {1}, 2, 2)", 12 + 2 * home.LocalX, 10 + 2 * home.LocalY), screen);
            }
        }

        /// <summary>
        /// Checks that regenerating the chunk with the world's seed reproduces every cell outside
        /// the randomly drawn ones, and that the next seed changes at least one of those cells.
        /// </summary>
        [Fact]
        public void TheSameSeedGivesTheSameMapSaveTheGeneratorsUnseededDraws()
        {
            using (var h = new Harness())
            {
                h.StartNewGame();
                byte[] map = MC.Curr.World.CurrentChunk.Map;

                var again = new Chunk(0);
                again.GenerateChunk(MC.Curr.World.Seed, false);
                // CCRandom, which nothing seeds, decides the islands of the continent noise band
                // 226..249 and which cells of the desert bands turn to Desert.
                bool[] drawn = Enumerable.Range(0, map.Length).Select(i =>
                {
                    float n = again.GetNoise2D(i % 64, i / 64, 0.037f);
                    return n > 225 && n < 250 || map[i] == (byte)Blocks.Desert || again.Map[i] == (byte)Blocks.Desert;
                }).ToArray();
                Assert.All(Enumerable.Range(0, map.Length).Where(i => !drawn[i]), i => Assert.Equal(map[i], again.Map[i]));

                var other = new Chunk(0);
                other.GenerateChunk(MC.Curr.World.Seed + 1, false);
                // At least one comparable cell differs under the next seed, ignoring cells that
                // become Desert there.
                Assert.Contains(Enumerable.Range(0, map.Length), i => !drawn[i] && other.Map[i] != map[i] && other.Map[i] != (byte)Blocks.Desert);
            }
        }

        /// <summary>
        /// Checks that horizontal and vertical drags move the cursor against the finger, shift the
        /// world, player and particle nodes by the same offset, change the minimap view and finally
        /// bring the far Bounds edge into view.
        /// </summary>
        [Fact]
        public void DraggingTheMapScrollsTheWorldRefreshesTheTilesAndMovesTheMinimapView()
        {
            using (var h = new Harness())
            {
                h.StartNewGame();
                World w = MC.Curr.World;
                // Drag toward the farther side: the cursor (and the view) go the other way.
                bool right = w.GameCursor.LocationX < 32;
                float from = right ? 400 : 180, to = right ? 180 : 400;
                // Bounds tiles are drawn through the fog once in view; the far edge is out of view at the start.
                Tile edge = w.GetTileAt(right ? 63 : 0, w.GameCursor.LocationY);
                // The edge tile has no sprite yet, which proves that the last assert sees a sprite
                // created by scrolling.
                Assert.Null(edge.Sprite);
                string view = MinimapView(h.Game.Screen());
                float startX = w.GameCursor.Node.PositionX;

                h.Game.Drag(from, 120, to, 120);

                // The cursor goes against the finger, 1.5 times as far: 220 points give 330.
                var cursor = w.GameCursor.Node.Position;
                // The tolerance is one decimal place.
                Assert.Equal(right ? 330 : -330, cursor.X - startX, 1);
                // All three nodes are offset by the initial player position minus the cursor, so
                // the world stays under the cursor.
                var offset = new CCPoint(w.PlayerInitialPositionX - cursor.X, w.PlayerInitialPositionY - cursor.Y);
                Assert.Equal(offset, w.Node.Position);
                Assert.Equal(offset, w.PlayerNode.Position);
                Assert.Equal(offset, w.ParticleNode.Position);
                Assert.NotEqual(view, MinimapView(h.Game.Screen()));

                // A drag straight up or down pans too: the cursor goes against it, and the
                // minimap's view follows on release.
                bool up = w.GameCursor.LocationY < 21;
                float startY = w.GameCursor.Node.PositionY;
                view = MinimapView(h.Game.Screen());
                h.Game.Drag(300, up ? 250 : 100, 300, up ? 100 : 250);
                // A 150-point vertical drag moves the cursor 225 points, the same 1.5 factor.
                Assert.Equal(up ? 225 : -225, w.GameCursor.Node.PositionY - startY, 1);
                Assert.NotEqual(view, MinimapView(h.Game.Screen()));

                // Four more horizontal drags carry the view to the map edge, and the one-second
                // wait lets the tiles be refreshed.
                for (int i = 0; i < 4; i++)
                    h.Game.Drag(from, 120, to, 120);
                h.Game.Wait(1);
                Assert.NotNull(edge.Sprite);
            }
        }

        /// <summary>
        /// Checks that a minimap tap moves the cursor to the tapped tile and centres the camera on
        /// it.
        /// </summary>
        [Fact]
        public void ATapOnTheMinimapMovesTheCursorThereAndCentresTheCamera()
        {
            using (var h = new Harness())
            {
                h.StartNewGame();
                World w = MC.Curr.World;
                // The target is chosen on the other half of the map on both axes, so the move
                // cannot be zero.
                int x = w.GameCursor.LocationX < 32 ? 48 : 16, y = w.GameCursor.LocationY < 21 ? 30 : 10;

                // For tile (48, 30) the tap lands at (106, 73).
                h.Game.Tap(14 + 2 * (x - 2), 13 + 2 * y);

                Assert.Equal((x, y), (w.GameCursor.LocationX, w.GameCursor.LocationY));
                CCPoint origin = Harness.DesignPoint(w.CurrentChunk.Node);
                // Tiles are 32 points apart from the chunk's origin, so the target tile's position
                // must sit at the screen centre.
                AssertNear(new CCPoint(300, 180), new CCPoint(origin.X + x * 32, origin.Y + y * 32));
            }
        }

        /// <summary>
        /// Checks that pressing a tile shows the terrain panel with the tile's name and features,
        /// and that releasing it hides the panel.
        /// </summary>
        [Fact]
        public void TouchingATileShowsItsTerrainPanelUntilRelease()
        {
            using (var h = new Harness())
            {
                h.StartNewGame();
                World w = MC.Curr.World;
                Tile home = w.PlayerCiv.SpawnedTile;
                // After a pan toward the middle of the map, the drawn (seen) tile near the start
                // with the most features, where the map takes touches.
                if (home.LocalX < 32)
                    h.Game.Drag(300, 200, 250, 200);
                else
                    h.Game.Drag(250, 200, 300, 200);
                // Walks the 7x7 block centred on the spawn: i = 0 is (x - 3, y - 3) and i = 24 is
                // the spawn itself.
                Tile tile = Enumerable.Range(0, 49).Select(i => w.GetTileAt(home.LocalX - 3 + i % 7, home.LocalY - 3 + i / 7))
                    .Where(t => t.Sprite != null && t.TileType != Blocks.Bounds)
                    .Where(t => Touchable(Harness.DesignPoint(t.Node)))
                    .OrderByDescending(t => t.TerrainFeatures.Count()).First();
                CCPoint p = Harness.DesignPoint(tile.Node);
                var panel = w.Overlay.terrainInfoPanelSprite;

                // Touch events go straight to the game view, so the panel can be checked between
                // press and release.
                h.Game.GameView.TouchBegan(p.X, p.Y);
                Assert.True(panel.Visible);
                Assert.Same(panel, tile.TileYields.Parent);
                // Lines are joined with a backslash and n, as the dump writes newlines inside
                // labels.
                string text = string.Join("\\n", new[] { tile.Name }.Concat(tile.TerrainFeatures.Select(f => f.Caption + (f.IsImproved ? " (已升级)" : ""))));
                Assert.Contains("label \"" + text + "\"", h.Game.Screen());

                h.Game.GameView.TouchEnded(p.X, p.Y);
                Assert.False(panel.Visible);
            }
        }

        /// <summary>
        /// Checks that the grid button switches the grid and the civilization borders together,
        /// with the faint white tile outlines and the active button sprite, and that a second tap
        /// switches them back.
        /// </summary>
        [Fact]
        public void TheGridButtonTogglesTheTileGrid()
        {
            using (var h = new Harness())
            {
                h.StartNewGame();
                bool shown = MC.Curr.Options.ShowGrid;
                for (int i = 0; i < 2; i++)
                {
                    // (164, 80) is the grid button. The loop runs twice, so the options end as
                    // they began.
                    h.Game.Tap(164, 80);
                    shown = !shown;
                    string screen = h.Game.Screen();
                    Assert.Equal(shown, MC.Curr.Options.ShowGrid);
                    Assert.Equal(shown, MC.Curr.Options.ShowCivBorders);
                    Assert.Equal(shown, screen.Contains("border 255,255,255,20"));
                    Assert.Equal(shown, screen.Contains("sprite toggleGridButtonActive.png"));
                }
            }
        }

        /// <summary>
        /// Checks that a paused game keeps the hour set on the world, while playing frames put it
        /// back to noon and set the sky colour and the sun light value.
        /// </summary>
        [Fact]
        public void EachPlayingFrameKeepsNoonAndLightsTheWorldFromTheSky()
        {
            using (var h = new Harness())
            {
                h.StartNewGame();
                World w = MC.Curr.World;
                // The sky's node is the only child of the background layer.
                Assert.Equal(1, w.BackgroundLayer.Children.Count);
                Assert.Same(w.Sky.Node, w.BackgroundLayer.Children[0]);

                h.Game.Pause();
                // While paused the frames leave this hour alone, as the next assert checks.
                w.TimeHour = 20;
                h.Game.Wait(1.1f);
                Assert.Equal(20, w.TimeHour);

                h.Game.Resume();
                h.Game.Wait(1.1f);
                Assert.Equal(12, w.TimeHour);
                Assert.Equal(new CCColor3B(204, 248, 255), w.Sky.SkyColor);
                // The luminance of the white noon sun, 254.99..., kept as a byte (a new world starts at 255).
                Assert.Equal(254, w.SunLightValue);
            }
        }

        /// <summary>
        /// Checks that when a city claims one more tile, the border sprites are redrawn: the tile
        /// between them gets a new sprite, the claimed tile gets one, and every owned tile has
        /// exactly one sprite in the chunk's border node.
        /// </summary>
        [Fact]
        public void WhenACitysTerritoryGrowsItsBordersAreDrawnAgainWithOneSpriteATile()
        {
            using (var h = new Harness())
            {
                h.StartNewGame();
                World w = MC.Curr.World;
                // The site also needs the tile two to its east still unowned, so that tile can be
                // claimed later.
                Tile site = Enumerable.Range(0, 64 * 42).Select(i => w.GetTileAt(i % 64, i / 64))
                    .First(t => Site(w, t) && w.GetTileAt(t.LocalX + 2, t.LocalY).CivilizationOwner == null);
                var settler = new Settler();
                w.PlayerCiv.AddUnit(settler, site);
                w.GameCursor.SetLoc(site.LocalX, site.LocalY);
                GameController.Scene.CenterCameraAroundCursor();
                // The cursor is on the site, and the site shows where the cursor does, less the
                // world's scroll offset, which the next frame catches up with.
                CCNode cursor = w.GameCursor.Node;
                CCPoint at = Harness.DesignPoint(cursor);
                float zoom = (cursor.Camera.CenterInWorldspace.Z - cursor.Camera.TargetInWorldspace.Z) / 400;
                // The tap is corrected by the difference between the cursor's position and its
                // world-space position, divided by the zoom, so it lands on the site before the
                // next frame scrolls the world.
                h.Game.Tap(at.X + (cursor.PositionX - cursor.PositionWorldspace.X) / zoom, at.Y + (cursor.PositionY - cursor.PositionWorldspace.Y) / zoom);
                Assert.Same(settler, w.PlayerCiv.SelectedUnit);
                h.Game.Tap(498, 31);
                City city = Assert.IsType<City>(w.PlayerCiv.SelectedUnit);
                Tile edge = w.GetTileAt(site.LocalX + 1, site.LocalY);
                // Borders are drawn over later frames, so they are polled for up to 5 wall-clock
                // seconds.
                Assert.True(h.RunUntil(() => edge.BorderSprite != null, 5));
                CCSprite before = edge.BorderSprite;

                // The territory takes the next tile, as the city's culture does: the border of
                // the tile between moves out.
                Tile next = w.GetTileAt(site.LocalX + 2, site.LocalY);
                // ClaimTile reports success, which the test needs before waiting on the redraw.
                Assert.True(next.ClaimTile(w.PlayerCiv, city));
                Assert.True(h.RunUntil(() => edge.BorderSprite != before && next.BorderSprite != null, 5));

                var owned = Enumerable.Range(0, 64 * 42).Select(i => w.GetTileAt(i % 64, i / 64)).Where(t => t.CivilizationOwner == w.PlayerCiv).ToList();
                // The 3x3 territory of 9 tiles plus the one claimed tile gives 10.
                Assert.Equal(10, owned.Count);
                var sprites = Children(w.CurrentChunk.CivBorders);
                Assert.Equal(10, sprites.Count);
                Assert.All(owned, t => Assert.Contains(t.BorderSprite, sprites));
            }
        }

        // A city may stand on the tile, and its 3x3 territory is free land far from the other
        // civilizations' units (whose first contact would hold the game).
        static bool Site(World w, Tile t)
        {
            // Keeps x within 2..61 and y within 2..39, so the surrounding ring avoids the Bounds
            // edge and x + 2 stays on the map.
            if (t == null || t.LocalX < 2 || t.LocalX > 61 || t.LocalY < 2 || t.LocalY > 39 || !t.CanFoundCity)
                return false;
            var foreign = w.Civilizations.Where(c => c != w.PlayerCiv).SelectMany(c => c.Units);
            // A foreign unit within 7 tiles on both axes rules out the site.
            return !foreign.Any(u => Math.Abs(u.LocationX - t.LocalX) < 8 && Math.Abs(u.LocationY - t.LocalY) < 8)
                && w.GetSurroundingTilesDiagonal(t.LocalX, t.LocalY, 1, true, false).All(n => n.IsLand && n.IsPassable && !n.HasMountain
                    && n.CivilizationOwner == null && !n.Entities.Any(e => e is UnitEntity));
        }

        static System.Collections.Generic.List<CCNode> Children(CCNode node)
        {
            // A node without children gives an empty list instead of failing on null.
            return Enumerable.Range(0, node.Children == null ? 0 : node.Children.Count).Select(i => node.Children[i]).ToList();
        }

        // Clear of the HUD panels, where TouchScreenInput.CanClick lets touches reach the map.
        static bool Touchable(CCPoint p)
        {
            // A design point between x 180 and 400 and y 90 and 320.
            return p.X > 180 && p.X < 400 && p.Y > 90 && p.Y < 320;
        }

        static void AssertNear(CCPoint expected, CCPoint actual)
        {
            // Both coordinates must be within one point, and the message shows both points on
            // failure.
            Assert.True(Math.Abs(expected.X - actual.X) < 1 && Math.Abs(expected.Y - actual.Y) < 1, "expected " + expected + ", got " + actual);
        }

        // The minimap's view rectangle: the white outline PlayerUI draws over the minimap.
        static string MinimapView(string screen)
        {
            // The only rect with a clear fill and a solid white border, so the whole match is the
            // view rectangle. It is empty when the outline is not in the dump.
            return Regex.Match(screen, @"rect fill 0,0,0,0 border 255,255,255,255 \(.*\)").Value;
        }
    }
}
