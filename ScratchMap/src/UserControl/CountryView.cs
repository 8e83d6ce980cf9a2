using ScratchMap.Models;
using Xamarin.Forms;

namespace ScratchMap.UserControl
{
    /// <summary>
    /// A country heading of the visits list with the average rating of its visits.
    /// </summary>
    public class CountryView : ContentView
    {
        public CountryView(string name, double averageRating)
        {
            Content = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(0, 15, 0, 5),
                Children =
                {
                    new Label { Text = name, FontSize = 22, TextColor = Color.White, FontAttributes = FontAttributes.Bold },
                    new Label { Text = averageRating.ToString("0.0"), FontSize = 22, TextColor = Color.FromHex("#" + Helper.GetColor(averageRating)) }
                }
            };
        }
    }
}
