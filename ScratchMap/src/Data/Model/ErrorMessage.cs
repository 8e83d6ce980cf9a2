/*
 * SQLite row keyed by a Guid, holding a single string value.
 */
using System;

namespace ScratchMap.Data.Model
{
    public class ErrorMessage
    {
        [SQLite.PrimaryKey]
        public Guid ErrorMessageID { get; set; }
        public string Value { get; set; }
    }
}
