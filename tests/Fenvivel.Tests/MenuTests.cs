/*
 * Drives the main menu through a Harness by tapping design points, then checks the text dump of
 * the screen, the audio and log output, and the shared game state in GameController.Scene and
 * MC.Curr. The cases are: choosing a leader and starting a game, options that outlast a restart
 * through options.cfg, the scrolling credits, Back with Continue, and pausing and resuming the
 * game loop. Saves and the options file are written off the frame thread, so the tests poll for
 * files with WaitUntil instead of checking at once. The "game" collection stops these tests from
 * running alongside the other classes that share the static state.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Fenvivel.Shared.Entities.GameEntities;
using Fenvivel.Utils;
using Xunit;

namespace Fenvivel.Tests
{
    [Collection("game")]
    public class MenuTests
    {
        [Fact]
        public void NewGameWithTheThirdLeaderMakesItThePlayersCivilization()
        {
            using (var h = new Harness())
            {
                // Opens the new-game screen. The six leader heads and the back and start labels
                // checked next show that the tap landed on that menu entry.
                h.Game.Tap(300, 160);
                string screen = h.Game.Screen();
                foreach (string head in new[] { "Roman", "Franks", "Polish", "German", "Russian", "English" })
                    Assert.Contains("sprite " + head + "LeaderHead.png", screen);
                Assert.Contains("label \"选择返回\"", screen);
                Assert.Contains("label \"返回\"", screen);
                Assert.Contains("label \"开始\"", screen);

                // Leader heads are 54 points apart, starting at x = 168, so 168 + 54 * 2 = 276 is
                // the third head, index 2. Choosing it should make that civilization the only
                // Player and leave all the others AI.
                h.Game.Tap(168 + 54 * 2, 198);
                var civs = GameController.Scene.Civilizations;
                screen = h.Game.Screen();
                Assert.Contains("label \"" + civs[2].LeaderName + " " + civs[2].Name + "\"", screen);
                // Only the chosen head is framed.
                Assert.Single(Regex.Matches(screen, "border 255,110,0,100"));
                // The frame's position starts at x 252, just left of the tapped x of 276. This
                // checks that the frame surrounds the chosen head and not the first one.
                Assert.Contains("border 255,110,0,100 (252, 176,", screen);
                Assert.Equal(new[] { PlayerType.AI, PlayerType.AI, PlayerType.Player, PlayerType.AI, PlayerType.AI, PlayerType.AI }, civs.Select(c => c.PlayerType));

                // Back goes to the title screen, where 手谈 shows. The choice stays in
                // Civilizations, and the game started below uses it.
                h.Game.Tap(205, 58);
                Assert.Contains("label \"手谈\"", h.Game.Screen());

                h.Game.Tap(300, 160);
                // Reopens the leader screen and taps 开始. One second of frames lets the world be
                // built before the turn label and the overlay sprite are checked.
                h.Game.Tap(405, 58);
                h.Game.Wait(1);
                screen = h.Game.Screen();
                Assert.Contains("label \"回合数：0\"", screen);
                Assert.Contains("sprite overlay.png", screen);
                var world = MC.Curr.World;
                // The world uses the same civilization object that the menu chose, and that
                // civilization takes the first turn.
                Assert.Same(GameController.Scene.Civilizations[2], world.PlayerCiv);
                Assert.IsType<PolishCivilization>(world.PlayerCiv);
                Assert.Same(world.PlayerCiv, world.CurrentCivTurn);
                Assert.Single(world.Civilizations, c => c.PlayerType == PlayerType.Player);
                Assert.True(GameController.Scene.GamePlaying);
            }
        }

        [Fact]
        public void StartWithoutChoosingGivesTheFirstCivilization()
        {
            using (var h = new Harness())
            {
                // No head is tapped before starting, so index 0 becomes the player.
                h.StartNewGame();
                Assert.Same(GameController.Scene.Civilizations[0], MC.Curr.World.PlayerCiv);
                Assert.Equal(PlayerType.Player, MC.Curr.World.PlayerCiv.PlayerType);
            }
        }

        [Fact]
        public void OptionsToggleSoundAndMusicAndASecondStartKeepsThem()
        {
            // Set inside the first harness. The second harness's setup delegate copies this file
            // into its fresh documents folder, and the asserts that follow show the copied options
            // are already in effect when it starts.
            string saved;
            using (var h = new Harness())
            {
                // Opens the options screen.
                h.Game.Tap(300, 110);
                // One tap on the sound toggle turns effects off. Three taps on the music toggle
                // turn music off, on and off again, which gives the stop, play, stop order checked
                // below.
                h.Game.Tap(222, 148);
                h.Game.Tap(402, 148);
                h.Game.Tap(402, 148);
                h.Game.Tap(402, 148);
                Assert.False(MC.Curr.Options.SoundEffects);
                Assert.False(MC.Curr.Options.Music);
                string screen = h.Game.Screen();
                Assert.Contains("label \"声音关闭\"", screen);
                Assert.Contains("label \"音乐关闭\"", screen);
                // Only the output after the first music start is searched, so the matched sequence
                // comes from the toggles. If that play line were missing, IndexOf returns -1 and
                // the search covers the whole output.
                string music = h.Output.Substring(h.Output.IndexOf("audio: play music Music/sb_jade.mp3") + 1);
                Assert.Matches(new Regex("stop music Music/sb_jade.mp3.*play music Music/sb_jade.mp3.*stop music Music/sb_jade.mp3", RegexOptions.Singleline), music);

                // Leaves options for the menu. The file is awaited only after this tap, and it
                // must be non-empty so that a file still being written does not count.
                h.Game.Tap(312, 76);
                Assert.Contains("label \"设置\"", h.Game.Screen());
                saved = Path.Combine(h.Documents, "options.cfg");
                WaitUntil(() => File.Exists(saved) && new FileInfo(saved).Length > 0);
            }

            // A fresh game whose documents folder already holds the options saved above.
            using (var h = new Harness(documents => File.Copy(saved, Path.Combine(documents, "options.cfg"))))
            {
                Assert.False(MC.Curr.Options.SoundEffects);
                Assert.False(MC.Curr.Options.Music);
                // Music is off in the loaded options, so the menu never starts its track.
                Assert.DoesNotContain("play music", h.Output);
                h.Game.Tap(300, 110);
                string screen = h.Game.Screen();
                Assert.Contains("label \"声音关闭\"", screen);
                Assert.Contains("label \"音乐关闭\"", screen);
            }
        }

        [Fact]
        public void CreditsScrollAndATouchReturnsToTheMenu()
        {
            using (var h = new Harness())
            {
                // Opens the credits.
                h.Game.Tap(300, 55);
                Assert.Contains("label \"Jordan Reyes\"", h.Game.Screen());
                // AuthorY reads the credits label's y from the dump. After four seconds of frames
                // it must have moved more than 10 points, which shows the credits scroll.
                float top = AuthorY(h);
                h.Game.Wait(4);
                Assert.True(AuthorY(h) > top + 10);

                // Any touch leaves the credits, here one far from the menu entries.
                h.Game.Tap(100, 300);
                string screen = h.Game.Screen();
                Assert.DoesNotContain("作者为", screen);
                Assert.Contains("label \"开始新游戏\"", screen);

                // Shown again, the credits start from the top, once.
                h.Game.Tap(300, 55);
                screen = h.Game.Screen();
                // A single 作者为 label shows the credits were not added a second time. The same y as
                // the first reading shows the scroll was reset.
                Assert.Single(Regex.Matches(screen, "label \"作者为\""));
                Assert.Equal(top, AuthorY(h));
            }
        }

        [Fact]
        public void BackSavesAndShowsContinueWhichResumesTheSameGame()
        {
            using (var h = new Harness())
            {
                h.StartNewGame(1);
                var world = MC.Curr.World;
                int turn = world.TurnNumber;
                // Copied into a list now, so the later comparison is against the units as they
                // were at this point, not against a live collection.
                var units = world.PlayerCiv.Units.ToList();

                // Back stops play, offers 继续 and saves world1.sav. The save runs off the frame
                // thread, so the file is polled for.
                h.Game.Back();
                Assert.False(GameController.Scene.GamePlaying);
                Assert.Contains("label \"继续\"", h.Game.Screen());
                Assert.DoesNotContain("sprite overlay.png", h.Game.Screen());
                WaitUntil(() => File.Exists(Path.Combine(h.Documents, "world1.sav")));

                // 继续 resumes the game. Assert.Same below shows the world kept in memory is reused,
                // not read back from the file.
                h.Game.Tap(300, 170);
                h.Game.Wait(1);
                Assert.True(GameController.Scene.GamePlaying);
                Assert.Contains("sprite overlay.png", h.Game.Screen());
                Assert.Same(world, MC.Curr.World);
                Assert.Equal(turn, MC.Curr.World.TurnNumber);
                Assert.Equal(units, MC.Curr.World.PlayerCiv.Units);
            }
        }

        [Fact]
        public void PauseStopsTheLoopAndTheMusicAndResumeStartsThem()
        {
            using (var h = new Harness())
            {
                h.StartNewGame();
                string save = Path.Combine(h.Documents, "world1.sav");

                // Pausing must stop the scene and pause the music. The 20 seconds of frames that
                // follow would change the track and trigger the autosave if the loop were still
                // running.
                h.Game.Pause();
                Assert.False(GameController.Scene.GamePlaying);
                Assert.StartsWith("audio: pause music ", LastAudioLine(h));
                // A running loop would put on the next track after 15 s without music.
                h.Game.Wait(20);
                Assert.StartsWith("audio: pause music ", LastAudioLine(h));
                // Twenty seconds is past the 18 s autosave, so a missing file shows the loop stood
                // still while paused.
                Assert.False(File.Exists(save));

                h.Game.Resume();
                Assert.True(GameController.Scene.GamePlaying);
                Assert.StartsWith("audio: resume music ", LastAudioLine(h));
                // The loop runs again: the autosave comes once the play time passes 18 s.
                h.Game.Wait(20);
                WaitUntil(() => File.Exists(save));
            }
        }

        /// <summary>
        /// TrimEnd drops the final newline so the split leaves no empty last line. Last throws when
        /// no line starts with "audio: ", which fails the test.
        /// </summary>
        static string LastAudioLine(Harness h)
        {
            return h.Output.TrimEnd().Split('\n').Last(line => line.StartsWith("audio: "));
        }

        static float AuthorY(Harness h)
        {
            // The pattern takes the second number inside the label's brackets, its y. The
            // invariant culture parses a decimal point the same way on any machine.
            var m = Regex.Match(h.Game.Screen(), "label \"Jordan Reyes\" \\([^,]+, ([^,]+),");
            return float.Parse(m.Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture);
        }

        // Saves are written on the thread pool.
        static void WaitUntil(Func<bool> done)
        {
            // Up to 600 polls 50 ms apart, about 30 s. The final assert calls done once more, so a
            // timeout fails with the condition still false.
            for (int i = 0; i < 600 && !done(); i++)
                Thread.Sleep(50);
            Assert.True(done());
        }
    }
}
