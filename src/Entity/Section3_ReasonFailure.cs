/*
 * Holds an event number, name and failure reason for a report version; its report and version ids
 * are named idReport and idVersion, not ReportId and VersionId.
 */
using System;

namespace ERespondent.Entity
{
    public partial class Section3_ReasonFailure
    {
        public int id { get; set; }
        public Nullable<int> idReport { get; set; }
        public Nullable<int> idVersion { get; set; }
        public string NumberEventProgramm { get; set; }
        public string NameEvent { get; set; }
        public string ReasonFailEvent { get; set; }
    
        public virtual Report Report { get; set; }
        public virtual Version Version { get; set; }
    }
}
