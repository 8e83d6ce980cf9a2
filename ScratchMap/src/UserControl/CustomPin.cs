using Xamarin.Forms.Maps;

namespace ScratchMap.UserControl
{
    /// <summary>
    /// A recommended place: Name is the address of its image, Url its page, IsDone marks a place
    /// the user has rated.
    /// </summary>
    public class CustomPin : Pin
    {
        public string Name { get; set; }
        public string Url { get; set; }
        public bool IsDone { get; set; }
    }
}
