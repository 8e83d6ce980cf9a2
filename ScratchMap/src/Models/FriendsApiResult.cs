/*
 * Adds a list of friend strings to the shared ApiResult fields.
 */
using System.Collections.Generic;

namespace ScratchMap.Models
{
    public class FriendsApiResult : ApiResult
    {     
        public List<string> Friends { get; set; }
    }
}
