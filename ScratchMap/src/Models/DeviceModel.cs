/*
 * Describes the device: platform version, build identifiers and hardware names.
 */
namespace ScratchMap.Models
{
    public class DeviceModel
    {
        /// <summary>
        /// Setters are internal, so only code in this assembly can fill these values; other code
        /// can only read them.
        /// </summary>
        public int AndroidVERSION { get; internal set; }
        public string BuildId { get; internal set; }
        public string Product { get; internal set; }
        public string Manufacturer { get; internal set; }
        public string Device { get; internal set; }
        public string Brand { get; internal set; }
        public string Model { get; internal set; }
        public string Serial { get; internal set; }
        public string ModelViewUser { get; internal set; }
    }  
}
