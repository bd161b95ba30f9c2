/*
 * Covers report editing: the section 1 lists returned by CreateReport, the calendar limits of
 * GridCalendarControl, row locking in ReportPanel, the direction, fuel and date pickers, closing
 * with an unsaved edit, and CustomValidator.ValidateDate. Private handlers and fields of the
 * popups are reached by reflection, so a pick behaves as a double-click or a date selection would.
 * Tests that need stored rows create a 2020 quarter 3 report, add rows through AddRow, save, and
 * open the version with ReportPanel.Open.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ERespondent.CLS.UtilityFunction;
using ERespondent.CLS.Validation;
using ERespondent.DAL;
using ERespondent.Entity;
using ERespondent.FRM;
using Xunit;

namespace ERespondent.Tests
{
    public class ReportPanelTests
    {
        /// <summary>
        /// Overload for tests that need no section 2 lists.
        /// </summary>
        private static BindingList<Section1_TER>[] NewReport(DbAccess db, out Entity.Version version)
        {
            BindingList<Section2_MVT>[] s2;
            return NewReport(db, out version, out s2);
        }

        private static BindingList<Section1_TER>[] NewReport(DbAccess db, out Entity.Version version, out BindingList<Section2_MVT>[] s2)
        {
            BindingList<Section1_TER>[] s1;
            Section3_Plan plan;
            Section3_Task task;
            Comment comment;
            version = db.CreateReport("123456789", "ОАО", "2020", "3", out s1, out s2, out plan, out task, out comment);
            return s1;
        }

        private static Section1_TER AddRow(BindingList<Section1_TER> list, string name)
        {
            // AddNew leaves the row pending in the list; EndNew commits it, because a pending row
            // can still be removed by CancelNew.
            var row = list.AddNew();
            row.NameMeropr = name;
            list.EndNew(list.Count - 1);
            return row;
        }

        [Fact]
        public void RowsAddedToTablesOneAndThreeComeBackWithTheirPrz1()
        {
            var db = TestDb.Fresh();
            Entity.Version created;
            var s1 = NewReport(db, out created);
            // s1[0] is table 1 and s1[2] is table 3.
            AddRow(s1[0], "Замена котла").KodNapr = 1200;
            AddRow(s1[2], "Освещение");
            db.Save();

            BindingList<Section1_TER>[] reopened;
            BindingList<Section2_MVT>[] s2;
            Section3_Plan plan;
            Section3_Task task;
            Comment comment;
            var version = new DbAccess().OpenReport(created.VersionId, out reopened, out s2, out plan, out task, out comment);
            var first = reopened[0].Single();
            // Rows come back with PRZ1 equal to their table number, 1 or 3, and with the report's
            // code as KodOrganization.
            Assert.Equal((byte)1, first.PRZ1);
            Assert.Equal(1200, first.KodNapr);
            Assert.Equal(123456789L, first.KodOrganization);
            Assert.Equal((byte)3, reopened[2].Single().PRZ1);
            Assert.Empty(reopened[1]);
            // Both tables feed the single Section1_TER collection of the version.
            Assert.Equal(2, version.Section1_TER.Count);
        }

        private static MonthCalendar LoadedCalendar(string table, int year, int quarter)
        {
            // No panel is needed for the limits. The control is wrapped in a Popup, and its load
            // handler is then called directly instead of showing it.
            var control = new GridCalendarControl(null, 1, table, year, quarter);
            new PopupControl.Popup(control);
            typeof(GridCalendarControl).GetMethod("GridCalendarControl_Load", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(control, new object[] { control, EventArgs.Empty });
            return (MonthCalendar)typeof(GridCalendarControl).GetField("calendar", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(control);
        }

        [Fact]
        public void CalendarAllowsTheReportYearUpToItsQuarterInT1AndThePreviousQuarterInT3()
        {
            var t1 = LoadedCalendar("T1", 2020, 3);
            // In T1 the range runs from the start of the report year to the end of the report
            // quarter; quarter 3 ends on the last day of September.
            Assert.Equal(new DateTime(2020, 1, 1), t1.MinDate);
            Assert.Equal(new DateTime(2020, 9, 30), t1.MaxDate);
            var t3 = LoadedCalendar("T3", 2020, 1);
            // In T3 with quarter 1 the range is the whole year of the quarter before, the previous
            // year.
            Assert.Equal(new DateTime(2019, 1, 1), t3.MinDate);
            Assert.Equal(new DateTime(2019, 12, 31), t3.MaxDate);
        }

        private static bool[] Locks(DataGridView grid)
        {
            // A row's ReadOnly flag marks it as locked.
            return grid.Rows.Cast<DataGridViewRow>().Select(r => r.ReadOnly).ToArray();
        }

        private static void Click(ReportPanel panel, string button)
        {
            ((Button)panel.Controls.Find(button, true).Single()).PerformClick();
        }

        [Fact]
        public void CodeAndTotalRowsStayLockedAfterDeletesAndSaves()
        {
            var db = TestDb.Fresh();
            Entity.Version created;
            var s1 = NewReport(db, out created);
            AddRow(s1[2], "Топливо").PRZ2 = 1;
            AddRow(s1[2], "Котел");
            AddRow(s1[2], "Всего по разделу 1").PRZ3 = 1;
            db.Save();

            var panel = ReportPanel.Open(created.VersionId);
            panel.Show();
            var grid = (DataGridView)panel.Controls.Find("Section1_gridTable3", true).Single();
            // The PRZ2 code row and the PRZ3 total row are locked and the plain row is open; a
            // total row being present checks checkBoxTable3.
            Assert.Equal(new[] { true, false, true }, Locks(grid));
            Assert.True(panel.checkBoxTable3.Checked);

            grid.CurrentCell = grid[1, 2];
            // Deleting the total row clears the check box, while the grid still shows three rows.
            DeleteRow.DeleteSection1(panel, grid);
            Assert.False(panel.checkBoxTable3.Checked);
            Assert.Equal(3, grid.Rows.Count);

            // buttonDeleteRow acts on the active grid, so the grid is made active first.
            panel.ActiveControl = grid;
            grid.CurrentCell = grid[1, 1];
            Click(panel, "buttonDeleteRow");
            // After the plain row goes, both remaining rows are locked.
            Assert.Equal(new[] { true, true }, Locks(grid));
            Click(panel, "buttonAddRow");
            // The test expects the add button to leave the count at 2.
            Assert.Equal(2, grid.Rows.Count);
            panel.SaveReport();
            // Saving keeps the locks.
            Assert.Equal(new[] { true, true }, Locks(grid));
            panel.Hide();
        }

        /// <summary>Picks the code in PopupForm as a double-click on its row does.</summary>
        private static void Pick(ReportPanel panel, int section, int code)
        {
            // Section 1 lists directions and section 3 lists fuels; column 1 of the list holds the
            // code.
            var popup = new PopupForm(panel, section);
            popup.Show();
            var list = (DataGridView)popup.Controls.Find("dataGridViewDestination", true).Single();
            list.CurrentCell = list.Rows.Cast<DataGridViewRow>().Single(r => Equals(r.Cells[1].Value, code)).Cells[1];
            // The handler gets null event args, so the pick comes from the current cell alone.
            typeof(PopupForm).GetMethod("dataGridViewDestination_CellMouseDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(popup, new object[] { list, null });
        }

        [Fact]
        public void PickersWriteTheDirectionTheFuelAndTheDate()
        {
            var db = TestDb.Fresh();
            Entity.Version created;
            BindingList<Section2_MVT>[] s2;
            AddRow(NewReport(db, out created, out s2)[0], "Котел");
            s2[0].AddNew();
            s2[0].EndNew(0);
            db.Save();
            var panel = ReportPanel.Open(created.VersionId);
            panel.Show();

            // Column 0 of section 1 takes the direction, column 7 of section 2 the fuel after, and
            // column 3 of section 1 the date.
            panel.GridSection1.CurrentCell = panel.GridSection1[0, 0];
            Pick(panel, 1, 1400);
            panel.GridSection2.CurrentCell = panel.GridSection2[7, 0];
            Pick(panel, 3, 400);
            panel.GridSection1.CurrentCell = panel.GridSection1[3, 0];
            var calendar = new GridCalendarControl(panel, 1, "T1", 2020, 3);
            using (var popup = new PopupControl.Popup(calendar))
            {
                // The popup is shown over the grid so the picked date goes into its current cell;
                // using disposes it once the date is chosen.
                popup.Show(panel.GridSection1, 0, 0);
                var month = (MonthCalendar)typeof(GridCalendarControl).GetField("calendar", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(calendar);
                month.SetDate(new DateTime(2020, 6, 10));
                typeof(GridCalendarControl).GetMethod("calendar_DateSelected", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(calendar, new object[] { month, new DateRangeEventArgs(month.SelectionStart, month.SelectionEnd) });
            }

            var row = (Section1_TER)panel.GridSection1.Rows[0].DataBoundItem;
            Assert.Equal(1400, row.KodNapr);
            Assert.Equal(new DateTime(2020, 6, 10), row.DateIntro);
            Assert.Equal(400, ((Section2_MVT)panel.GridSection2.Rows[0].DataBoundItem).KodFuelAfter);
            panel.Hide();
        }

        [Fact]
        public void PickingDirectionOneTakesTheRowOutOfTheReport()
        {
            var db = TestDb.Fresh();
            Entity.Version created;
            AddRow(NewReport(db, out created)[0], "Котел");
            // Direction code 1 is added to the list so that it can be picked.
            db.Context.DestinationSaves.Add(new DestinationSave { CodeDirection = 1, DestinationsSave = "Строка исключается" });
            db.Save();
            var panel = ReportPanel.Open(created.VersionId);
            panel.Show();

            panel.GridSection1.CurrentCell = panel.GridSection1[0, 0];
            // Picking code 1 takes the row out, so after SaveReport the version has no section 1
            // rows.
            Pick(panel, 1, 1);
            panel.SaveReport();
            panel.Hide();
            Assert.Empty(new DbAccess().GetAllReport().Single().Versions.Single().Section1_TER);
        }

        [Fact]
        public void ClosingWithAnOpenEditAsksToSaveAndYesStoresTheValue()
        {
            var db = TestDb.Fresh();
            Entity.Version created;
            AddRow(NewReport(db, out created)[0], "Котел");
            db.Save();
            var panel = ReportPanel.Open(created.VersionId);
            panel.Show();

            panel.GridSection1.CurrentCell = panel.GridSection1[5, 0];
            // The edit is left open: the 7 is typed into column 5 but not committed.
            panel.GridSection1.BeginEdit(true);
            panel.GridSection1.EditingControl.Text = "7";
            // Close asks under "Закрытие отчета"; answering Yes commits the edit and saves, so
            // VolumeIntro reads back as 7.
            Assert.True(TestDb.Answering("Закрытие отчета", DialogResult.Yes, panel.Close));
            Assert.Equal(7m, new DbAccess().GetAllReport().Single().Versions.Single().Section1_TER.Single().VolumeIntro);
        }

        [Fact]
        public void DatesMustFallInTheReportYearOrAtMostTwoYearsBefore()
        {
            string error;
            // With the fourth argument true the date must fall in the report year, and a date one
            // year earlier is refused with the year message.
            Assert.True(CustomValidator.ValidateDate("2020-05-01", 2020, out error, true));
            Assert.False(CustomValidator.ValidateDate("2019-05-01", 2020, out error, true));
            Assert.Equal("Некорректная дата. Проверьте год внедрения.", error);
            // Without it the date may go two years back: 2018 passes for 2020 and 2017 fails.
            Assert.True(CustomValidator.ValidateDate("2018-05-01", 2020, out error));
            Assert.False(CustomValidator.ValidateDate("2017-12-31", 2020, out error));
            // Text that does not parse gives the plain error.
            Assert.False(CustomValidator.ValidateDate("31.31.2020", 2020, out error));
            Assert.Equal("Некорректная дата.", error);
            Assert.True(CustomValidator.ValidateDate("", 2020, out error, true));
        }
    }
}
