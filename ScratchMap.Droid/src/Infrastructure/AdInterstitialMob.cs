/*
 * Loads a full-screen interstitial ad through the Google Mobile Ads SDK and shows it as soon as it
 * arrives, hiding the given activity indicator after a load or a failure. Load builds a default
 * request and passes it to InterstitialAd.Load, along with the ad unit id and a callback that
 * holds the indicator. The SDK then calls OnAdLoaded or OnAdFailedToLoad on that callback.
 */
using Android.Gms.Ads.Interstitial;
using Android.App;
using Xamarin.Forms;
using Android.Gms.Ads;
using Android.Runtime;
using Android;
using Android.Content;
using ScratchMap.Infrastructure;

[assembly: Dependency(typeof(ScratchMap.Droid.Infrastructure.AdInterstitialMob))]
namespace ScratchMap.Droid.Infrastructure
{
    public class AdInterstitialMob: IAdInterstitialMob
    {
        public void Load(string adUnitId, ActivityIndicator load)
        {
            var adRequest = new AdRequest.Builder().Build();
            var interstitialAdLoadCallback = new MyInterstitialAdLoadCallback(load);
            InterstitialAd.Load(MainActivity.Context, adUnitId, adRequest, interstitialAdLoadCallback);

        }

        /// <summary>
        /// Adds an overridable OnAdLoaded bound, by the Register attribute, to the Java
        /// onAdLoaded(InterstitialAd) signature so a subclass receives the loaded ad; its own body
        /// does nothing.
        /// </summary>
        private abstract class InterstitialCallback : InterstitialAdLoadCallback
        {
            [Register("onAdLoaded", "(Lcom/google/android/gms/ads/interstitial/InterstitialAd;)V", "GetOnAdLoadedHandler")]
            public virtual void OnAdLoaded(InterstitialAd interstitialAd)
            {

            }
        }

        private class MyInterstitialAdLoadCallback : InterstitialCallback
        {
            ActivityIndicator load;

            public MyInterstitialAdLoadCallback(ActivityIndicator load)
            {
                this.load = load;
            }

            public override void OnAdLoaded(InterstitialAd interstitialAd)
            {
                base.OnAdLoaded(interstitialAd);
                load.IsVisible = false;
                interstitialAd.Show(MainActivity.Context);

            }

            public override void OnAdFailedToLoad(LoadAdError p0)
            {
                base.OnAdFailedToLoad(p0);
                if (load != null)
                {
                    load.IsVisible = false;
                }
            }

        }

    }
}
