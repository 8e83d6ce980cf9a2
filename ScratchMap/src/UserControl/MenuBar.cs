/*
 * Lays out the add, filter and list buttons in one row; add and filter only raise events for the
 * host page, while the list button pushes the visits page itself. LoadStart and LoadDone swap the
 * add button for the spinner, so each LoadStart needs a later LoadDone or the add button stays
 * hidden.
 */
using System;
using ScratchMap.Views;
using Xamarin.Forms;

namespace ScratchMap.UserControl
{
    /// <summary>
    /// The bottom menu: add a place, open the filter panel, open the visits list. While a place is
    /// being located, a loading indicator stands in place of the add button.
    /// </summary>
    public class MenuBar : ContentView
    {
        readonly ImageButton addButton;
        readonly ActivityIndicator loading;

        public event EventHandler AddClicked;
        public event EventHandler FilterClicked;

        public MenuBar()
        {
            var imgButtonStyle = (Style)Application.Current.Resources["ImgButton"];

            addButton = new ImageButton { Style = imgButtonStyle, Source = "ic_add" };
            addButton.Clicked += (s, e) => AddClicked?.Invoke(this, e);
            // Left spinning from the start; LoadStart and LoadDone change only its visibility.
            loading = new ActivityIndicator { IsRunning = true, Color = Color.White, IsVisible = false };

            var filterButton = new ImageButton { Style = imgButtonStyle, Source = "ic_filter" };
            filterButton.Clicked += (s, e) => FilterClicked?.Invoke(this, e);

            var listButton = new ImageButton { Style = imgButtonStyle, Source = "ic_list" };
            // Uses the bar's own Navigation, so the bar must sit in a page on a NavigationPage
            // stack for the push to work.
            listButton.Clicked += async (s, e) => await Navigation.PushAsync(new ListVisitsPage());

            Content = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = { addButton, loading, filterButton, listButton }
            };
        }

        public void LoadStart()
        {
            addButton.IsVisible = false;
            loading.IsVisible = true;
        }

        public void LoadDone()
        {
            loading.IsVisible = false;
            addButton.IsVisible = true;
        }
    }
}
