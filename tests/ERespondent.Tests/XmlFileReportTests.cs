/*
 * Tests three paths for report files: reading the sample XML into an imported report, refusing a
 * file of the wrong shape, and writing a stored version back out as XML. Report4Energo.Load reads
 * the file, and XmlFileReport.ImportReport turns it into a report with one version holding its
 * section rows, plan, task and comments. The export test stores that report in a fresh test
 * database, exports the version by id through MainForm.Export, and reads the output back with LINQ
 * to XML.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using ERespondent.CLS.Parser;
using ERespondent.CLS.XML;
using ERespondent.DAL;
using ERespondent.FRM;
using Xunit;

namespace ERespondent.Tests
{
    public class XmlFileReportTests
    {
        /// <summary>
        /// The sample is resolved against the test output folder, not the current directory, so it
        /// must be copied there with the build.
        /// </summary>
        private static readonly string Sample = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "report.xml");

        [Fact]
        public void SampleFileBecomesAnImportedReport()
        {
            var report = new XmlFileReport().ImportReport(Report4Energo.Load(Sample));
            Assert.Equal(100200300L, report.KodOrganization);
            Assert.Equal((byte)2, report.Quarter);
            var version = report.Versions.Single();
            Assert.Equal("Импортирован", version.Status);
            Assert.Equal("Пройден", version.ControlFunction);

            // The rows are sorted by RowIndex because the test does not rely on the order of the
            // collection; the sample yields indexes 0 and 1.
            var rows = version.Section1_TER.OrderBy(r => r.RowIndex).ToList();
            Assert.Equal(new int?[] { 0, 1 }, rows.Select(r => r.RowIndex).ToArray());
            Assert.Equal(12.5m, rows[0].VolumeIntro);
            Assert.Equal(3.25m, rows[0].ActualSaving);
            Assert.Equal(100m, rows[0].NatBudgetFinance);
            // The test expects values missing from the file to stay null rather than become zero.
            Assert.Null(rows[0].InvestmentFunds);
            Assert.Equal(new DateTime(2020, 4, 15), rows[0].DateIntro);
            Assert.Null(rows[1].KodNapr);
            Assert.Equal((byte)1, rows[1].PRZ3);

            var fuel = version.Section2_MVT.Single();
            Assert.Equal(8.5m, fuel.VolumeIntro);
            Assert.Equal(4.5m, fuel.UsingMVT);
            Assert.Equal(900m, fuel.AllCosts);
            Assert.Equal(50m, fuel.NatBudgetFinance);
            Assert.Equal(60m, fuel.InvestmentFunds);
            Assert.Equal(20m, fuel.Other);
            Assert.Equal(400, fuel.KodFuelAfter);

            Assert.Equal(90.5m, version.Section3_Plan.Single().Fact1);
            Assert.Null(version.Section3_Plan.Single().Plan2);
            Assert.Equal(500m, version.Section3_Task.Single().YearTask);
            Assert.Equal("Петров П.П.", version.Comments.Single().FIO);
        }

        [Fact]
        public void AFileThatIsNotSuchAReportIsRefused()
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, "<Report><Code>1</Code></Report>");
            // Load must throw rather than return a half-filled report when the root lacks the
            // expected report structure.
            Assert.Throws<InvalidOperationException>(() => Report4Energo.Load(path));
        }

        [Fact]
        public void ExportedVersionHoldsItsRowsPlanTaskCommentAndReport()
        {
            // A fresh database makes sure the Single calls below see only the report added here.
            var db = TestDb.Fresh();
            db.AddReport(new XmlFileReport().ImportReport(Report4Energo.Load(Sample)));
            db.Save();
            string path = Path.GetTempFileName();
            MainForm.Export(db.GetAllReport().Single().Versions.Single().VersionId, path);

            var file = XElement.Load(path);
            Assert.Equal(2, file.Element("DataTer").Elements("Section1_TER").Count());
            Assert.Equal("Перевод на торф", (string)file.Element("DataMvt").Element("Section2_MVT").Element("NameMeropr"));
            // Decimals are written as plain text, so the plan value 100 appears as "100".
            Assert.Equal("100", (string)file.Element("DataPlan").Element("Section3_Plan").Element("Plan1"));
            Assert.Equal("500", (string)file.Element("DataTask").Element("Section3_Task").Element("YearTask"));
            Assert.Equal("Петров П.П.", (string)file.Element("Comments").Element("Comment").Element("FIO"));
            Assert.Equal("100200300", (string)file.Element("CurrentReport").Element("KodOrganization"));
            // The exported report element carries no Versions child; the version's data appears
            // only in the sections above it.
            Assert.Null(file.Element("CurrentReport").Element("Versions"));
        }
    }
}
