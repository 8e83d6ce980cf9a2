using Xamarin.Forms;

namespace ScratchMap.UserControl
{
    /// <summary>
    /// The ad banner, drawn by the platform renderer. Loader is hidden once the ad loads or fails;
    /// MyBanner is shown in its place when it fails.
    /// </summary>
    public class AdMobView : View
    {
        public static readonly BindableProperty AdUnitIdProperty = BindableProperty.Create(nameof(AdUnitId), typeof(string), typeof(AdMobView), string.Empty);
        public static readonly BindableProperty LoaderProperty = BindableProperty.Create(nameof(Loader), typeof(ActivityIndicator), typeof(AdMobView));
        public static readonly BindableProperty MyBannerProperty = BindableProperty.Create(nameof(MyBanner), typeof(AdBannerView), typeof(AdMobView));

        public string AdUnitId
        {
            get => (string)GetValue(AdUnitIdProperty);
            set => SetValue(AdUnitIdProperty, value);
        }

        public ActivityIndicator Loader
        {
            get => (ActivityIndicator)GetValue(LoaderProperty);
            set => SetValue(LoaderProperty, value);
        }

        public AdBannerView MyBanner
        {
            get => (AdBannerView)GetValue(MyBannerProperty);
            set => SetValue(MyBannerProperty, value);
        }
    }
}
