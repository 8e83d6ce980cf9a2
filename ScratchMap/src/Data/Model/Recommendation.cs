using System;

namespace ScratchMap.Data.Model
{
    public class Recommendation
    {
        /// <summary>
        /// The local row id; each reload from the server gives new ones.
        /// </summary>
        [SQLite.PrimaryKey, SQLite.AutoIncrement]
        public int RecommendationID { get; set; }
        /// <summary>
        /// The server's id of the recommended place.
        /// </summary>
        public Guid MapRecommendationID { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public int TagID { get; set; }
        public string Label { get; set; }
        public string Address { get; set; }
        /// <summary>
        /// The address of the place's image.
        /// </summary>
        public string Name { get; set; }
        public string Url { get; set; }
        public int CountVisit { get; set; }
        /// <summary>
        /// Set once the user rates a place within reach of it.
        /// </summary>
        public bool IsDone { get; set; }
    }
}
