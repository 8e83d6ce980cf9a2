/*
 * SQLite row that extends PointMapElement with a Guid key, address parts, a modification time,
 * status flags, an integer tag and an optional linked ID.
 */
using ScratchMap.Models;
using System;

namespace ScratchMap.Data.Model
{
    public class Visit : PointMapElement
    {
        [SQLite.PrimaryKey]
        public Guid VisitID { get; set; }
        public string Country { get; set; }
        public string City { get; set; }
        public string Street { get; set; }
        public string FullAddress { get; set; }
        public DateTime ModifyDate { get; set; }
        public bool IsRealVisit { get; set; }
        public bool IsSaved { get; set; }
        public int TagID { get; set; }
        public bool IsSync { get; set; }
        /// <summary>
        /// Nullable, so a row can exist with no linked ID.
        /// </summary>
        public Guid? MapRecommendationID { get; set; }
    }
}
