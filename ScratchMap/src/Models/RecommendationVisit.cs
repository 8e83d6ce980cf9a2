/*
 * Reuses the data-model Recommendation unchanged under a name in this namespace.
 */
using ScratchMap.Data.Model;

namespace ScratchMap.Models
{
    public class RecommendationVisit: Recommendation
    {
        
    }
}
