/*
 * Carries the outcome of a server call: a success flag, error details, and optional values that
 * only some operations fill.
 */
using System;

namespace ScratchMap.Models
{
    public class ApiResult
    {
        public bool Success { get; set; }
        public string Error { get; set; }
        public int? ErrorID { get; set; }
        public Guid? NewID { get; set; }
        public double? SecondsLeft { get; set; }
        public string ConnectorID { get; set; }      
    }
}
