using System;

namespace ScratchMap.Data.Model
{
    /// <summary>
    /// A place visited by the app's users, grouped by the server; Rating is their mean rating.
    /// </summary>
    public class WorldVisit
    {
        [SQLite.PrimaryKey]
        public Guid WorldVisitID { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double Rating { get; set; }
        public int TagID { get; set; }
        public int Count { get; set; }
    }
}
