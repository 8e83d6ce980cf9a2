using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ScratchMap.Models;
using Xamarin.Forms;

namespace ScratchMap.UserControl
{
    /// <summary>
    /// A city of the visits list: its name, then one row per visit in the colour of its rating;
    /// tapping a row opens that visit.
    /// </summary>
    public class CityView : StackLayout
    {
        public CityView(string name, List<VisitCard> visits, Func<VisitCard, Task<bool>> open)
        {
            Spacing = 2;
            Children.Add(new Label { Text = name, FontSize = 18, TextColor = Color.White });
            foreach (var visit in visits)
            {
                var row = new Label
                {
                    Text = visit.FullAddress,
                    FontSize = 16,
                    Padding = new Thickness(10, 5),
                    TextColor = Color.FromHex("#" + Helper.GetColor(visit.Rating))
                };
                var tap = new TapGestureRecognizer();
                tap.Tapped += async (s, e) => await open(visit);
                row.GestureRecognizers.Add(tap);
                Children.Add(row);
            }
        }
    }
}
