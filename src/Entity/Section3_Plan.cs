/*
 * Holds four groups of Plan, Fact and Complete values with an organization code for a report
 * version; Plan and Fact are decimals, while Complete is a float.
 */
using System;

namespace ERespondent.Entity
{
    public partial class Section3_Plan
    {
        public int id { get; set; }
        public Nullable<int> ReportId { get; set; }
        public Nullable<int> VersionId { get; set; }
        public Nullable<long> KodOrganization { get; set; }
        public Nullable<decimal> Plan1 { get; set; }
        public Nullable<decimal> Fact1 { get; set; }
        /// <summary>
        /// Nothing in this class derives Complete from Plan and Fact, so whatever writes a row must
        /// set each value itself.
        /// </summary>
        public Nullable<float> Complete1 { get; set; }
        public Nullable<decimal> Plan2 { get; set; }
        public Nullable<decimal> Fact2 { get; set; }
        public Nullable<float> Complete2 { get; set; }
        public Nullable<decimal> Plan3 { get; set; }
        public Nullable<decimal> Fact3 { get; set; }
        public Nullable<float> Complete3 { get; set; }
        public Nullable<decimal> Plan4 { get; set; }
        public Nullable<decimal> Fact4 { get; set; }
        public Nullable<float> Complete4 { get; set; }
    
        public virtual Report Report { get; set; }
        public virtual Version Version { get; set; }
    }
}
