/*
 * Holds FIO, NumbetPhone and Email strings tied through nullable ReportId and VersionId to a
 * Report and a Version, so either link may be absent.
 */
using System;

namespace ERespondent.Entity
{
    public partial class Comment
    {
        public int id { get; set; }
        public Nullable<int> ReportId { get; set; }
        public Nullable<int> VersionId { get; set; }
        public string FIO { get; set; }
        public string NumbetPhone { get; set; }
        public string Email { get; set; }
    
        public virtual Report Report { get; set; }
        public virtual Version Version { get; set; }
    }
}
