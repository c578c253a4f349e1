using Android.Content;
using Android.Gms.Ads;


namespace Fenvivel
{
    /// <summary>
    /// Support functions for ad functionality.
    /// </summary>
    public static class AdWrapper
    {

        #region Ad support functions
        /// <summary>
        /// Assembles an instance of an ad.
        /// </summary>
        /// <returns>The full-screen ad.</returns>
        /// <param name="con">Android context.</param>
        /// <param name="UnitID">Advertisement unit identifier.</param>
        public static InterstitialAd ConstructFullPageAd(Context con, string UnitID)
        {
          // This only sets the unit identifier and does not request an ad.
          InterstitialAd mInterstitialAd = new InterstitialAd(con);
          mInterstitialAd.AdUnitId = UnitID;
          return mInterstitialAd;
        }

        /// <summary>
        /// build instance of full-screen ad.
        /// </summary>
        /// <returns>The build.</returns>
        /// <param name="ad">the ad.</param>
	public static InterstitialAd CustomBuild(this InterstitialAd ad){
          // This builds a request with no extra settings and starts loading, which finishes later,
          // so the ad may not be ready on return.
          AdRequest.Builder builder = new  AdRequest.Builder();
          ad.LoadAd(builder.Build());
          // It returns the same instance so the call can follow ConstructFullPageAd in one chain.
          return ad;
        }
        #endregion
    }
}
