/*
 * Holds the user's id, which only code in this assembly can set.
 */
using System;

namespace ScratchMap.Models
{
    public class UserSetting
    {
        public Guid UserID { get; internal set; }      
    }
}
