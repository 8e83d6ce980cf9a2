/*
 * Extends the data-model Visit with a display name for the card.
 */
using ScratchMap.Data.Model;

namespace ScratchMap.Models
{
    public class VisitCard : Visit
    {
        public string ViewName { get; set; }
    }
}
