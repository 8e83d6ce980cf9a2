using Xamarin.Forms;

namespace ScratchMap.UserControl
{
    /// <summary>
    /// The app's own banner, shown in place of an ad that failed to load.
    /// </summary>
    public class AdBannerView : ContentView
    {
        public AdBannerView()
        {
            IsVisible = false;
            Content = new Image { Source = "ad_banner" };
        }

        public void Show()
        {
            IsVisible = true;
        }
    }
}
