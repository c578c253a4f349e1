/*
 * Checks world saves: the autosave time and the .bak copy, Continue after a restart, a save made
 * during an AI's turn, falling back to the backup when a save is damaged, the menu when nothing
 * loads, and SaveObject's surrogates. PlayedGame plays one game for a few turns and caches its
 * save bytes and a text description, and several cases reuse that pair as a fixture by writing the
 * bytes into a new harness's documents folder. Describe and Kinds turn a World into a string, so a
 * loaded world can be compared with the one that was saved. Files are awaited with WaitForSave and
 * read under MC.LockObj, because the game writes them on the thread pool while holding that lock.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using CocosSharp;
using Fenvivel.Entities;
using Fenvivel.Entities.GameEntities;
using Fenvivel.Utils;
using Xunit;

namespace Fenvivel.Tests
{
    [Collection("game")]
    public class SaveTests
    {
        [Fact]
        public void AutosaveWritesTheWorldAt18SecondsAndALaterSaveKeepsThePreviousAsBak()
        {
            using (var h = new Harness())
            {
                h.StartNewGame();
                string save = Path.Combine(h.Documents, "world1.sav");
                // At 15 s of play there is no save yet. Three more seconds pass the 18 s mark, and
                // the autosave must appear.
                h.Game.Wait(15);
                Assert.False(File.Exists(save));

                h.Game.Wait(3);
                WaitForSave(save);
                // Reading under the lock keeps a background save from rewriting the file in the
                // middle of the load.
                lock (MC.LockObj)
                {
                    var saved = Assert.IsType<World>(GameController.LoadObject("world1.sav"));
                    // Kinds compares only the turn number, civilization names and unit types, so
                    // it still matches after units move between the save and the check.
                    Assert.Equal(Kinds(MC.Curr.World), Kinds(saved));
                }

                // Back saves again. Because world1.sav already exists, the earlier file must
                // survive as world1.sav.bak, and both must match the current world by Kinds.
                h.Game.Back();
                WaitForSave(save + ".bak");
                lock (MC.LockObj)
                {
                    Assert.Equal(Kinds(MC.Curr.World), Kinds((World)GameController.LoadObject("world1.sav")));
                    Assert.Equal(Kinds(MC.Curr.World), Kinds((World)GameController.LoadObject("world1.sav.bak")));
                }
            }
        }

        [Fact]
        public void ContinueAfterARestartLoadsTheSavedGameAndPlayGoesOn()
        {
            var (bytes, before) = PlayedGame();
            // The fixture bytes are in place before the game starts, so 继续 loads them instead of
            // resuming a world held in memory.
            using (var h = new Harness(documents => File.WriteAllBytes(Path.Combine(documents, "world1.sav"), bytes)))
            {
                var old = MC.Curr.World;
                // The log length before loading, so only what the load itself logs is compared.
                int mark = h.Log.Length;
                h.Game.Tap(300, 170);
                h.Game.Wait(1);

                var w = MC.Curr.World;
                // A different World object shows the game was read from disk.
                Assert.NotSame(old, w);
                Assert.Equal(before, Describe(w));
                // The loaded civilizations run their activity as new ones do, with nothing logged.
                Assert.Equal("", h.Log.Substring(mark));
                // The minimap, view box included, is as drawn from the restored cursor and camera.
                string shown = h.Game.Screen();
                // Redrawing the minimap by hand must leave the dump unchanged.
                w.PlayerUI.UpdateMiniMap(w.CurrentChunk);
                Assert.Equal(shown, h.Game.Screen());
                Assert.Contains("label \"回合数：" + w.TurnNumber + "\"", h.Game.Screen());
                // Reload hung the units' and cities' new nodes in the scene again.
                Assert.All(w.Civilizations.SelectMany(c => c.Units), u => Assert.True(InScene(u.Node)));

                // Play goes on: the saved turn ends and the next civilization's begins.
                var from = w.CurrentCivTurn;
                // The end-turn button. Up to 60 rounds of half a second of frames plus a 50 ms
                // sleep, about 30 s of game time, give the turn time to pass to the next
                // civilization.
                h.Game.Tap(374, 33);
                for (int i = 0; i < 60 && w.CurrentCivTurn == from; i++)
                {
                    h.Game.Wait(0.5f);
                    Thread.Sleep(50);
                }
                Assert.NotSame(from, w.CurrentCivTurn);
            }
        }

        [Fact]
        public void ASaveMadeDuringAnAIsTurnContinuesThatTurnToThePlayersNext()
        {
            byte[] bytes;
            using (var h = new Harness())
            {
                h.StartNewGame();
                var w = MC.Curr.World;
                // Two taps at the skip button and one at end turn hand play to an AI civilization,
                // and Back then saves in the middle of that AI's turn.
                h.Game.Tap(531, 31);
                h.Game.Tap(531, 31);
                h.Game.Tap(374, 33);
                Assert.NotSame(w.PlayerCiv, w.CurrentCivTurn);
                h.Game.Back();
                string save = Path.Combine(h.Documents, "world1.sav");
                WaitForSave(save);
                lock (MC.LockObj)
                    bytes = File.ReadAllBytes(save);
            }
            using (var h = new Harness(documents => File.WriteAllBytes(Path.Combine(documents, "world1.sav"), bytes)))
            {
                h.Game.Tap(300, 170);
                var w = MC.Curr.World;
                Assert.NotSame(w.PlayerCiv, w.CurrentCivTurn);
                // The restored AI turn still belongs to round 0. After CityTurnTests.EndTurn the
                // round number must be 1, so the AI's turn finished from the frames.
                Assert.Equal(0, w.TurnNumber);
                // No delayed pass of the AI survives the restart: its turn goes on from the frames.
                CityTurnTests.EndTurn(h);
                Assert.Equal(1, w.TurnNumber);
            }
        }

        [Fact]
        public void ADamagedSaveIsReplacedByItsBackupWhichLoads()
        {
            var (bytes, before) = PlayedGame();
            string save = null;
            using (var h = new Harness(documents =>
            {
                save = Path.Combine(documents, "world1.sav");
                // The first half of the bytes makes a truncated save that cannot be read. The full
                // bytes in the .bak must be loaded and then copied over world1.sav, as the last
                // assert checks.
                File.WriteAllBytes(save, bytes.Take(bytes.Length / 2).ToArray());
                File.WriteAllBytes(save + ".bak", bytes);
            }))
            {
                var old = MC.Curr.World;
                h.Game.Tap(300, 170);
                h.Game.Wait(1);

                Assert.NotSame(old, MC.Curr.World);
                Assert.Equal(before, Describe(MC.Curr.World));
                Assert.Equal(bytes, File.ReadAllBytes(save));
            }
        }

        [Fact]
        public void AnUnreadableSaveWithNoBackupBringsBackTheMenuFromWhichANewGameStarts()
        {
            // Plain text is not a serialized world and there is no .bak, so Continue must fall
            // back to the menu with the loading screen hidden.
            using (var h = new Harness(documents => File.WriteAllText(Path.Combine(documents, "world1.sav"), "not a save")))
            {
                h.Game.Tap(300, 170);
                h.Game.Wait(1);
                Assert.False(GameController.Scene.GamePlaying);
                Assert.False(GameController.Scene.Loading.Visible);
                Assert.Contains("label \"开始新游戏\"", h.Game.Screen());

                // 开始新游戏 sits below 继续 now, then the first leader head and 开始.
                h.Game.Tap(300, 130);
                // 168 is the first leader head, so this game starts as the first civilization.
                h.Game.Tap(168, 198);
                h.Game.Tap(405, 58);
                h.Game.Wait(1);
                Assert.True(GameController.Scene.GamePlaying);
                Assert.Contains("label \"回合数：0\"", h.Game.Screen());
            }
        }

        /// <summary>
        /// A serializable holder for values SaveObject must write through its surrogates: a cocos
        /// node, a Type, and a Type left null.
        /// </summary>
        [Serializable]
        public class Kept
        {
            public CCNode Node = new CCNode();
            public Type Needs = typeof(Harbor);
            public Type None;
        }

        [Fact]
        public void LoadObjectReadsANodeAndTypesThatSaveObjectWroteThroughItsSurrogates()
        {
            using (var h = new Harness())
            {
                // SaveObject also writes on the thread pool, so the file is awaited before
                // loading.
                GameController.SaveObject(new Kept(), "kept.sav");
                WaitForSave(Path.Combine(h.Documents, "kept.sav"));
                lock (MC.LockObj)
                {
                    var kept = Assert.IsType<Kept>(GameController.LoadObject("kept.sav"));
                    Assert.NotNull(kept.Node);
                    Assert.Equal(typeof(Harbor), kept.Needs);
                    // The null Type must come back as null, not as some default type.
                    Assert.Null(kept.None);
                }
            }
        }

        /// <summary>
        /// The cache for PlayedGame. Its byte array stays null until the first call fills it, so
        /// the game is played once per test process and later calls reuse the pair.
        /// </summary>
        static (byte[], string) playedGame;

        /// <summary>
        /// A game played for a few turns, until there are cities, and left with Back: the save it
        /// wrote, and the world as it was then.
        /// </summary>
        static (byte[], string) PlayedGame()
        {
            if (playedGame.Item1 != null)
                return playedGame;
            using (var h = new Harness())
            {
                h.StartNewGame();
                var w = MC.Curr.World;
                // The AI's settlers found their cities in the first turns, and their cities make
                // progress on what they produce.
                Func<City, bool> inProgress = x => Produced(x).Any(r => r.CurrentlyProduced > 0);
                // Ends up to eight turns and stops as soon as any city has put production into its
                // item. The assert after the loop fails if eight turns were not enough.
                for (int i = 0; i < 8 && !w.Civilizations.Any(c => c.Cities.Any(inProgress)); i++)
                    CityTurnTests.EndTurn(h);
                Assert.Contains(w.Civilizations, c => c.Cities.Any(inProgress));

                h.Game.Back();
                string save = Path.Combine(h.Documents, "world1.sav");
                // Back wrote the save that becomes the fixture's bytes.
                WaitForSave(save);
                // Described only now: reading the locations must not help the save.
                lock (MC.LockObj)
                    playedGame = (File.ReadAllBytes(save), Describe(w));
            }
            return playedGame;
        }

        // The game writes its saves on the thread pool, each under MC.LockObj, and makes the file
        // (and the .bak) only once it holds the lock.
        static void WaitForSave(string path)
        {
            // Up to 1200 polls 50 ms apart, about 60 s. The file appears only once the writer
            // holds the lock, so taking the lock here waits until that write has finished before
            // the final check.
            for (int i = 0; i < 1200 && !File.Exists(path); i++)
                Thread.Sleep(50);
            lock (MC.LockObj)
                Assert.True(File.Exists(path));
        }

        static string Kinds(World w)
        {
            // Gives the turn number, then each civilization's name and the class names of its
            // units, for example "0 " followed by Name:Settler,Explorer groups joined by ";".
            return w.TurnNumber + " " + string.Join(";", w.Civilizations.Select(c => c.Name + ":" + string.Join(",", c.Units.Select(u => u.GetType().Name))));
        }

        static string Describe(World w)
        {
            // Turn, player, cursor, and each market resource's count and price. For every
            // civilization it adds units with position and HP, cities with population, item and
            // progress, the stored counts and the fog digits, so a loaded world must match the
            // saved one in detail.
            var s = new StringBuilder("turn " + w.TurnNumber + ", player " + w.PlayerCiv.Name
                + ", cursor " + w.GameCursor.LocationX + "," + w.GameCursor.LocationY + ", market "
                + string.Join(",", w.TradeMarket.StorageResources.Cast<StorageResource>().Select(r => r.Count + "/" + r.MarketPrice)));
            foreach (var c in w.Civilizations)
                s.Append("\n" + c.Name + " " + c.PlayerType
                    + " units " + string.Join(",", c.Units.Select(u => u.GetType().Name + "@" + u.LocationX + "," + u.LocationY + " hp" + u.HP))
                    + " cities " + string.Join(",", c.Cities.Select(x => x.Caption + " pop" + x.Population + " making "
                        + x.CurrentlyProducing?.GetType().Name + " " + string.Join("/", Produced(x).Select(r => r.CurrentlyProduced + "\\" + r.RequiredProduction))))
                    + " store " + string.Join(",", c.StorageResources.Cast<StorageResource>().Select(r => r.Count))
                    + " fog " + string.Concat(c.FogOfWar.Cast<int>()));
            return s.ToString();
        }

        // What the city has produced so far towards its current item, kind by kind.
        static StorageResource[] Produced(City city)
        {
            // A city producing nothing gives an empty array. Otherwise the eight kinds come in a
            // fixed order, so two descriptions line up entry by entry.
            var y = city.CurrentlyProducing?.RequiredProduction;
            return y == null ? new StorageResource[0] : new StorageResource[] { y.Timber, y.Stone, y.Food, y.Gold, y.Iron, y.Tools, y.Silver, y.Horse };
        }

        static bool InScene(CCNode node)
        {
            // Climbs parents until it reaches the scene. Reaching null means the node hangs in no
            // tree below the scene.
            while (node != null && node != GameController.Scene)
                node = node.Parent;
            return node != null;
        }
    }
}
