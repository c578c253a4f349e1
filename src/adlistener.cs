using Android.Gms.Ads;

namespace Fenvivel
{
    /// <summary>
    /// Listener of the interstitial ad. It keeps AdListener's callbacks as they are: the activity
    /// never shows the interstitial, so there is nothing to reload after it closes.
    /// </summary>
    public class adlistener : AdListener
    {
    }
}
