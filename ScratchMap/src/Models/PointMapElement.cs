/*
 * The base shape for rated map points: a rating and a latitude-longitude pair.
 */
namespace ScratchMap.Models
{
    public class PointMapElement
    {
        public double Rating { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }
}
