/*
 * One row of a report's second section: like Section1_TER it carries organization and PRZ codes,
 * event data and costs by funding source, and it adds fuel codes before and after plus UsingMVT.
 */
using System;

namespace ERespondent.Entity
{
    public partial class Section2_MVT
    {
        public int id { get; set; }
        public Nullable<int> ReportId { get; set; }
        public Nullable<int> VersionId { get; set; }
        public Nullable<long> KodOrganization { get; set; }
        public Nullable<byte> PRZ1 { get; set; }
        public Nullable<byte> PRZ2 { get; set; }
        public Nullable<byte> PRZ3 { get; set; }
        public Nullable<int> KodNapr { get; set; }
        public string NumbEvent { get; set; }
        public string NameMeropr { get; set; }
        public Nullable<System.DateTime> DateIntro { get; set; }
        /// <summary>
        /// KodFuelBefore and KodFuelAfter are plain nullable ints with no navigation property, so
        /// nothing here checks them against another table.
        /// </summary>
        public Nullable<int> KodFuelBefore { get; set; }
        public Nullable<int> KodFuelAfter { get; set; }
        public Nullable<decimal> VolumeIntro { get; set; }
        public Nullable<decimal> UsingMVT { get; set; }
        /// <summary>
        /// Named AllCosts here but AllCost in Section1_TER, so code that handles both sections must
        /// use each name.
        /// </summary>
        public Nullable<decimal> AllCosts { get; set; }
        public Nullable<decimal> NatBudgetFinance { get; set; }
        public Nullable<decimal> InvestmentFunds { get; set; }
        public Nullable<decimal> NationalBudget { get; set; }
        public Nullable<decimal> LocalBudget { get; set; }
        public Nullable<decimal> Organization { get; set; }
        public Nullable<decimal> Credit { get; set; }
        public Nullable<decimal> Other { get; set; }
        public Nullable<int> RowIndex { get; set; }
    
        public virtual Report Report { get; set; }
        public virtual Version Version { get; set; }
    }
}
