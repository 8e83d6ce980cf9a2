/*
 * Holds a position fix: latitude and longitude are always present, altitude and accuracy may be
 * absent, and a flag marks mock-provider origin.
 */
namespace ScratchMap.Models
{
    public class CurrentLocation
    {
        public  bool IsFromMockProvider    { get; set; }    
        public double Latitude    { get; set; }    
        public double? Altitude    { get; set; }    
        public double Longitude    { get; set; }    
        public double? Accuracy    { get; set; }    
       
    }
}
