/*
 * Holds map filter choices: source toggles, a tag id and a set of codes.
 */
using System.Collections.Generic;

namespace ScratchMap.Models
{
    public class FilterVisit
    {
        public FilterVisit()
        {
            // The set is created here so callers can add codes without a null check; duplicate
            // codes are ignored.
            FilterCodes = new HashSet<string>();
        }
        public bool Me { get; set; }
        public bool Shared { get; set; }
        public bool World { get; set; }
        public bool Attractions { get; set; }
        public int TagID { get; set; }       
        public HashSet<string> FilterCodes { get; set; }
    }
}
