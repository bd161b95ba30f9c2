/*
 * Turns one Version entity into an XML report tree: one "row" element for each section 1 and
 * section 2 record, a single section 3 row, and report header attributes under a root element.
 * MakeGraph is the only public entry. It sorts each section's records by RowIndex and passes each
 * one to a per-section builder, which appends a "row" element to that section's list. It then
 * wraps the three lists in ROW_DATA inside REPORT. Column attributes are named "I" plus an enum
 * value, so the enums fix the attribute names.
 */
using ERespondent.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Xml.Linq;
using Version = ERespondent.Entity.Version;

namespace ERespondent.CLS.XML
{
    class XmlCompile
    {
        private Version _version;
        /// <summary>
        /// Maximum number of characters kept from NumbEvent. A 12-character value such as
        /// "AB-12345678X" is cut to "AB-1234567" and then trimmed.
        /// </summary>
        private int numbEventLength = 10;
        /// <summary>
        /// Short date pattern of the ru-RU culture, used for every DateIntro attribute so the date
        /// layout comes from this pattern rather than from the machine's current culture.
        /// </summary>
        private string datePatternRU = new CultureInfo("ru-RU").DateTimeFormat.ShortDatePattern;

        /// <summary>
        /// Each value becomes an attribute name suffix; CodeDir writes "I101". Changing a number
        /// renames the attribute in the output.
        /// </summary>
        private enum IdColS1
        {
            CodeDir = 101,
            NumbEvent = 102,
            DateIntro = 103,
            VolIntro = 104,
            ActSaving = 105,
            AllCost = 106,
            NatBudgetFin = 107,
            InvFunds = 108,
            NatBudget = 109,
            LocalBudget = 110,
            Org = 111,
            Credit = 112,
            Other =113
        }

        /// <summary>
        /// No member has the value 205, so section 2 rows never carry an I205 attribute.
        /// </summary>
        private enum IdColS2
        {
            CodeDir = 201,
            NumbEvent = 202,
            DateIntro = 203,
            VolIntro = 204,
            CodeFuelBefore = 206,
            CodeFuelAfter = 207,
            UsingMvt = 208,
            AllCost = 209,
            NatBudgetFin = 210,
            InvFunds = 211,
            NatBudget = 212,
            LocalBudget = 213,
            Org = 214,
            Credit = 215,
            Other = 216
        }

        /// <summary>
        /// The tens digit picks plan (0), fact (1) or percent (2), and the units digit picks the
        /// period, so Fact3 is 313. Attributes are written in the order used by
        /// CreateXmlElementsSection3, not the order declared here.
        /// </summary>
        private enum IdColS3
        {
            Plan1 = 301,
            Fact1 = 311,
            Percent1 = 321,
            Plan2 = 302,
            Fact2 = 312,
            Percent2 = 322,
            Plan3 = 303,
            Fact3 = 313,
            Percent3 = 323,
            Plan4 = 304,
            Fact4 = 314,
            Percent4 = 324,
            YearTask = 305,
            InFact = 315,
            TargetYear = 306,
            TargetFact = 316
        }

        public XmlCompile(Version version)
        {
            _version = version;
        }

        /// <summary>
        /// Builds a new tree on every call from the current contents of _version. Nothing is
        /// cached, so changes to the version appear in the next call.
        /// </summary>
        public XElement MakeGraph()
        {
            var rowIndex = 0;
            var lsRowDataS1 = new List<XNode>();
            var lsRowDataS2 = new List<XNode>();
            var lsRowDataS3 = new List<XNode>();

            // Output order follows RowIndex. OrderBy is stable, so rows with equal RowIndex keep
            // their collection order.
            foreach (var row in _version.Section1_TER.OrderBy(col => col.RowIndex))
            {
                CreateXmlElementsSection1(lsRowDataS1, row, rowIndex);
                rowIndex++;
            }
            // Section 2 counts from zero on its own and does not continue from section 1.
            rowIndex = 0;
            foreach (var row in _version.Section2_MVT.OrderBy(col => col.RowIndex))
            {
                CreateXmlElementsSection2(lsRowDataS2, row, rowIndex);
                rowIndex++;
            }

            //Разделы 3
            CreateXmlElementsSection3(lsRowDataS3, _version.Section3_Plan.SingleOrDefault(), _version.Section3_Task.SingleOrDefault());

            // Sections always appear in the order S1, S2, S3. A section with no records still
            // yields an empty element.
            var rowData = new XElement("ROW_DATA",
                new XElement("RD_S1", lsRowDataS1),
                new XElement("RD_S2", lsRowDataS2),
                new XElement("RD_S3", lsRowDataS3));


            //Отчет
            var reportChild = new XElement("REPORT",
             new XElement("DESCRIPTION_REPORT",
                new XAttribute("CODE", _version.Report.KodOrganization.ToString().PadLeft(12, '0')),
                new XAttribute("NO", _version.Report.NameOrganization ?? ""),
                new XAttribute("YEAR", _version.Report.Year),
                new XAttribute("QUARTER", _version.Report.Quarter),
                new XAttribute("PHASE", _version.Report.Period),
                new XAttribute("TYPE", 1),
                new XAttribute("LAST_NAME", _version.Comments.SingleOrDefault().FIO),
                new XAttribute("PHONE", _version.Comments.SingleOrDefault().NumbetPhone),
                new XAttribute("EMAIL", _version.Comments.SingleOrDefault().Email ?? "")),
                rowData);

            //Корневой элемент
            var rootElem = new XElement("REROPT_ROOT");

            // In REPORT, CODE is the organization code left-padded with zeros to 12 characters, so
            // 12345 becomes "000000012345". LAST_NAME, PHONE and EMAIL read the Comments record
            // through SingleOrDefault. An empty collection gives null and the property access
            // throws; more than one entry makes SingleOrDefault throw.
            rootElem.Add(reportChild);
            return rootElem;
        }

