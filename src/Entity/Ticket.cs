/*
 * Holds one processing result for a report version: period, Okpo and organization text, a phone,
 * the result as both a bool and a string, a processing date and detail text.
 */
using System;

namespace ERespondent.Entity
{
    public partial class Ticket
    {
        public int id { get; set; }
        public Nullable<int> idReport { get; set; }
        public Nullable<int> idVersion { get; set; }
        public string Period { get; set; }
        public string Okpo { get; set; }
        /// <summary>
        /// FinalResultAsBoolean and FinalResult are stored separately, and nothing here keeps them
        /// in step.
        /// </summary>
        public Nullable<bool> FinalResultAsBoolean { get; set; }
        public string FinalResult { get; set; }
        public Nullable<System.DateTime> DateProcessing { get; set; }
        public string DetalizationValue { get; set; }
        public string OrgName { get; set; }
        public string Phone { get; set; }
    
        public virtual Report Report { get; set; }
        public virtual Version Version { get; set; }
    }
}
