/*
 * A sync response that extends ApiResult with three lists: friends' shared visits, aggregated
 * world visits with counts, and recommendations with address, link and visit count. Each list
 * element is a plain property bag with coordinates and a tag.
 */
using System;
using System.Collections.Generic;

namespace ScratchMap.Models
{
    public class SyncApiResult : ApiResult
    {
        public List<VSharedVisit> Friends { get; set; }
        public List<VWorldVisit> Worlds { get; set; }
        public List<VRecommendation> Recommendations { get; set; }
    }

    public class VSharedVisit
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public bool IsRealVisit { get; set; }
        /// <summary>
        /// Rating is an integer here, while VWorldVisit and PointMapElement use double, so copying
        /// it across widens it without loss.
        /// </summary>
        public int Rating { get; set; }
        public string DeviceKeyShort { get; set; }

        /// <summary>
        /// TagID is nullable here and in VWorldVisit but not in VRecommendation, so code that reads
        /// it must handle null.
        /// </summary>
        public int? TagID { get; set; }
    }

    public class VWorldVisit
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double Rating { get; set; }
        public int? TagID { get; set; }
        public int Count { get; set; }      
    }

    public class VRecommendation
    {
        public Guid MapRecommendationID { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public int TagID { get; set; }
        public string Address { get; set; }
        public string Name { get; set; }
        public string Url { get; set; }
        public string Label { get; set; }

        public int CountVisit { get; set; }     
    }
}