        /// <summary>
        /// Writes exactly one row with NR fixed at 1. plan and task are dereferenced with no null
        /// check, so both must be present. If either collection is empty in MakeGraph, null arrives
        /// here and the call throws.
        /// </summary>
        private void CreateXmlElementsSection3(List<XNode> s3, Section3_Plan plan, Section3_Task task)
        {
            // Each value falls back to 0 when null and is rounded to 2 places, so 12.3456 becomes
            // 12.35. The percent attributes take the Complete fields.
            s3.Add(new XElement("row",
                new XAttribute("NR", 1),
                new XAttribute("I" + (int)IdColS3.Plan1, Math.Round(plan.Plan1 ?? 0, 2)),
                new XAttribute("I" + (int)IdColS3.Fact1, Math.Round(plan.Fact1 ?? 0, 2)),
                new XAttribute("I" + (int)IdColS3.Percent1, Math.Round(plan.Complete1 ?? 0, 2)),
                new XAttribute("I" + (int)IdColS3.Plan2, Math.Round(plan.Plan2 ?? 0, 2)),
                new XAttribute("I" + (int)IdColS3.Fact2, Math.Round(plan.Fact2 ?? 0, 2)),
                new XAttribute("I" + (int)IdColS3.Percent2, Math.Round(plan.Complete2 ?? 0, 2)),
                new XAttribute("I" + (int)IdColS3.Plan3, Math.Round(plan.Plan3 ?? 0, 2)),
                new XAttribute("I" + (int)IdColS3.Fact3, Math.Round(plan.Fact3 ?? 0, 2)),
                new XAttribute("I" + (int)IdColS3.Percent3, Math.Round(plan.Complete3 ?? 0, 2)),
                new XAttribute("I" + (int)IdColS3.Plan4, Math.Round(plan.Plan4 ?? 0, 2)),
                new XAttribute("I" + (int)IdColS3.Fact4, Math.Round(plan.Fact4 ?? 0, 2)),
                new XAttribute("I" + (int)IdColS3.Percent4, Math.Round(plan.Complete4 ?? 0, 2)),
                new XAttribute("I" + (int)IdColS3.YearTask, Math.Round(task.YearTask ?? 0, 2)),
                new XAttribute("I" + (int)IdColS3.InFact, Math.Round(task.InFact ?? 0, 2)),
                new XAttribute("I" + (int)IdColS3.TargetYear, Math.Round(task.TargetYear ?? 0, 2)),
                new XAttribute("I" + (int)IdColS3.TargetFact, Math.Round(task.TargetFact ?? 0, 2))
            ));
        }

