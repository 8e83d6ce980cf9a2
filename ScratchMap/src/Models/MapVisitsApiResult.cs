/*
 * A server result carrying a list of visits, each with its id, address parts and tag.
 */
using System;
using System.Collections.Generic;

namespace ScratchMap.Models
{
    public class MapVisitsApiResult : ApiResult
    {
        /// <summary>
        /// Nothing here creates this list, so it stays null unless it is assigned.
        /// </summary>
        public List<MapVisitApiResult> Visits { get; set; }
    }

    public class MapVisitApiResult
    {
        public Guid VisitID { get; set; }
        public string Country { get; set; }
        public string City { get; set; }
        public string Street { get; set; }
        public string FullAddress { get; set; }
        public int TagID { get; set; }
    }
}
