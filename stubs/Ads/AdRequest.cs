// Stands in for Google Mobile Ads' Android.Gms.Ads.AdRequest and its Builder: a request carries
// nothing, as the game sets no targeting.
namespace Android.Gms.Ads
{
    public class AdRequest
    {
        AdRequest()
        {
        }

        public class Builder
        {
            public Builder()
            {
            }

            public virtual AdRequest Build()
            {
                return new AdRequest();
            }
        }
    }
}
