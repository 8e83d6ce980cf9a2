/*
 * SQLite row keyed by a Guid, storing a code, a name and a modification time.
 */
using System;

namespace ScratchMap.Data.Model
{
    public class MapShared
    {
        [SQLite.PrimaryKey]
        public Guid MapSharedID { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public DateTime ModifyDate { get; set; }
    }
}
