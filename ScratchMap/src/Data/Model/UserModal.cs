/*
 * SQLite row keyed and indexed by a user Guid, holding a last-sync time and several filter
 * settings.
 */
using System;

namespace ScratchMap.Data.Model
{
    public class UserModal
    {
        [SQLite.PrimaryKey]
        [SQLite.Indexed]
        public Guid UserID { get; set; }
        public DateTime LastSync { get; set; }
        public bool IsFilterMe { get; set; }
        public bool IsFilterWords { get; set; }
        public bool IsFilterFriends { get; set; }
        /// <summary>
        /// Holds an int rather than a bool, unlike the other IsFilter fields.
        /// </summary>
        public int IsFilterTagID { get; set; }
        public string FilterFriends { get; set; }
    }
}
