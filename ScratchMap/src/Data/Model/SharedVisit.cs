/*
 * SQLite row keyed by a Guid that records a latitude and longitude pair with a real-visit flag, a
 * rating, a code and an integer tag.
 */
using System;

namespace ScratchMap.Data.Model
{
    public class SharedVisit
    {
        [SQLite.PrimaryKey]
        public Guid SharedVisitID { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public bool IsRealVisit { get; set; }
        public int Rating { get; set; }
        public string Code { get; set; }
        public int TagID { get; set; }
    }
}
