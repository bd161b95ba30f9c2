/*
 * Drives MainForm over two saved reports. The report grid lists them by organization code, the
 * version grid follows the selected report, and the delete button removes a whole report with its
 * versions after a Yes answer.
 */
using System.Linq;
using System.Windows.Forms;
using ERespondent.DAL;
using ERespondent.Entity;
using ERespondent.FRM;
using Xunit;
using Version = ERespondent.Entity.Version;

namespace ERespondent.Tests
{
    public class MainFormTests
    {
        /// <summary>Two saved reports, the second of them with two versions; the main window shown.</summary>
        private static MainForm WindowOfTwoReports()
        {
            var db = TestDb.Fresh();
            // Versions is filled by a collection initializer, so each report is saved together
            // with its versions.
            db.AddReport(new Report { KodOrganization = 100200300, Year = 2020, Quarter = 1, Versions = { new Version() } });
            db.AddReport(new Report { KodOrganization = 400500600, Year = 2020, Quarter = 2, Versions = { new Version(), new Version() } });
            db.Save();
            var window = new MainForm();
            window.Show();
            return window;
        }

        [Fact]
        public void ListsTheSavedReportsAndTheVersionsOfTheSelectedOne()
        {
            var window = WindowOfTwoReports();
            // Column 0 holds KodOrganization as a long, in the order the reports were saved.
            Assert.Equal(new object[] { 100200300L, 400500600L }, window.gridReports.Rows.Cast<DataGridViewRow>().Select(r => r.Cells[0].Value).ToArray());
            // The first report is selected at start, so its single version shows.
            Assert.Equal(1, window.gridVersions.Rows.Count);
            window.gridReports.CurrentCell = window.gridReports[0, 1];
            Assert.Equal(2, window.gridVersions.Rows.Count);
            window.Hide();
        }

        [Fact]
        public void DeleteReportRemovesAReportWithTwoVersionsAndLeavesTheOther()
        {
            var window = WindowOfTwoReports();
            window.gridReports.CurrentCell = window.gridReports[0, 1];
            // The toolbar item is found by its key; Answering returns true once the confirmation
            // titled with the window text has been answered Yes.
            Assert.True(TestDb.Answering(window.Text, DialogResult.Yes, () => window.toolStrip.Items["Удалить отчет"].PerformClick()));
            window.Hide();

            var db = new DbAccess();
            Assert.Equal(100200300L, db.GetAllReport().Single().KodOrganization);
            // The rereading context is expected to track exactly one version, the one belonging to
            // the remaining report.
            Assert.Single(db.Context.Versions.Local);
        }
    }
}
