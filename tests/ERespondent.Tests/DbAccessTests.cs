/*
 * Exercises DbAccess directly: creating a report and reading it back, keeping OKPO codes unique,
 * removing versions and cancelling unsaved work. Create builds a 2020 quarter 2 report and writes
 * a plan, a task and a comment value through the out objects before any save. Every check rereads
 * with a new DbAccess, so a value counts only if Save wrote it.
 */
using System;
using System.ComponentModel;
using System.Linq;
using ERespondent.DAL;
using ERespondent.Entity;
using Xunit;
using Version = ERespondent.Entity.Version;

namespace ERespondent.Tests
{
    public class DbAccessTests
    {
        private static Version Create(DbAccess db, string okpo, out BindingList<Section1_TER>[] s1)
        {
            BindingList<Section2_MVT>[] s2;
            Section3_Plan plan;
            Section3_Task task;
            Comment comment;
            // The plan, task and comment objects are already attached to the version, so setting
            // their fields here is enough for the next Save to store them.
            var version = db.CreateReport(okpo, "Организация " + okpo, "2020", "2", out s1, out s2, out plan, out task, out comment);
            plan.Plan1 = 12.5m;
            task.YearTask = 7m;
            comment.FIO = "Иванов";
            return version;
        }

        [Fact]
        public void CreatedReportIsReadBackWithItsVersionPlanTaskAndComment()
        {
            BindingList<Section1_TER>[] s1;
            var db = TestDb.Fresh();
            int id = Create(db, "100200300", out s1).VersionId;
            db.Save();

            var reread = new DbAccess();
            // The code string comes back as a long KodOrganization and the year as a short; a new
            // version starts with ControlFunction "Не пройден".
            var report = reread.GetAllReport().Single();
            Assert.Equal(100200300L, report.KodOrganization);
            Assert.Equal((short)2020, report.Year);
            var version = report.Versions.Single();
            Assert.Equal("Не пройден", version.ControlFunction);
            Assert.Equal(12.5m, version.Section3_Plan.Single().Plan1);
            Assert.Equal(7m, version.Section3_Task.Single().YearTask);
            Assert.Equal("Иванов", version.Comments.Single().FIO);
        }

        [Fact]
        public void OkpoCodesStayUnique()
        {
            var db = TestDb.Fresh();
            db.GetAllOKPO();
            db.AddOkpo(new OKPO { CodeOKPO = 1, NameOrganization = "Первая" });
            db.AddOkpo(new OKPO { CodeOKPO = 2, NameOrganization = "Вторая" });
            // Changing code 1 to the code 2 that another entry holds throws ApplicationException
            // and changes nothing, while renaming and keeping code 1 is allowed.
            Assert.Throws<ApplicationException>(() => db.UpdateOkpo(1, new OKPO { CodeOKPO = 2, NameOrganization = "Первая" }));
            db.UpdateOkpo(1, new OKPO { CodeOKPO = 1, NameOrganization = "Новое имя" });
            db.Save();

            var names = new DbAccess().GetAllOKPO().OrderBy(o => o.CodeOKPO).Select(o => o.NameOrganization).ToArray();
            // Ordered by code: the renamed entry 1, then entry 2.
            Assert.Equal(new[] { "Новое имя", "Вторая" }, names);
        }

        [Fact]
        public void RemovingTheLastVersionRemovesTheReport()
        {
            BindingList<Section1_TER>[] s1;
            var db = TestDb.Fresh();
            var only = Create(db, "100200300", out s1);
            var first = Create(db, "400500600", out s1);
            db.Save();
            // A second version is added to the second report and saved, so that report has two
            // versions.
            var second = new Version { ReportId = first.ReportId, Status = "Формирование" };
            db.AddVersion(second);
            db.Save();

            // Removing the only version of the first report takes the report with it; removing one
            // of two versions leaves the second report with its first version.
            db.RemoveVersion(only);
            db.RemoveVersion(second);
            db.Save();

            var reports = new DbAccess().GetAllReport();
            var left = Assert.Single(reports);
            Assert.Equal(400500600L, left.KodOrganization);
            Assert.Equal(first.VersionId, left.Versions.Single().VersionId);
        }

        [Fact]
        public void CancelChangesTakesTheCreatedReportOut()
        {
            BindingList<Section1_TER>[] s1;
            var db = TestDb.Fresh();
            Create(db, "100200300", out s1);
            // CancelChanges discards the unsaved report, so HasChanges is false and the following
            // Save writes nothing.
            db.CancelChanges();
            Assert.False(db.HasChanges());
            db.Save();
            Assert.Empty(new DbAccess().GetAllReport());

            // A cancel after a save and the opening of another version leaves both reports.
            var opened = Create(db, "400500600", out s1);
            Create(db, "100200300", out s1);
            db.Save();
            BindingList<Section2_MVT>[] s2;
            Section3_Plan plan;
            Section3_Task task;
            Comment comment;
            // Opening a saved version and then cancelling must not undo the earlier Save, so both
            // reports still have one version each.
            db.OpenReport(opened.VersionId, out s1, out s2, out plan, out task, out comment);
            db.CancelChanges();
            db.Save();
            Assert.Equal(2, new DbAccess().GetAllReport().Count(r => r.Versions.Count == 1));
        }
    }
}
