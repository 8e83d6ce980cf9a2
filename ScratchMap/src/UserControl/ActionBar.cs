using System;
using Xamarin.Forms;

namespace ScratchMap.UserControl
{
    /// <summary>
    /// The top bar of a page opened from the map, with its back button.
    /// </summary>
    public class ActionBar : ContentView
    {
        public event EventHandler BackClicked;

        public ActionBar()
        {
            var backButton = new ImageButton
            {
                Style = (Style)Application.Current.Resources["ImgButton"],
                Source = "ic_back",
                HorizontalOptions = LayoutOptions.Start
            };
            backButton.Clicked += (s, e) => BackClicked?.Invoke(this, e);
            Content = backButton;
        }
    }
}
