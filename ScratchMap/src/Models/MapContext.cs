/*
 * Gathers the lists the map shows: the user's visit cards, world and shared circle visits, and
 * recommendations.
 */
using System.Collections.Generic;

namespace ScratchMap.Models
{
    public class MapContext
    {
        public MapContext()
        {
            // Only Me is created here; the other lists stay null until assembly code sets them.
            Me = new List<VisitCard>();
        }
        public List<VisitCard> Me { get;  set; }
        public List<CircleVisit> Worlds { get; internal set; }
        public List<CircleVisit> Shared { get; internal set; }       
        public List<RecommendationVisit> Recommendations { get; internal set; }
    }
}
