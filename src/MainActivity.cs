/*
 * Sets up the landscape game screen in immersive full-screen mode, wires up a banner ad and an
 * interstitial ad, and starts the CocosSharp game once its view exists. OnCreate configures the
 * window and ads and subscribes LoadGame to the view's ViewCreated event; LoadGame then starts
 * GameController and schedules UpdateAdVisibility on the scene. The banner starts invisible and is
 * set to Gone once more than 3 seconds of scene ticks have added up. OnPause and OnResume pause
 * and resume the music and the scene's GamePlaying flag, and the back button sends the scene to
 * its menu.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Gms.Ads;
using CocosSharp;
using Fenvivel.Utils;
using Fenvivel.ContentLoading;
using System;

namespace Fenvivel
{
    /// <summary>
    /// The activity for the Android portion of the game.
    /// </summary>
    [Activity(
        Label = "Signum Temporis",
        Icon = "@drawable/icon",
        AlwaysRetainTaskState = true,
        MainLauncher = true,
        Theme = "@style/Theme.Splash",
        LaunchMode = LaunchMode.SingleInstance,
        ScreenOrientation = ScreenOrientation.Landscape,
        ConfigurationChanges = (ConfigChanges.Keyboard | ConfigChanges.KeyboardHidden | ConfigChanges.Orientation | ConfigChanges.ScreenSize)
        )]
    public class MainActivity : Activity
    {
        #region Instance variables
        /// <summary>
        /// The ad for the google play units
        /// </summary>
        AdView adView;


        /// <summary>
        /// The m interstitial ad.
        /// </summary>
        InterstitialAd mInterstitialAd;

	/// <summary>
	/// Seconds of scene time summed by UpdateAdVisibility; it is never reset, so it only grows.
	/// </summary>
	private float playTime = 0;
        #endregion
        #region Lifecycle functions

        /// <summary>
        /// Called when the activity is first created.
        /// </summary>
        /// <param name="bundle">Serialized persistent data.</param>
        protected override void OnCreate(Bundle bundle)
        {
            //full-screen mode
            var uiOptions = (int)Window.DecorView.SystemUiVisibility;

            // Each flag is ORed onto the current visibility bits, so flags already set are kept;
            // Immersive with HideNavigation keeps the navigation bar hidden until the user swipes.
            uiOptions |= (int)SystemUiFlags.LowProfile;
            uiOptions |= (int)SystemUiFlags.Fullscreen;
            uiOptions |= (int)SystemUiFlags.HideNavigation;
            uiOptions |= (int)SystemUiFlags.Immersive;

            Window.DecorView.SystemUiVisibility = (StatusBarVisibility)uiOptions;

            MC.Curr.Activity = this;
            base.OnCreate(bundle);
            XmlDeserializer.Self.Activity = this;
            // Unhandled exceptions raised from the Android side are marked handled and logged, so
            // they do not end the process.
            AndroidEnvironment.UnhandledExceptionRaiser += HandleAndroidException;
            SetContentView(Resource.Layout.Main);
            CCGameView gameView = (CCGameView)FindViewById(Resource.Id.GameView);
            CCTexture2D.DefaultIsAntialiased = false;
            CCLayer.DefaultCameraProjection = CCCameraProjection.Projection3D;

            Point size = new Point();
            WindowManager.DefaultDisplay.GetSize(size);
            var layoutParams = new ViewGroup.LayoutParams(size.X, 100);
            adView = (AdView)FindViewById(Resource.Id.adView);

            AdRequest.Builder builder = new  AdRequest.Builder();
            mInterstitialAd = new InterstitialAd(this);
            mInterstitialAd.AdUnitId = "ca-app-pub-0000000000000000/0000000000";
	    mInterstitialAd.AdListener = new adlistener();

            // Loads the interstitial with its own fresh request; the return value is the same
            // instance and can be ignored.
            AdWrapper.CustomBuild(mInterstitialAd);
            // Invisible hides the banner but keeps its layout space, unlike the Gone set later.
            adView.Visibility = ViewStates.Invisible;
            AdRequest request = builder.Build();
            adView.LoadAd(request);
            // The game cannot start until the view's surface exists, so startup waits for this
            // event.
            gameView.ViewCreated += LoadGame;





        }
        private void HandleAndroidException(object sender, RaiseThrowableEventArgs e)
        {
            e.Handled = true;

            Android.Util.Log.Debug("Fenvivel", e.Exception.Message + " " + e.Exception.StackTrace);
        }
        /// <summary>
        /// Called when content is loading.
        /// </summary>
        /// <param name="sender">Actor that is loading.</param>
        /// <param name="e">Event information</param>
        void LoadGame(object sender, EventArgs e)
        {
            // A sender that is not a CCGameView is ignored.
            CCGameView gameView = sender as CCGameView;

            if (gameView != null)
            {
                // The controller must be initialized with the view before Run, and Scene is used
                // only after both.
                GameController.Initialize(gameView);
                GameController.Run();
                GameController.Scene.Initialize();
                GameController.Scene.Schedule(UpdateAdVisibility);
            }
        }

        /// <summary>
        /// actions to perform when the back button is pressed.
        /// </summary>
        public override void OnBackPressed()
        {
            // base.OnBackPressed is not called, so the back button never finishes the activity.
            base.RunOnUiThread(() => GameController.Scene.BackToMenu());
        }

        /// <summary>
        /// Called when the activity is interrupted.
        /// </summary>
        protected override void OnPause()
        {
            base.OnPause();
            // Both can still be null if the activity pauses before LoadGame has run.
            if (CCAudioEngine.SharedEngine != null)
                CCAudioEngine.SharedEngine.PauseBackgroundMusic();
            if (GameController.Scene != null)
                GameController.Scene.GamePlaying = false;
        }

        /// <summary>
        /// Called when the activity resumes.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();
            if (CCAudioEngine.SharedEngine != null)
                CCAudioEngine.SharedEngine.ResumeBackgroundMusic();
            // Play resumes only when the scene allows it or Sky1 is hidden; otherwise it stays
            // paused.
            if (GameController.Scene != null && (GameController.Scene.CanResume || !GameController.Scene.Sky1.Visible))
            {
                GameController.Scene.GamePlaying = true;
                GameController.Scene.CenterCameraAroundCursor();
            }
        }
        #endregion


        /// <summary>
        ///callback for reaction to ticks
        /// </summary>
        /// <param name="t">Time since last update.</param>
	void UpdateAdVisibility(float t)
	{
		playTime += t;

		// With ticks of 0.016 seconds, the sum passes 3 after 188 ticks; after that, each tick
		// posts the change again.
		if (playTime > 3)
		{
                // The change is posted to the UI thread, because views may only be changed there.
                RunOnUiThread( () => {
				adView.Visibility = ViewStates.Gone;
			});
		}

	}
    }
}
