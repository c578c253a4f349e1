/*
 * Checks the boot without a save: the main menu shows its three entries but no 继续, the menu music
 * starts, and the banner ad is requested once, becomes Invisible after about 2 s and Gone by 4 s.
 * A second test has the Harness callback write world1.sav into the documents folder, and the menu
 * then offers 继续.
 */
using System.IO;
using Android.Gms.Ads;
using Android.Views;
using Xunit;

namespace Fenvivel.Tests
{
    [Collection("game")]
    public class BootTests
    {
        [Fact]
        public void BootShowsTheMainMenuPlaysItsMusicAndHidesTheBanner()
        {
            using (var h = new Harness())
            {
                string screen = h.Game.Screen();
                Assert.Contains("label \"开始新游戏\"", screen);
                Assert.Contains("label \"设置\"", screen);
                Assert.Contains("label \"手谈\"", screen);
                Assert.DoesNotContain("继续", screen);
                Assert.Contains("audio: play music Music/sb_jade.mp3", h.Output);

                var banner = (AdView)h.Game.Activity.FindViewById(Resource.Id.adView);
                Assert.Single(banner.LoadRequests);
                h.Game.Wait(2);
                // After 2 seconds the banner is only hidden and still takes up its space; 2
                // seconds more make it Gone.
                Assert.Equal(ViewStates.Invisible, banner.Visibility);
                h.Game.Wait(2);
                Assert.Equal(ViewStates.Gone, banner.Visibility);
            }
        }

        [Fact]
        public void ASavedWorldShowsContinue()
        {
            // The file is written with empty content, so the menu offers 继续 here on the file being
            // present.
            using (var h = new Harness(documents => File.WriteAllText(Path.Combine(documents, "world1.sav"), "")))
                Assert.Contains("label \"继续\"", h.Game.Screen());
        }
    }
}
