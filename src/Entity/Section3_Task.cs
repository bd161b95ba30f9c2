/*
 * Holds four nullable decimal figures, YearTask, InFact, TargetYear and TargetFact, for one report
 * version; any of them may be null, so comparisons must check HasValue first.
 */
using System;

namespace ERespondent.Entity
{
    public partial class Section3_Task
    {
        public int id { get; set; }
        public Nullable<int> ReportId { get; set; }
        public Nullable<int> VersionId { get; set; }
        public Nullable<decimal> YearTask { get; set; }
        public Nullable<decimal> InFact { get; set; }
        public Nullable<decimal> TargetYear { get; set; }
        public Nullable<decimal> TargetFact { get; set; }
    
        public virtual Report Report { get; set; }
        public virtual Version Version { get; set; }
    }
}
