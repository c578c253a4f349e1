// Stands in for Google Mobile Ads' Android.Gms.Ads.AdListener: the callbacks of an ad's life. With no
// ad server here none of them is ever called.
namespace Android.Gms.Ads
{
    public abstract class AdListener
    {
        public virtual void OnAdLoaded()
        {
        }

        public virtual void OnAdFailedToLoad(int errorCode)
        {
        }

        public virtual void OnAdClosed()
        {
        }
    }
}