        /// <summary>
        /// Mirrors CreateXmlElementsSection1 but writes fuel codes and UsingMVT in place of actual
        /// saving. NR comes from PRZ1, not from rowIndex.
        /// </summary>
        private void CreateXmlElementsSection2(List<XNode> s2, Section2_MVT row, int rowIndex)
        {
            // The M attribute carries NameMeropr only when this type is 1; for any other type it
            // is an empty string.
            var rowType = CheckRowExt.CheckRowType(row);
            // Null or empty NumbEvent gives "". A missing DateIntro gives "" because Nullable
            // ToString returns an empty string without a value. Money columns round to whole units
            // with Math.Round's default half-to-even rule, so 1234.5 becomes 1234 and 1235.5
            // becomes 1236.
            s2.Add(new XElement("row",
                new XAttribute("NR", row.PRZ1),
                new XAttribute("RT", rowType),
                new XAttribute("M", rowType == 1 ? row.NameMeropr ?? "" : ""),
                new XAttribute("I" + (int)IdColS2.CodeDir, row.KodNapr ?? 0),
                new XAttribute("I" + (int)IdColS2.NumbEvent, String.IsNullOrEmpty(row.NumbEvent) ? "" : (row.NumbEvent.Length <= numbEventLength ? row.NumbEvent : row.NumbEvent.Substring(0, numbEventLength)).Trim()),
                new XAttribute("I" + (int)IdColS2.DateIntro, row.DateIntro.HasValue ? row.DateIntro.Value.Date.ToString(datePatternRU) : row.DateIntro.ToString()),
                new XAttribute("I" + (int)IdColS2.VolIntro, Math.Round(row.VolumeIntro ?? 0, 2)),
                new XAttribute("I" + (int)IdColS2.CodeFuelBefore, row.KodFuelBefore ?? 0),
                new XAttribute("I" + (int)IdColS2.CodeFuelAfter, row.KodFuelAfter ?? 0),
                new XAttribute("I" + (int)IdColS2.UsingMvt, Math.Round(row.UsingMVT ?? 0, 2)),
                new XAttribute("I" + (int)IdColS2.AllCost, Math.Round(row.AllCosts ?? 0, 0)),
                new XAttribute("I" + (int)IdColS2.NatBudgetFin, Math.Round(row.NatBudgetFinance ?? 0, 0)),
                new XAttribute("I" + (int)IdColS2.InvFunds, Math.Round(row.InvestmentFunds ?? 0, 0)),
                new XAttribute("I" + (int)IdColS2.NatBudget, Math.Round(row.NationalBudget ?? 0, 0)),
                new XAttribute("I" + (int)IdColS2.LocalBudget, Math.Round(row.LocalBudget ?? 0, 0)),
                new XAttribute("I" + (int)IdColS2.Org, Math.Round(row.Organization ?? 0, 0)),
                new XAttribute("I" + (int)IdColS2.Credit, Math.Round(row.Credit ?? 0, 0)),
                new XAttribute("I" + (int)IdColS2.Other, Math.Round(row.Other ?? 0, 0))
            ));
        }

        /// <summary>
        /// Builds one section 1 row from a record; called once per record in RowIndex order. NR is
        /// copied from PRZ1, so its numbering is whatever the records hold.
        /// </summary>
        private void CreateXmlElementsSection1(List<XNode> s1, Section1_TER row, int rowIndex)
        {
            // Same type check as section 2. Type 1 is the only case where NameMeropr is written to
            // M, with a null name becoming "".
            var rowType = CheckRowExt.CheckRowType(row);
            // Volume and actual saving keep 2 decimal places. Cost and funding columns are rounded
            // to 0 places, so 99.5 becomes 100 and 98.5 becomes 98 under half-to-even rounding.
            // KodNapr falls back to 0 when null.
            s1.Add(new XElement("row",
                    new XAttribute("NR", row.PRZ1),
                    new XAttribute("RT", rowType),
                    new XAttribute("M", rowType == 1 ? row.NameMeropr ?? "" : ""),
                    new XAttribute("I" + (int)IdColS1.CodeDir, row.KodNapr ?? 0),
                    new XAttribute("I" + (int)IdColS1.NumbEvent, String.IsNullOrEmpty(row.NumbEvent) ? "" : (row.NumbEvent.Length <= numbEventLength ? row.NumbEvent : row.NumbEvent.Substring(0, numbEventLength)).Trim()),
                    new XAttribute("I" + (int)IdColS1.DateIntro, row.DateIntro.HasValue ? row.DateIntro.Value.Date.ToString(datePatternRU) : row.DateIntro.ToString()),
                    new XAttribute("I" + (int)IdColS1.VolIntro, Math.Round(row.VolumeIntro ?? 0, 2)),
                    new XAttribute("I" + (int)IdColS1.ActSaving, Math.Round(row.ActualSaving ?? 0, 2)),
                    new XAttribute("I" + (int)IdColS1.AllCost, Math.Round(row.AllCost ?? 0, 0)),
                    new XAttribute("I" + (int)IdColS1.NatBudgetFin, Math.Round(row.NatBudgetFinance ?? 0, 0)),
                    new XAttribute("I" + (int)IdColS1.InvFunds, Math.Round(row.InvestmentFunds ?? 0, 0)),
                    new XAttribute("I" + (int)IdColS1.NatBudget, Math.Round(row.NationalBudget ?? 0, 0)),
                    new XAttribute("I" + (int)IdColS1.LocalBudget, Math.Round(row.LocalBudget ?? 0, 0)),
                    new XAttribute("I" + (int)IdColS1.Org, Math.Round(row.Organization ?? 0, 0)),
                    new XAttribute("I" + (int)IdColS1.Credit, Math.Round(row.Credit ?? 0, 0)),
                    new XAttribute("I" + (int)IdColS1.Other, Math.Round(row.Other ?? 0, 0))
                ));
        }
    }
}
