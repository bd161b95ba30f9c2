/*
 * Checks CopyEntity on a saved report. CopyAsNew makes a report for another organization, year and
 * quarter, and CopyDuplicate adds a version to the same report. Report2019 builds the source
 * through DbAccess.CreateReport, fills table 3 of section 1 and section 3, and saves it. Each test
 * then runs the copy and rereads through a new DbAccess, so only stored data is checked. The
 * expectations fix which rows and section 3 values survive a copy into a later year and which are
 * kept when the year stays the same.
 */
using System.ComponentModel;
using System.Linq;
using ERespondent.CLS.UtilityFunction;
using ERespondent.DAL;
using ERespondent.Entity;
using Xunit;
using Version = ERespondent.Entity.Version;

namespace ERespondent.Tests
{
    public class CopyEntityTests
    {
        /// <summary>
        /// A 2019 report: a row of a direction the list no longer has (9999) with a code-0 row
        /// after it, a row of a known direction, a code row and a total row; plan and task filled.
        /// </summary>
        private static Version Report2019()
        {
            var db = TestDb.Fresh();
            BindingList<Section1_TER>[] s1;
            BindingList<Section2_MVT>[] s2;
            Section3_Plan plan;
            Section3_Task task;
            Comment comment;
            // CreateReport takes the code, year and quarter as strings and hands back, through out
            // parameters, the lists and section 3 objects it attached to the version; values set
            // on them before Save are stored with it.
            var version = db.CreateReport("100200300", "Старая", "2019", "4", out s1, out s2, out plan, out task, out comment);
            int index = 0;
            // Rows get RowIndex 0 to 4 in this order, so the code-0 row sits directly after the
            // 9999 row; s1[2] is table 3, whose rows carry PRZ1 3.
            foreach (var row in new[]
            {
                new Section1_TER { KodNapr = 9999, NameMeropr = "Устаревшее" },
                new Section1_TER { KodNapr = 0, NameMeropr = "Продолжение" },
                new Section1_TER { KodNapr = 1100, NameMeropr = "Котел" },
                new Section1_TER { KodNapr = 1200, NameMeropr = "Топливо", PRZ2 = 1 },
                new Section1_TER { NameMeropr = "Всего по разделу 1", PRZ3 = 1 }
            })
            {
                row.RowIndex = index++;
                s1[2].Add(row);
            }
            plan.Plan1 = 10;
            plan.Fact1 = 9;
            plan.Complete1 = 90;
            task.YearTask = 100;
            task.InFact = 50;
            task.TargetYear = 5;
            db.Save();
            return version;
        }

        [Fact]
        public void CopyInto2020DropsObsoleteAndTotalRowsAndClearsThePlan()
        {
            var original = Report2019();
            // Copies into quarter 1 of 2020 under a new organization code.
            new CopyEntity(original).CopyAsNew(400500600, "Новая", 2020, 1);

            var db = new DbAccess();
            var copy = db.GetAllReport().Single(r => r.Year == 2020).Versions.Single();
            // Of the five rows only the known direction survives. The 9999 row and the code-0 row
            // after it, the PRZ2 code row and the PRZ3 total row are all dropped.
            Assert.Equal(new[] { "Котел" }, copy.Section1_TER.Select(r => r.NameMeropr).ToArray());
            Assert.All(copy.Section1_TER, r => Assert.Equal(400500600L, r.KodOrganization));
            Assert.Equal(400500600L, copy.Section3_Plan.Single().KodOrganization);
            // Plan and task figures are cleared for the new year, except InFact, which keeps its
            // 50.
            Assert.Null(copy.Section3_Plan.Single().Plan1);
            Assert.Null(copy.Section3_Plan.Single().Complete1);
            Assert.Null(copy.Section3_Task.Single().YearTask);
            Assert.Null(copy.Section3_Task.Single().TargetYear);
            Assert.Equal(50m, copy.Section3_Task.Single().InFact);
            Assert.Equal("Формирование", copy.Status);
            Assert.Null(copy.Agree);

            // The source report is left untouched.
            var kept = db.GetAllReport().Single(r => r.Year == 2019).Versions.Single();
            Assert.Equal(5, kept.Section1_TER.Count);
            Assert.Equal(10m, kept.Section3_Plan.Single().Plan1);
        }

        [Fact]
        public void CopyInto2019KeepsThePlan()
        {
            // Same year and quarter as the source, so plan and task values carry over.
            new CopyEntity(Report2019()).CopyAsNew(400500600, "Новая", 2019, 4);
            var copy = new DbAccess().GetAllReport().Single(r => r.KodOrganization == 400500600).Versions.Single();
            Assert.Equal(10m, copy.Section3_Plan.Single().Plan1);
            Assert.Equal(100m, copy.Section3_Task.Single().YearTask);
        }

        [Fact]
        public void NewVersionCopiesTheRowsIntoTheSameReport()
        {
            var original = Report2019();
            new CopyEntity(original).CopyDuplicate();

            var report = new DbAccess().GetAllReport().Single();
            // The duplicate lands in the same report, keeps all five rows and the task values, and
            // its control state starts as not passed.
            Assert.Equal(2, report.Versions.Count);
            var added = report.Versions.Single(v => v.VersionId != original.VersionId);
            Assert.Equal(5, added.Section1_TER.Count);
            Assert.Equal("Не пройден", added.ControlFunction);
            Assert.Equal(100m, added.Section3_Task.Single().YearTask);
        }
    }
}
