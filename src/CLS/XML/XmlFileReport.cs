/*
 * Turns report data into an XML-serializable snapshot and builds new report entities from parsed
 * import data. One constructor copies an existing version's dates, control text, sections,
 * comments, tickets and owning report into lists, and Save writes that snapshot to a file with
 * XmlSerializer. ImportReport goes the other way: it reads a Report4Energo's raw blocks, converts
 * each text field to a typed value, and assembles a new Report holding one new Version with its
 * section rows and a contact comment. The two paths share only the CurrentReport property, which
 * ImportReport overwrites.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using ERespondent.CLS.Parser;
using ERespondent.CLS.UtilityFunction;
using ERespondent.Entity;

namespace ERespondent.CLS.XML
{
    [Serializable]
    public class XmlFileReport
    {
        /// <summary>
        /// Written to the Status of both the new report and the new version by ImportReport.
        /// </summary>
        private const string _status = "Импортирован";
        /// <summary>
        /// Stored as the new version's ControlFunction on import.
        /// </summary>
        private const string _control = "Пройден";


        public DateTime? Agree { get; set; }
        public DateTime? DateEdit { get; set; }
        public DateTime? DateLastEdit { get; set; }
        public string ControlFunction { get; set; }
        /// <summary>
        /// These lists form the serialized payload; Save leaves them in, since XmlFileReport itself
        /// is not among the types it overrides.
        /// </summary>
        public List<Section1_TER> DataTer { get; set; }
        public List<Section2_MVT> DataMvt { get; set; }

        public List<Section3_Plan> DataPlan { get; set; }

        public List<Section3_Task> DataTask { get; set; }

        public List<Comment> Comments { get; set; }
        public List<Ticket> Tickets { get; set; }
        public Report CurrentReport { get; set; }

        /// <summary>
        /// XmlSerializer needs a public parameterless constructor to create this type during
        /// serialization and deserialization.
        /// </summary>
        public XmlFileReport()
        {
            
        }
        
        /// <summary>
        /// Takes a snapshot: each collection is copied into a new list at this moment, so items
        /// added to the version later are not included, while the entity objects themselves are
        /// shared. A null version or a null collection makes this throw.
        /// </summary>
        public XmlFileReport(Entity.Version version)
        {
            Agree = version.Agree;
            DateEdit = version.DateEdit;
            DateLastEdit = version.DateLastEdit;
            
            DataTer = version.Section1_TER.ToList();
            DataMvt = version.Section2_MVT.ToList();
            DataPlan = version.Section3_Plan.ToList();
            DataTask = version.Section3_Task.ToList();
            Comments = version.Comments.ToList();
            ControlFunction = version.ControlFunction;
            Tickets = version.Tickets.ToList();
            CurrentReport = version.Report;

           
        }

        /// <summary>
        /// Writes the snapshot to a file. The entities' navigation properties are left out, since
        /// the graph loops back through them; the version must be loaded without EF proxies.
        /// </summary>
        public void Save(string path)
        {
            // Nullable value types such as DateTime? and decimal? count as value types, so they
            // stay in the output, and so do strings; collections, entity references and arrays on
            // the seven listed types are ignored.
            var overrides = new XmlAttributeOverrides();
            foreach (var type in new[] { typeof(Report), typeof(Section1_TER), typeof(Section2_MVT), typeof(Section3_Plan), typeof(Section3_Task), typeof(Comment), typeof(Ticket) })
            {
                foreach (var property in type.GetProperties().Where(p => !p.PropertyType.IsValueType && p.PropertyType != typeof(string)))
                {
                    overrides.Add(type, property.Name, new XmlAttributes { XmlIgnore = true });
                }
            }
            // File.Create replaces any existing file at path, and the using block closes the
            // stream even when serialization throws.
            using (var stream = File.Create(path))
            {
                new XmlSerializer(typeof(XmlFileReport), overrides).Serialize(stream, this);
            }
        }

        public Report ImportReport(Report4Energo report)
        {
            // One timestamp is read once so that the report's Edit and the version's DateEdit and
            // DateLastEdit all match exactly.
            DateTime curDate = DateTime.Now;
            // CurrentReport is replaced before any field is parsed, so if a conversion below
            // throws, it is left holding a report with no version. Code, Quarter and Year are
            // parsed with Convert under the current culture, and values outside the range of long,
            // byte or short throw OverflowException.
            CurrentReport = new Report
            {
                Edit = curDate,
                KodOrganization = Convert.ToInt64(report.Code),
                NameOrganization = report.NameOrganization,
                Period = 1,
                Quarter =  Convert.ToByte(report.Quarter),
                Status = _status,
                Year = Convert.ToInt16(report.Year),
                
            };

            var newVersion = new Entity.Version();
            newVersion.ControlFunction = _control;
            newVersion.DateEdit = curDate;
            newVersion.DateLastEdit = curDate;
            newVersion.Status = _status;



            // RowIndex records source order within a section, starting at zero: three block-1 rows
            // get 0, 1 and 2.
            var i = 0;
            foreach (ReportBlock1 item in report.RawDataBlock1)
            {
                var t1 = new Section1_TER();
                t1.PRZ1 = Convert.ToByte(item.Przplan);
                t1.PRZ2 = Convert.ToByte(item.Przitogmer);
                t1.PRZ3 = Convert.ToByte(item.Przitogo);
                // Empty or null text becomes null instead of throwing; any other text that does
                // not parse raises FormatException and aborts the whole import.
                t1.KodNapr = string.IsNullOrEmpty(item.Idnapres) ? null : (int?)Convert.ToInt32(item.Idnapres);
                t1.NumbEvent = item.Nppmer;
                t1.NameMeropr = item.NameEvent;

                t1.DateIntro = string.IsNullOrEmpty(item.Datevnedre) ? null : (DateTime?)Convert.ToDateTime(item.Datevnedre);
                // Decimal text goes through ReplaceSeparator first, then Convert.ToDecimal, which
                // parses using the current culture.
                t1.VolumeIntro = string.IsNullOrEmpty(item.Vol) ? null : (decimal?)Convert.ToDecimal(item.Vol.ReplaceSeparator());

                t1.ActualSaving = string.IsNullOrEmpty(item.Fec1) ? null : (decimal?)Convert.ToDecimal(item.Fec1.ReplaceSeparator());
                t1.AllCost = string.IsNullOrEmpty(item.Fec2) ? null : (decimal?)Convert.ToDecimal(item.Fec2.ReplaceSeparator());
                // Fz0 to Fz6 fill the seven funding fields in order, from NatBudgetFinance through
                // Other.
                t1.NatBudgetFinance = string.IsNullOrEmpty(item.Fz0) ? null : (decimal?)Convert.ToDecimal(item.Fz0.ReplaceSeparator());
                t1.InvestmentFunds = string.IsNullOrEmpty(item.Fz1) ? null : (decimal?)Convert.ToDecimal(item.Fz1.ReplaceSeparator());
                t1.NationalBudget = string.IsNullOrEmpty(item.Fz2) ? null : (decimal?)Convert.ToDecimal(item.Fz2.ReplaceSeparator());
                t1.LocalBudget = string.IsNullOrEmpty(item.Fz3) ? null : (decimal?)Convert.ToDecimal(item.Fz3.ReplaceSeparator());
                t1.Organization = string.IsNullOrEmpty(item.Fz4) ? null : (decimal?)Convert.ToDecimal(item.Fz4.ReplaceSeparator());
                t1.Credit = string.IsNullOrEmpty(item.Fz5) ? null : (decimal?)Convert.ToDecimal(item.Fz5.ReplaceSeparator());
                t1.Other = string.IsNullOrEmpty(item.Fz6) ? null : (decimal?)Convert.ToDecimal(item.Fz6.ReplaceSeparator());
                t1.RowIndex = i++;

                newVersion.Section1_TER.Add(t1);
            }

            // The counter is reset so that section 2 rows are numbered from zero, independently of
            // section 1.
            i = 0;
            foreach (ReportBlock2 item in report.RawDataBlock2)
            {
                var t2 = new Section2_MVT();
                t2.PRZ1 = Convert.ToByte(item.Przplan);
                t2.PRZ2 = Convert.ToByte(item.Przitogmer);
                t2.PRZ3 = Convert.ToByte(item.Przitogo);
                t2.KodNapr = string.IsNullOrEmpty(item.Idnapres) ? null : (int?)Convert.ToInt32(item.Idnapres);
                t2.NumbEvent = item.Nppmer;
                t2.NameMeropr = item.NameEvent;
                t2.DateIntro = string.IsNullOrEmpty(item.Datevnedre) ? null : (DateTime?)Convert.ToDateTime(item.Datevnedre);
                t2.KodFuelBefore = string.IsNullOrEmpty(item.Idvidtopld) ? null : (int?)Convert.ToInt32(item.Idvidtopld);
                t2.KodFuelAfter = string.IsNullOrEmpty(item.Idvidtoplp) ? null : (int?)Convert.ToInt32(item.Idvidtoplp);
                t2.VolumeIntro = string.IsNullOrEmpty(item.Voltopl) ? null : (decimal?)Convert.ToDecimal(item.Voltopl.ReplaceSeparator());
                t2.UsingMVT = string.IsNullOrEmpty(item.Stoimtopl) ? null : (decimal?)Convert.ToDecimal(item.Stoimtopl.ReplaceSeparator());
                t2.AllCosts = string.IsNullOrEmpty(item.Mvt) ? null : (decimal?)Convert.ToDecimal(item.Mvt.ReplaceSeparator());
                // The funding fields here are filled from one Fz index lower than in section 1:
                // InvestmentFunds comes from Fz1 there but from Fz0 here, and NatBudgetFinance
                // takes Stoimmvt instead.
                t2.NatBudgetFinance = string.IsNullOrEmpty(item.Stoimmvt) ? null : (decimal?)Convert.ToDecimal(item.Stoimmvt.ReplaceSeparator());
                t2.InvestmentFunds = string.IsNullOrEmpty(item.Fz0) ? null : (decimal?)Convert.ToDecimal(item.Fz0.ReplaceSeparator());
                t2.NationalBudget = string.IsNullOrEmpty(item.Fz1) ? null : (decimal?)Convert.ToDecimal(item.Fz1.ReplaceSeparator());
                t2.LocalBudget = string.IsNullOrEmpty(item.Fz2) ? null : (decimal?)Convert.ToDecimal(item.Fz2.ReplaceSeparator());
                t2.Organization = string.IsNullOrEmpty(item.Fz3) ? null : (decimal?)Convert.ToDecimal(item.Fz3.ReplaceSeparator());
                t2.Credit= string.IsNullOrEmpty(item.Fz4) ? null : (decimal?)Convert.ToDecimal(item.Fz4.ReplaceSeparator());
                t2.Other= string.IsNullOrEmpty(item.Fz5) ? null : (decimal?)Convert.ToDecimal(item.Fz5.ReplaceSeparator());
                t2.RowIndex = i++;
    

                newVersion.Section2_MVT.Add(t2);
            }

            
            // Exactly one plan row is created per import, even when every block-3 field is empty,
            // in which case all its values are null. A null ReportObjBlock3 throws
            // NullReferenceException.
            var plan = new Section3_Plan();
            plan.Plan1 = string.IsNullOrEmpty(report.ReportObjBlock3.Plan1)
                ? null
                : (decimal?)Convert.ToDecimal(report.ReportObjBlock3.Plan1.ReplaceSeparator());
            plan.Plan2 = string.IsNullOrEmpty(report.ReportObjBlock3.Plan2)
                            ? null
                            : (decimal?)Convert.ToDecimal(report.ReportObjBlock3.Plan2.ReplaceSeparator());
            plan.Plan3 = string.IsNullOrEmpty(report.ReportObjBlock3.Plan3)
                            ? null
                            : (decimal?)Convert.ToDecimal(report.ReportObjBlock3.Plan3.ReplaceSeparator());
            plan.Plan4 = string.IsNullOrEmpty(report.ReportObjBlock3.Plan4)
                            ? null
                            : (decimal?)Convert.ToDecimal(report.ReportObjBlock3.Plan4.ReplaceSeparator());


            plan.Fact1 = string.IsNullOrEmpty(report.ReportObjBlock3.Fakt1)
                           ? null
                           : (decimal?)Convert.ToDecimal(report.ReportObjBlock3.Fakt1.ReplaceSeparator());
            plan.Fact2 = string.IsNullOrEmpty(report.ReportObjBlock3.Fakt2)
                            ? null
                            : (decimal?)Convert.ToDecimal(report.ReportObjBlock3.Fakt2.ReplaceSeparator());
            plan.Fact3 = string.IsNullOrEmpty(report.ReportObjBlock3.Fakt3)
                            ? null
                            : (decimal?)Convert.ToDecimal(report.ReportObjBlock3.Fakt3.ReplaceSeparator());
            plan.Fact4 = string.IsNullOrEmpty(report.ReportObjBlock3.Fakt4)
                            ? null
                            : (decimal?)Convert.ToDecimal(report.ReportObjBlock3.Fakt4.ReplaceSeparator());

            // Completion percentages are parsed as float with Convert.ToSingle rather than as
            // decimal.
            plan.Complete1 = string.IsNullOrEmpty(report.ReportObjBlock3.Percent1)
                             ? null
                             : (float?)Convert.ToSingle(report.ReportObjBlock3.Percent1.ReplaceSeparator());
            plan.Complete2 = string.IsNullOrEmpty(report.ReportObjBlock3.Percent2)
                            ? null
                            : (float?)Convert.ToSingle(report.ReportObjBlock3.Percent2.ReplaceSeparator());
            plan.Complete3 = string.IsNullOrEmpty(report.ReportObjBlock3.Percent3)
                            ? null
                            : (float?)Convert.ToSingle(report.ReportObjBlock3.Percent3.ReplaceSeparator());
            plan.Complete4 = string.IsNullOrEmpty(report.ReportObjBlock3.Percent4)
                            ? null
                            : (float?)Convert.ToSingle(report.ReportObjBlock3.Percent4.ReplaceSeparator());

            newVersion.Section3_Plan.Add(plan);

            // The fifth and sixth plan/fact pairs of block 3 go to a single, separate task row.
            var task = new Section3_Task();

            task.YearTask = string.IsNullOrEmpty(report.ReportObjBlock3.Plan5)
                ? null
                : (decimal?) Convert.ToDecimal(report.ReportObjBlock3.Plan5.ReplaceSeparator());
            task.InFact = string.IsNullOrEmpty(report.ReportObjBlock3.Fakt5)
                          ? null
                          : (decimal?)Convert.ToDecimal(report.ReportObjBlock3.Fakt5.ReplaceSeparator());
            task.TargetYear = string.IsNullOrEmpty(report.ReportObjBlock3.Plan6)
                              ? null
                              : (decimal?)Convert.ToDecimal(report.ReportObjBlock3.Plan6.ReplaceSeparator());
            task.TargetFact = string.IsNullOrEmpty(report.ReportObjBlock3.Fakt6)
                            ? null
                            : (decimal?)Convert.ToDecimal(report.ReportObjBlock3.Fakt6.ReplaceSeparator());

            newVersion.Section3_Task.Add(task);

            // The report's last name, phone and email fields become the version's only comment.
            var comment = new Comment
            {
                FIO = report.LastName,
                NumbetPhone = report.Phone,
                Email = report.Email
            };

            newVersion.Comments.Add(comment);


            // Attaching the version links the whole graph to the report. The method builds it only
            // in memory and returns it, without filling DataTer or the other lists and without
            // persisting anything.
            CurrentReport.Versions.Add(newVersion);
            return CurrentReport;

        }
    }




}
