/*
 * One row of a report's first section: organization and PRZ codes, an event number and name, an
 * intro date and volume, the saving, and costs split by funding source.
 */
using System;

namespace ERespondent.Entity
{
    public partial class Section1_TER
    {
        public int id { get; set; }
        public Nullable<int> ReportId { get; set; }
        public Nullable<int> VersionId { get; set; }
        public Nullable<long> KodOrganization { get; set; }
        /// <summary>
        /// PRZ1 to PRZ3 are nullable bytes, so each holds 0 to 255 or null.
        /// </summary>
        public Nullable<byte> PRZ1 { get; set; }
        public Nullable<byte> PRZ2 { get; set; }
        public Nullable<byte> PRZ3 { get; set; }
        public Nullable<int> KodNapr { get; set; }
        public string NumbEvent { get; set; }
        public string NameMeropr { get; set; }
        public Nullable<System.DateTime> DateIntro { get; set; }
        public Nullable<decimal> VolumeIntro { get; set; }
        public Nullable<decimal> ActualSaving { get; set; }
        /// <summary>
        /// The cost and funding amounts are nullable decimals, and C# arithmetic on them gives null
        /// if any operand is null, e.g. 5m + (decimal?)null is null, so totals need null handling.
        /// </summary>
        public Nullable<decimal> AllCost { get; set; }
        public Nullable<decimal> NatBudgetFinance { get; set; }
        public Nullable<decimal> InvestmentFunds { get; set; }
        public Nullable<decimal> NationalBudget { get; set; }
        public Nullable<decimal> LocalBudget { get; set; }
        public Nullable<decimal> Organization { get; set; }
        public Nullable<decimal> Credit { get; set; }
        public Nullable<decimal> Other { get; set; }
        public Nullable<int> RowIndex { get; set; }
    
        /// <summary>
        /// Both navigations are optional because ReportId and VersionId are nullable.
        /// </summary>
        public virtual Report Report { get; set; }
        public virtual Version Version { get; set; }
    }
}
