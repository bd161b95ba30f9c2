/*
 * Copies a report version in two ways through DbAccess: into a brand-new report, or as an extra
 * version of the same report. Each method opens its own DbAccess, lets CopyVersion produce the
 * copy, adjusts it, and ends with Save. CopyAsNew also builds the new Report from the given code,
 * name, year and quarter. It drops rows whose direction is no longer valid through
 * Helper.DeleteObsoleteNapr and rewrites the organization code on the section rows. For years of
 * 2020 and later it also blanks the section 3 values.
 */
using System;
using ERespondent.DAL;
using ERespondent.Entity;
using Version = ERespondent.Entity.Version;

namespace ERespondent.CLS.UtilityFunction
{
    public class CopyEntity
    {
        private Version _origVersion;

        public CopyEntity(Version origVersion)
        {
            _origVersion = origVersion;
        }

        /// <summary>
        /// Any of the parameters may be null; each is stored on the report as given.
        /// </summary>
        public void CopyAsNew(long? newOkpo, string newNameOrg, Int16? newYear, Byte? newQuarter)
        {
            DbAccess dbAcc = new DbAccess();
            Report newReport = dbAcc.Context.Reports.Create();
            Version newVersion = dbAcc.CopyVersion(_origVersion);
            DateTime editTime = DateTime.Now;
            newReport.NameOrganization = newNameOrg;
            newReport.KodOrganization = newOkpo;
            newReport.Year = newYear;
            newReport.Quarter = newQuarter;
            newReport.Period = 1;
            newReport.Edit = editTime;
            newReport.Status = "Формирование";
            // The cleanup runs before the organization codes are rewritten, so the loops below
            // only touch the rows that remain.
            Helper.DeleteObsoleteNapr(newVersion);
            foreach (Section1_TER item in newVersion.Section1_TER)
            {
                item.KodOrganization = newOkpo;
            }
            foreach (Section2_MVT item in newVersion.Section2_MVT)
            {
                item.KodOrganization = newOkpo;
            }

            // Для отчетности 2020, в Разделе 4 - все показатели очищаются при копировании.
            if (Helper.Is2020Version(newReport.Year))
            {
                foreach (Section3_Plan item in newVersion.Section3_Plan)
                {
                    item.Complete1 = null;
                    item.Complete2 = null;
                    item.Complete3 = null;
                    item.Complete4 = null;
                    item.Fact1 = null;
                    item.Fact2 = null;
                    item.Fact3 = null;
                    item.Fact4 = null;
                    item.Plan1 = null;
                    item.Plan2 = null;
                    item.Plan3 = null;
                    item.Plan4 = null;
                }

                foreach (Section3_Task item in newVersion.Section3_Task)
                {
                    item.YearTask = null;
                    item.TargetYear = null;
                }
            }

            // This runs for every year, so plan rows get the new code even when their values were
            // left alone.
            foreach (Section3_Plan item in newVersion.Section3_Plan)
            {
                item.KodOrganization = newOkpo;
            }

            newVersion.DateEdit = editTime;
            newVersion.DateLastEdit = editTime;
            newVersion.Status = "Формирование";
            newVersion.ControlFunction = "Не пройден";
            newVersion.Agree = null;
            // The copy starts with no receipts and no agreement date, so it cannot look already
            // sent.
            newVersion.Tickets.Clear();
            newVersion.Report = newReport;
            // The version is linked both ways, then only the report is added to the context.
            newReport.Versions.Add(newVersion);
            dbAcc.AddReport(newReport);
            dbAcc.Save();

        }

        /// <summary>
        /// Adds a copy of the original version to the same report as its new version, with its own
        /// dates, not yet controlled and without agreement date or receipts.
        /// </summary>
        public void CopyDuplicate()
        {
            // Unlike CopyAsNew, this keeps every section row and value exactly as CopyVersion
            // returns them.
            DbAccess dbAcc = new DbAccess();
            Version newVersion = dbAcc.CopyVersion(_origVersion);
            DateTime editTime = DateTime.Now;
            newVersion.DateEdit = editTime;
            newVersion.DateLastEdit = editTime;
            newVersion.Status = "Формирование";
            newVersion.ControlFunction = "Не пройден";
            newVersion.Agree = null;
            newVersion.Tickets.Clear();
            dbAcc.AddVersion(newVersion);
            dbAcc.Save();
        }
    }
}
