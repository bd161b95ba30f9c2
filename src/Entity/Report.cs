/*
 * A report with its organization, year, quarter, period, edit time and status, plus the comments,
 * section rows, tickets and versions that belong to it.
 */
using System;

namespace ERespondent.Entity
{
    public partial class Report
    {
        /// <summary>
        /// Each collection starts empty, so a new Report can take child rows at once without null
        /// checks.
        /// </summary>
        public Report()
        {
            this.Comments = new ObservableListSource<Comment>();
            this.Section1_TER = new ObservableListSource<Section1_TER>();
            this.Section2_MVT = new ObservableListSource<Section2_MVT>();
            this.Section3_Plan = new ObservableListSource<Section3_Plan>();
            this.Section3_ReasonFailure = new ObservableListSource<Section3_ReasonFailure>();
            this.Section3_Task = new ObservableListSource<Section3_Task>();
            this.Tickets = new ObservableListSource<Ticket>();
            this.Versions = new ObservableListSource<Version>();
        }
    
        public int ReportId { get; set; }
        public Nullable<long> KodOrganization { get; set; }
        public string NameOrganization { get; set; }
        /// <summary>
        /// Year is a nullable short, and Quarter and Period are nullable bytes, so each may be null
        /// and Quarter and Period hold 0 to 255.
        /// </summary>
        public Nullable<short> Year { get; set; }
        public Nullable<byte> Quarter { get; set; }
        public Nullable<byte> Period { get; set; }
        public Nullable<System.DateTime> Edit { get; set; }
        public string Status { get; set; }
    
        /// <summary>
        /// Virtual navigation collections let EF proxies load child rows on first access when lazy
        /// loading is on.
        /// </summary>
        public virtual ObservableListSource<Comment> Comments { get; set; }
        public virtual ObservableListSource<Section1_TER> Section1_TER { get; set; }
        public virtual ObservableListSource<Section2_MVT> Section2_MVT { get; set; }
        public virtual ObservableListSource<Section3_Plan> Section3_Plan { get; set; }
        public virtual ObservableListSource<Section3_ReasonFailure> Section3_ReasonFailure { get; set; }
        public virtual ObservableListSource<Section3_Task> Section3_Task { get; set; }
        public virtual ObservableListSource<Ticket> Tickets { get; set; }
        /// <summary>
        /// Child rows also carry their own Version, so each such row can link both to this Report
        /// and to one of these Versions.
        /// </summary>
        public virtual ObservableListSource<Version> Versions { get; set; }
    }
}
