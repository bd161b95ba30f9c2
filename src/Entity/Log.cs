/*
 * Holds one stored log entry: an optional timestamp, a level, a message and a logger name, and the
 * exception text and stack trace as strings.
 */
namespace ERespondent.Entity
{
    using System;
    
    public partial class Log
    {
        public int id { get; set; }
        public Nullable<System.DateTime> date { get; set; }
        public string levelError { get; set; }
        public string message { get; set; }
        public string loggerName { get; set; }
        public string exceptionMessage { get; set; }
        public string exceptionStackTrace { get; set; }
    }
}
