// Stands in for Google Mobile Ads' Android.Gms.Ads.AdView, the banner view of the layout. There is no
// ad server: a load request is recorded and no ad ever arrives. It writes a line for each load request
// and each change of its visibility.
using System;
using System.Collections.Generic;
using Android.Views;

namespace Android.Gms.Ads
{
    public class AdView : View
    {
        public AdView()
        {
        }

        /// <summary>Every request handed to LoadAd, oldest first.</summary>
        public List<AdRequest> LoadRequests { get; } = new List<AdRequest>();

        public virtual void LoadAd(AdRequest request)
        {
            LoadRequests.Add(request);
            Console.WriteLine("ads: banner load request");
        }

        ViewStates visibility = ViewStates.Visible;

        public override ViewStates Visibility
        {
            get { return visibility; }
            set
            {
                if (value != visibility)
                    Console.WriteLine("ads: banner " + value.ToString().ToLowerInvariant());
                visibility = value;
            }
        }
    }
}
