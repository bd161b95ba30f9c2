/*
 * Covers sending. XmlCompile turns a version into the XML tree, FindRegionServer picks the region
 * from the code, and SendReport delivers a report and gets a receipt. SendNewReport creates and
 * saves a report, sends it with AvCryptMail to an address formatted with the region, and waits
 * until CompileTicket fires and its handler has saved; it then rereads the version. One test runs
 * ReceivingCenter.exe locally and expects a positive receipt, and the other sends to a port with
 * no centre and expects a negative one.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using Cryptos;
using ERespondent.CLS.Send;
using ERespondent.CLS.XML;
using ERespondent.DAL;
using ERespondent.Entity;
using Xunit;
using Version = ERespondent.Entity.Version;

namespace ERespondent.Tests
{
    public class SendTests
    {
        [Fact]
        public void ReportXmlCarriesEveryRowType()
        {
            // Built in memory without a database; XmlCompile reads only these objects.
            var version = new Version
            {
                Report = new Report { KodOrganization = 1234, NameOrganization = "ОАО", Year = 2020, Quarter = 2, Period = 1 }
            };
            version.Section1_TER.Add(new Section1_TER { PRZ1 = 1, RowIndex = 1, NameMeropr = "Котел", NumbEvent = "AB-12345678 ", KodNapr = 1100,
                                                        DateIntro = new DateTime(2020, 3, 5), VolumeIntro = 1.005m, AllCost = 2.5m });
            version.Section1_TER.Add(new Section1_TER { PRZ1 = 3, PRZ2 = 1, RowIndex = 2, NameMeropr = "Топливо" });
            // RowIndex 0 puts the total row first in the output.
            version.Section1_TER.Add(new Section1_TER { PRZ1 = 3, PRZ3 = 1, RowIndex = 0, NameMeropr = "Всего по разделу 1", AllCost = 3.5m });
            version.Section2_MVT.Add(new Section2_MVT { PRZ1 = 2, KodFuelBefore = 100, KodFuelAfter = 400, UsingMVT = 4.567m });
            version.Section3_Plan.Add(new Section3_Plan { Plan1 = 10.6m, Fact1 = 9.45m, Plan2 = 10.555m, Complete1 = 90.5f });
            version.Section3_Task.Add(new Section3_Task { YearTask = 500 });
            version.Comments.Add(new Comment { FIO = "Иванов", NumbetPhone = "123" });

            var root = new XmlCompile(version).MakeGraph();
            var description = root.Element("REPORT").Element("DESCRIPTION_REPORT");
            // The code 1234 is padded with zeros to twelve digits, and an absent e-mail gives an
            // empty attribute.
            Assert.Equal("000000001234", (string)description.Attribute("CODE"));
            Assert.Equal("2", (string)description.Attribute("QUARTER"));
            Assert.Equal("", (string)description.Attribute("EMAIL"));
            var s1 = root.Element("REPORT").Element("ROW_DATA").Element("RD_S1").Elements("row").ToList();
            // Rows come out in RowIndex order, with RT 3 for the PRZ3 total row, 1 for the plain
            // row and 2 for the PRZ2 code row.
            Assert.Equal(new[] { "3", "1", "2" }, s1.Select(r => (string)r.Attribute("RT")).ToArray());
            Assert.Equal("", (string)s1[0].Attribute("M"));
            // The total row has an empty M. Its AllCost 3.5 appears as 4 while the plain row's 2.5
            // appears as 2, so halves go to the even whole number.
            Assert.Equal("4", (string)s1[0].Attribute("I106"));
            Assert.Equal("1", (string)s1[1].Attribute("NR"));
            Assert.Equal("Котел", (string)s1[1].Attribute("M"));
            // NumbEvent is cut to ten characters, which drops the last digit and the trailing
            // space.
            Assert.Equal("AB-1234567", (string)s1[1].Attribute("I102"));
            // Dates are written as day.month.year; 1.005 becomes 1.00, with two decimals and
            // halves going to the even digit.
            Assert.Equal("05.03.2020", (string)s1[1].Attribute("I103"));
            Assert.Equal("1.00", (string)s1[1].Attribute("I104"));
            Assert.Equal("2", (string)s1[1].Attribute("I106"));
            // A row without a date gets an empty I103.
            Assert.Equal("", (string)s1[2].Attribute("I103"));
            var s2 = root.Element("REPORT").Element("ROW_DATA").Element("RD_S2").Element("row");
            Assert.Equal("400", (string)s2.Attribute("I207"));
            // 4.567 is written as 4.57.
            Assert.Equal("4.57", (string)s2.Attribute("I208"));
            var s3 = root.Element("REPORT").Element("ROW_DATA").Element("RD_S3").Element("row");
            Assert.Equal("1", (string)s3.Attribute("NR"));
            // 10.6 and 9.45 stay as given, while 10.555 is rounded to 10.56.
            Assert.Equal("10.6", (string)s3.Attribute("I301"));
            Assert.Equal("9.45", (string)s3.Attribute("I311"));
            Assert.Equal("10.56", (string)s3.Attribute("I302"));
            Assert.Equal("500", (string)s3.Attribute("I305"));
            Assert.Equal("0", (string)s3.Attribute("I316"));
        }

        [Fact]
        public void RegionIsTheNinthDigitOfTheCode()
        {
            // The ninth character of "100200307" is 7.
            Assert.Equal("7", FindRegionServer.ChangeServer("100200307"));
        }

        /// <summary>Sends a new report as the main window does; returns it reread after saving.</summary>
        private static Version SendNewReport(string address)
        {
            var db = TestDb.Fresh();
            BindingList<Section1_TER>[] s1;
            BindingList<Section2_MVT>[] s2;
            Section3_Plan plan;
            Section3_Task task;
            Comment comment;
            var version = db.CreateReport("100200307", "ОАО", "2020", "2", out s1, out s2, out plan, out task, out comment);
            comment.FIO = "Иванов";
            comment.NumbetPhone = "+375 17 1234567";
            db.Save();
            // Set by the CompileTicket handler after it has saved the receipt.
            var done = new ManualResetEvent(false);
            // The {0} in the address is replaced by the region digit, giving a path with Region7.
            var send = new SendReport(new Uri(string.Format(address, FindRegionServer.ChangeServer("100200307"))));
            send.CompileTicket += (sender, e) =>
            {
                db.Save();
                done.Set();
            };
            // No test runner's context: the receipt comes back on a pool thread.
            SynchronizationContext.SetSynchronizationContext(null);
            send.Send(version, new AvCryptMail());
            // Waits up to 60 seconds in 50 ms slices, closing any failure message box on each
            // pass.
            var until = DateTime.Now.AddSeconds(60);
            while (!done.WaitOne(50) && DateTime.Now < until)
            {
                // The program's own message box about a failed send is answered here.
                foreach (var box in Application.OpenForms.Cast<Form>().Where(f => f.Text == "Ошибка передачи").ToList())
                {
                    // Invoke closes the box on the thread that owns it.
                    box.Invoke(new Action(box.Close));
                }
            }
            // A new DbAccess rereads, so the ticket and Agree checked are the stored ones.
            return new DbAccess().GetAllReport().Single().Versions.Single();
        }

        private static bool Listening(int port)
        {
            try
            {
                // A refused connection throws SocketException and counts as not listening.
                new System.Net.Sockets.TcpClient("127.0.0.1", port).Close();
                return true;
            }
            catch (System.Net.Sockets.SocketException)
            {
                return false;
            }
        }

        [Fact]
        public void SentReportGetsThePositiveReceiptOfTheCentre()
        {
            var center = System.Diagnostics.Process.Start("mono",
                System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ReceivingCenter.exe") + " http://127.0.0.1:8791/");
            // Up to 100 tries 100 ms apart, about ten seconds, for the centre to open its port.
            for (int i = 0; i < 100 && !Listening(8791); i++) Thread.Sleep(100);
            try
            {
                var version = SendNewReport("http://127.0.0.1:8791/Region{0}/ServiceReceive");
                var ticket = version.Tickets.Single();
                Assert.True(ticket.FinalResultAsBoolean);
                Assert.Equal("Принят", ticket.FinalResult);
                Assert.Equal("100200307", ticket.Okpo);
                // Agree takes the receipt's DateProcessing.
                Assert.Equal(ticket.DateProcessing, version.Agree);
            }
            finally
            {
                // Killed in finally so the process does not outlive a failing test.
                center.Kill();
            }
        }

        [Fact]
        public void WithNoCentreTheVersionKeepsANegativeReceipt()
        {
            // No centre is started on port 8792, so the send cannot connect.
            var version = SendNewReport("http://127.0.0.1:8792/Region{0}/ServiceReceive");
            var ticket = version.Tickets.Single();
            Assert.False(ticket.FinalResultAsBoolean);
            // The connection failure text is kept in DetalizationValue, and Agree stays null.
            Assert.StartsWith("Не удалось подключиться к сервису.", ticket.DetalizationValue);
            Assert.Null(version.Agree);
        }
    }
}
