/*
 * Xunit tests that drive the game through a Harness with taps at design points and waits in
 * seconds, then check the "audio:" lines in its Output and the ad objects on the activity. They
 * cover the new game's playlist, the music and sound switches on the options panel, HUD and combat
 * sounds, and the interstitial. Most tests save Output's length as a mark before an action and
 * search only the text after it, so the boot's menu music and earlier effects cannot satisfy an
 * assertion.
 */
using System.Linq;
using System.Reflection;
using Android.Gms.Ads;
using CocosSharp;
using Fenvivel.Entities;
using Fenvivel.Entities.GameEntities;
using Fenvivel.Utils;
using Xunit;

namespace Fenvivel.Tests
{
    /// <summary>
    /// Sharing the "game" collection makes xUnit run these tests one at a time with the other
    /// classes in it, which matters because they all read static state such as MC.Curr,
    /// GameController.Scene and CCAudioEngine.SharedEngine.
    /// </summary>
    [Collection("game")]
    public class AudioAdsTests
    {
        // The options panel's music and sound buttons and its back button (design points).
        static void TapOptionsMusic(Harness h) => h.Game.Tap(400, 148);
        static void TapOptionsSound(Harness h) => h.Game.Tap(220, 148);
        static void TapOptionsBack(Harness h) => h.Game.Tap(310, 76);

        [Fact]
        public void ANewGamePlaysItsPlaylistAndMovesOnWhenTheMusicStops()
        {
            using (var h = new Harness())
            {
                h.StartNewGame();
                // The new game's first track starts looping as soon as the game begins.
                Assert.Contains("audio: play music Music/sb_legendofkvothe_peace.mp3 loop", h.Output);

                // The track stops, as when it ends: the world waits 15 s of play, then starts a track of its list.
                CCAudioEngine.SharedEngine.StopBackgroundMusic();
                int mark = h.Output.Length;
                // Waiting 14 seconds and then 2 more brackets the 15-second wait: there is no
                // track by 14 s, and there is one by 16 s.
                h.Game.Wait(14);
                Assert.DoesNotContain("play music", h.Output.Substring(mark));
                h.Game.Wait(2);
                // Either track of the two-track list may follow, so the pattern accepts both.
                Assert.Matches(@"audio: play music Music/(sb_legendofkvothe_peace|sb_lightindarkplaces)\.mp3 loop", h.Output.Substring(mark));
            }
        }

        [Fact]
        public void WithMusicOffNoTrackPlaysInAGame()
        {
            using (var h = new Harness())
            {
                // Opens the options panel from the main menu; the single music tap that follows
                // turns music off before the game starts.
                h.Game.Tap(300, 110);
                TapOptionsMusic(h);
                TapOptionsBack(h);
                int mark = h.Output.Length;
                h.StartNewGame();
                // Sixteen seconds outlasts the 15-second wait seen in the first test, so a
                // playlist track would have started by now if music were on.
                h.Game.Wait(16);
                Assert.DoesNotContain("play music", h.Output.Substring(mark));
            }
        }

        [Fact]
        public void HudButtonsClickAndAnAttackSoundsItsBlowsByDistance()
        {
            using (var h = new Harness())
            {
                h.StartNewGame();
                int mark = h.Output.Length;
                // A HUD button tap must log exactly one click effect and nothing else.
                h.Game.Tap(550, 314);
                // Removing "\r" lets the exact comparison hold whatever line ending the log
                // writes.
                Assert.Equal("audio: effect Sounds/click1.wav\n", h.Output.Substring(mark).Replace("\r", ""));

                // An enemy beside the selected unit, at war: a tap on its tile attacks it.
                var w = MC.Curr.World;
                var player = w.PlayerCiv;
                var ai = w.Civilizations.First(c => c != player);
                var unit = player.SelectedUnit;
                // The enemy needs a free, passable land tile next to the selected unit, one that
                // holds no other unit.
                Tile next = w.GetSurroundingTiles(unit.LocationX, unit.LocationY).First(t => t.IsLand && t.IsPassable && !t.Entities.Any(e => e is UnitEntity));
                ai.AddUnit(new Explorer(), next);
                player.AddDiplomaticRelation(ai);
                ai.AddDiplomaticRelation(player);
                player.DeclareWarOn(ai, true);
                // The distance is taken before the tap, from the attacker's node to the cursor's
                // center.
                float distance = CCPoint.Distance(unit.Node.Position, w.GameCursor.Center);
                mark = h.Output.Length;
                // The selected unit sits at design point (300, 180), and each tile is 32 points; a
                // tile one to the right and one up is tapped at (332, 148).
                h.Game.Tap(300 + (next.LocalX - unit.LocationX) * 32, 180 + (next.LocalY - unit.LocationY) * 32);
                // The attack logs a hit followed by two punches, in that order.
                Assert.Equal("audio: effect Sounds/Soundmaker - new_hits_4.wav\n" +
                             "audio: effect Sounds/134934__ztrees1__punch.wav\n" +
                             "audio: effect Sounds/134934__ztrees1__punch.wav\n", h.Output.Substring(mark).Replace("\r", ""));
                // The counter blow, on the attacker, is heard at its distance from the cursor.
                Assert.True(distance > 0);
                // The last effect leaves the shared volume at 1 - distance / 400, checked to four
                // decimals; for example, a distance of 100 gives 0.75.
                Assert.Equal(1 - distance / 400, CCAudioEngine.SharedEngine.EffectsVolume, 4);
            }
        }

        [Fact]
        public void WithSoundEffectsOffNothingPlays()
        {
            using (var h = new Harness())
            {
                h.Game.Tap(300, 110);
                int mark = h.Output.Length;
                // The first tap turns effects off, so even its own feedback sound is not heard.
                TapOptionsSound(h);
                Assert.DoesNotContain("audio: effect", h.Output.Substring(mark));
                TapOptionsSound(h);
                // The second tap turns effects back on and plays the pop as feedback.
                Assert.Equal("audio: effect Sounds/mypop.wav\n", h.Output.Substring(mark).Replace("\r", ""));
                // A third tap turns effects off again before the game starts, so the HUD click
                // that follows is silent.
                TapOptionsSound(h);
                TapOptionsBack(h);
                h.StartNewGame();
                mark = h.Output.Length;
                h.Game.Tap(550, 314);
                Assert.DoesNotContain("audio: effect", h.Output.Substring(mark));
            }
        }

        [Fact]
        public void TheInterstitialIsRequestedAndTheGameNeverWaitsOnIt()
        {
            using (var h = new Harness())
            {
                // The interstitial is held in a private field of the activity, so the test reads
                // it by reflection.
                var ad = (InterstitialAd)typeof(MainActivity).GetField("mInterstitialAd", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(h.Game.Activity);
                // Booting makes exactly one load request for the interstitial.
                Assert.Single(ad.LoadRequests);
                Assert.Equal("ca-app-pub-0000000000000000/0000000000", ad.AdUnitId);
                Assert.IsType<adlistener>(ad.AdListener);

                // No ad ever arrives, and a new game starts all the same.
                h.StartNewGame();
                Assert.True(GameController.Scene.GamePlaying);
                Assert.NotNull(MC.Curr.World.PlayerCiv.SelectedUnit);
            }
        }
    }
}
