/*
 * Checks ImportDb against an old SQLite database served on a local port. OldDatabase writes a
 * temporary file from the program's own Schema.sql plus seed rows. The test starts
 * SqlExpress.Server on that file, runs StartImport, stops the server and rereads the new database.
 * The assertions pin what the import brings over: only the quarter 2 report with both its
 * versions, rows whose PRZ values are not all zero, fuel codes mapped through TypeFuelEnergy, some
 * columns scaled by 100, section 3, tickets, comments and every OKPO row.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ERespondent.DAL;
using ERespondent.DataBaseImport;
using Mono.Data.Sqlite;
using Xunit;

namespace ERespondent.Tests
{
    public class ImportDbTests
    {
        /// <summary>
        /// An old database made with the program's schema: a 2016 Q2 report with two versions
        /// (rows in sections 1 and 2, one row with all PRZ 0, section 3, a ticket, a comment), a
        /// 2016 Q3 report, a 2016 Q4 report with no versions and two OKPO rows. Fuel codes are
        /// TypeFuelEnergy keys (1 = 100, 4 = 400).
        /// </summary>
        private static string OldDatabase()
        {
            // A GUID in the file name gives each run its own file.
            string path = Path.Combine(Path.GetTempPath(), "eresp-old-" + Guid.NewGuid().ToString("N") + ".db");
            using (var connection = new SqliteConnection("Data Source=" + path))
            {
                connection.Open();
                var command = connection.CreateCommand();
                // Schema.sql is read from the test output folder and the inserts are appended to
                // it, so a single ExecuteNonQuery builds the whole file.
                command.CommandText = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DAL", "Schema.sql")) + @"
                    INSERT INTO Reports VALUES (1, 100200307, 'Old', 2016, 2, 1, '2016-07-10 10:00:00', 'Отправлен');
                    INSERT INTO Reports VALUES (2, 100200307, 'Old', 2016, 3, 1, '2016-10-10 10:00:00', 'Формирование');
                    INSERT INTO Reports VALUES (3, 100200307, 'Old', 2016, 4, 1, '2017-01-10 10:00:00', 'Формирование');
                    INSERT INTO Version VALUES (1, 1, '2016-07-01 09:00:00', '2016-07-05 09:00:00', 'Отправлен', 'Пройден', '2016-07-06 12:00:00');
                    INSERT INTO Version VALUES (2, 1, '2016-07-08 09:00:00', '2016-07-09 09:00:00', 'Формирование', 'Не пройден', NULL);
                    INSERT INTO Version VALUES (3, 2, '2016-10-01 09:00:00', '2016-10-02 09:00:00', 'Формирование', 'Не пройден', NULL);
                    INSERT INTO Section1_TER (VersionId, KodOrganization, PRZ1, PRZ2, PRZ3, KodNapr, NameMeropr, VolumeIntro, AllCost, Organization)
                        VALUES (1, 100200307, 1, 0, 0, 1100, 'Котел', 12.5, 12.5, 11);
                    INSERT INTO Section1_TER (VersionId, PRZ1, PRZ2, PRZ3, NameMeropr) VALUES (1, 0, 0, 0, 'Пустая');
                    INSERT INTO Section1_TER (VersionId, PRZ1, PRZ2, PRZ3, NameMeropr) VALUES (2, 1, 0, 0, 'Вторая версия');
                    INSERT INTO Section2_MVT (VersionId, PRZ1, PRZ2, PRZ3, KodFuelBefore, KodFuelAfter, UsingMVT, AllCosts) VALUES (1, 1, 0, 0, 1, 4, 4.5, 3.4);
                    INSERT INTO Section3_Plan (VersionId, Plan1, Plan4) VALUES (1, 10, 2.5);
                    INSERT INTO Section3_Task (VersionId, YearTask) VALUES (1, 100);
                    INSERT INTO Ticket (idVersion, Okpo, FinalResultAsBoolean, FinalResult) VALUES (1, '100200307', 1, 'Принят');
                    INSERT INTO Comments (VersionId, FIO) VALUES (1, 'Сидоров');
                    INSERT INTO Section1_TER (VersionId, PRZ1, PRZ2, PRZ3, NameMeropr) VALUES (3, 1, 0, 0, 'Третий квартал');
                    INSERT INTO OKPO (CodeOKPO, NameOrganization) VALUES (100200307, 'Old'), (500600700, 'Other');";
                command.ExecuteNonQuery();
            }
            return path;
        }

        [Fact]
        public void OldSecondQuarterReportsAndOkpoComeOverThroughTheStandInServer()
        {
            var server = SqlExpress.Server.Start(OldDatabase(), 14331);
            try
            {
                TestDb.Fresh();
                // Answering is given the error box title and an OK answer, and the test expects it
                // to return false, meaning no such box was answered during the import.
                Assert.False(TestDb.Answering("Ошибка", DialogResult.OK, new ImportDb().StartImport));
            }
            finally
            {
                // Stopped in finally so the port is released even when the import throws.
                server.Stop();
            }

            var db = new DbAccess();
            var report = db.GetAllReport().Single();
            // Only the quarter 2 report arrives; the quarter 3 report and the quarter 4 report
            // with no versions are not imported.
            Assert.Equal((byte)2, report.Quarter);
            Assert.Equal(2, report.Versions.Count);
            // Version 1 is the one whose Agree is set.
            var first = report.Versions.Single(v => v.Agree != null);
            // The row with all PRZ values 0 is left out, so one row remains.
            var row = first.Section1_TER.Single();
            Assert.Equal("Котел", row.NameMeropr);
            Assert.Equal(12.5m, row.VolumeIntro);
            // AllCost 12.5 comes in as 1250 and Organization 11 as 1100, while VolumeIntro keeps
            // 12.5.
            Assert.Equal(1250m, row.AllCost);
            Assert.Equal(1100m, row.Organization);
            var fuel = first.Section2_MVT.Single();
            // Fuel keys 1 and 4 become codes 100 and 400; AllCosts 3.4 becomes 340, while UsingMVT
            // stays 4.5.
            Assert.Equal(100, fuel.KodFuelBefore);
            Assert.Equal(400, fuel.KodFuelAfter);
            Assert.Equal(4.5m, fuel.UsingMVT);
            Assert.Equal(340m, fuel.AllCosts);
            Assert.Equal(10m, first.Section3_Plan.Single().Plan1);
            // Plan4 2.5 becomes 250, while Plan1 stays 10.
            Assert.Equal(250m, first.Section3_Plan.Single().Plan4);
            Assert.Equal(100m, first.Section3_Task.Single().YearTask);
            Assert.True(first.Tickets.Single().FinalResultAsBoolean);
            Assert.Equal("Сидоров", first.Comments.Single().FIO);
            Assert.Equal(new long?[] { 100200307, 500600700 }, db.GetAllOKPO().Select(o => o.CodeOKPO).OrderBy(c => c).ToArray());
        }
    }
}
