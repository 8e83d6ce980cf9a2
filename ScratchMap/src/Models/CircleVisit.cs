/*
 * A rated map point that adds a tag, a code and a real-visit flag.
 */
namespace ScratchMap.Models
{
    public class CircleVisit : PointMapElement
    {
        public bool IsRealVisit { get; set; }
        public int TagID { get; set; }
        public string Code { get; set; }
    }
}
