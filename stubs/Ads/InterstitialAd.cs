// Stands in for Google Mobile Ads' Android.Gms.Ads.InterstitialAd, the full-screen ad. There is no ad
// server: a load request is recorded, with a line written, and no ad ever arrives, so its AdListener
// is never called.
using System;
using System.Collections.Generic;
using Android.Content;

namespace Android.Gms.Ads
{
    public sealed class InterstitialAd
    {
        public InterstitialAd(Context context)
        {
        }

        public string AdUnitId { get; set; }

        public AdListener AdListener { get; set; }

        /// <summary>Every request handed to LoadAd, oldest first.</summary>
        public List<AdRequest> LoadRequests { get; } = new List<AdRequest>();

        public void LoadAd(AdRequest request)
        {
            LoadRequests.Add(request);
            Console.WriteLine("ads: interstitial load request");
        }
    }
}
