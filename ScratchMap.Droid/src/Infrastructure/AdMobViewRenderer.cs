/*
 * Renders the shared AdMobView as a native Google Mobile Ads banner on Android. When an element is
 * attached and no native control exists yet, CreateAdView builds a LargeBanner AdView that fills
 * its parent, attaches a listener and starts loading at once. Later changes to AdUnitId are copied
 * onto that AdView. The listener hides the element's Loader indicator when the ad loads, opens or
 * fails, and on failure also calls Show on the element's MyBanner.
 */
using System.ComponentModel;
using Android.Content;
using Android.Gms.Ads;
using Android.Widget;
using ScratchMap.Droid.Infrastructure;
using ScratchMap.UserControl;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(AdMobView), typeof(AdMobViewRenderer))]
namespace ScratchMap.Droid.Infrastructure
{
    public class AdMobViewRenderer : ViewRenderer<AdMobView, AdView>
    {
        public AdMobViewRenderer(Context context)
                : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<AdMobView> e)
        {
            base.OnElementChanged(e);

            // The Control == null check stops a later element change from creating and loading a
            // second AdView; the existing one is kept.
            if (e.NewElement != null && Control == null)
                SetNativeControl(CreateAdView());
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            // we defined the BindableProperty in the element, so we need to listen for changes to it
            if (e.PropertyName == nameof(AdMobView.AdUnitId))
                Control.AdUnitId = Element.AdUnitId;
        }

        private AdView CreateAdView()
        {
            // The banner size is fixed at LargeBanner.
            var adView = new AdView(Context)
            {
                AdSize = AdSize.LargeBanner,
                AdUnitId = Element.AdUnitId
            };

            adView.LayoutParameters = new LinearLayout.LayoutParams(LayoutParams.MatchParent, LayoutParams.MatchParent);

            // The listener captures Loader and MyBanner as they are now, so later changes to those
            // element properties don't reach it.
            adView.AdListener = new MyAdListener(Element.Loader, Element.MyBanner);

            adView.LoadAd(new AdRequest.Builder().Build());

            return adView;
        }
        private class MyAdListener : AdListener
        {
            ActivityIndicator load;
            AdBannerView banner;
            public MyAdListener(ActivityIndicator load, AdBannerView banner)
            {
                this.load = load;
                this.banner = banner;
            }

            public override void OnAdLoaded()
            {
                load.IsVisible = false;
                base.OnAdLoaded();
            }

            /// <summary>
            /// The indicator is hidden first, then MyBanner, when one is set, is shown in place of
            /// the failed banner.
            /// </summary>
            public override void OnAdFailedToLoad(LoadAdError p0)
            {
                if (load != null)
                {
                    load.IsVisible = false;
                }
                base.OnAdFailedToLoad(p0);

                if (banner != null)
                {
                    banner.Show();
                }
            }

            public override void OnAdOpened()
            {
                load.IsVisible = false;
                base.OnAdOpened();
            }

        }

    }
}
