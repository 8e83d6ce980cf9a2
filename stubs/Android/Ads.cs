// Stand-in for Google Mobile Ads (not served here). There is no ad network on this machine, so
// every load fails with "no fill", reported on the UI thread; only a test's own call to
// AdNetwork.ServeAds makes loads succeed.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.OS;

namespace Android.Gms.Ads
{
    public static class AdNetwork
    {
        internal static bool HasFill { get; private set; }

        /// <summary>
        /// For tests only: later loads get an ad.
        /// </summary>
        public static void ServeAds(bool serve)
        {
            HasFill = serve;
        }
    }

    public class AdSize
    {
        public static AdSize LargeBanner { get; } = new AdSize();
    }

    public class AdRequest
    {
        AdRequest()
        {
        }

        public class Builder
        {
            public AdRequest Build() => new AdRequest();
        }
    }

    /// <summary>
    /// The only error here: no ad to serve.
    /// </summary>
    public class LoadAdError
    {
        internal static LoadAdError NoFill() => new LoadAdError();
    }

    public abstract class AdListener
    {
        public virtual void OnAdLoaded()
        {
        }

        public virtual void OnAdFailedToLoad(LoadAdError p0)
        {
        }

        public virtual void OnAdOpened()
        {
        }
    }

    public class AdView : Android.Views.View
    {
        public AdView(Android.Content.Context context) : base(context)
        {
        }

        public AdSize AdSize { get; set; }
        public string AdUnitId { get; set; }
        public AdListener AdListener { get; set; }
        public bool IsLoaded { get; private set; }

        public void LoadAd(AdRequest request)
        {
            Looper.MainLooper.Post(() =>
            {
                IsLoaded = AdNetwork.HasFill;
                if (IsLoaded)
                {
                    AdListener?.OnAdLoaded();
                }
                else
                {
                    AdListener?.OnAdFailedToLoad(LoadAdError.NoFill());
                }
            });
        }
    }
}

namespace Android.Gms.Ads.Interstitial
{
    public abstract class InterstitialAdLoadCallback
    {
        public virtual void OnAdFailedToLoad(LoadAdError p0)
        {
        }
    }

    public class InterstitialAd
    {
        InterstitialAd(string adUnitId)
        {
            AdUnitId = adUnitId;
        }

        /// <summary>
        /// Every interstitial ad shown so far.
        /// </summary>
        public static List<InterstitialAd> Shown { get; } = new List<InterstitialAd>();

        public string AdUnitId { get; }

        /// <summary>
        /// A loaded ad reaches the callback's method registered as Java's "onAdLoaded".
        /// </summary>
        public static void Load(Android.Content.Context context, string adUnitId, AdRequest adRequest, InterstitialAdLoadCallback loadCallback)
        {
            Looper.MainLooper.Post(() =>
            {
                if (!AdNetwork.HasFill)
                {
                    loadCallback.OnAdFailedToLoad(LoadAdError.NoFill());
                    return;
                }
                var onAdLoaded = loadCallback.GetType()
                    .GetMethods(BindingFlags.Public | BindingFlags.Instance)
                    .First(m => m.GetCustomAttribute<Android.Runtime.RegisterAttribute>()?.Name == "onAdLoaded");
                onAdLoaded.Invoke(loadCallback, new object[] { new InterstitialAd(adUnitId) });
            });
        }

        public void Show(Android.App.Activity activity)
        {
            Shown.Add(this);
        }
    }
}
