using System.Collections.Generic;
using Xamarin.Forms.Maps;

namespace ScratchMap.UserControl
{
    /// <summary>
    /// The map of visits; CustomPins holds the recommendation pins that the platform renderer
    /// draws with their own markers and info windows.
    /// </summary>
    public class CustomMap : Map
    {
        public CustomMap(MapSpan region) : base(region)
        {
        }

        public List<CustomPin> CustomPins { get; set; }
    }
}
