/*
 * One version of a report, with edit dates, a status, ControlFunction text and an Agree date,
 * holding the comments, section rows and tickets recorded for it.
 */
using System;

namespace ERespondent.Entity
{
    public partial class Version
    {
        /// <summary>
        /// All seven collections start empty, so a new Version can take rows at once; unlike Report
        /// it has no Versions list.
        /// </summary>
        public Version()
        {
            this.Comments = new ObservableListSource<Comment>();
            this.Section1_TER = new ObservableListSource<Section1_TER>();
            this.Section2_MVT = new ObservableListSource<Section2_MVT>();
            this.Section3_Plan = new ObservableListSource<Section3_Plan>();
            this.Section3_ReasonFailure = new ObservableListSource<Section3_ReasonFailure>();
            this.Section3_Task = new ObservableListSource<Section3_Task>();
            this.Tickets = new ObservableListSource<Ticket>();
        }
    
        public int VersionId { get; set; }
        /// <summary>
        /// ReportId cannot be null, unlike the nullable ids on child rows, so a Version always
        /// carries a report id.
        /// </summary>
        public int ReportId { get; set; }
        /// <summary>
        /// DateEdit, DateLastEdit and Agree may each be null, and nothing here enforces an order
        /// between them.
        /// </summary>
        public DateTime? DateEdit { get; set; }
        public DateTime? DateLastEdit { get; set; }
        public string Status { get; set; }
        public string ControlFunction { get; set; }
        public DateTime? Agree { get; set; }
    
        public virtual ObservableListSource<Comment> Comments { get; set; }
        public virtual Report Report { get; set; }
        public virtual ObservableListSource<Section1_TER> Section1_TER { get; set; }
        public virtual ObservableListSource<Section2_MVT> Section2_MVT { get; set; }
        public virtual ObservableListSource<Section3_Plan> Section3_Plan { get; set; }
        public virtual ObservableListSource<Section3_ReasonFailure> Section3_ReasonFailure { get; set; }
        public virtual ObservableListSource<Section3_Task> Section3_Task { get; set; }
        public virtual ObservableListSource<Ticket> Tickets { get; set; }
    }
}
