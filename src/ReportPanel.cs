/*
 * Edits one report version in a tabbed form. There are two sections of three grids each, a third
 * section of two single-record grids, and the contact fields. Create and Open get the version and
 * its row lists from a DbAccess, and the constructor binds each list to a grid through a
 * BindingSource; that context stays with the panel until it closes. ReportCell converts cell text
 * and the validating handlers check it, double-clicks open pickers that write into the work grid,
 * and SaveReport drops blank rows, renumbers RowIndex and saves. List changes go through Quietly,
 * so all grids reset and repaint together.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ERespondent.CLS;
using ERespondent.CLS.UtilityFunction;
using ERespondent.CLS.Validation;
using ERespondent.CLS.ViewModel;
using ERespondent.DAL;
using ERespondent.Entity;
using ERespondent.FRM;
using Version = ERespondent.Entity.Version;

namespace ERespondent
{
    /// <summary>
    /// Панель отчета: разделы 1 и 2 (по три таблицы), раздел 3 (план и задание) и контактные данные
    /// одной версии отчета.
    /// </summary>
    public class ReportPanel : Form
    {
        /// <summary>
        /// Property and header pairs in column order. A null property makes the unit column.
        /// Several handlers depend on these indexes: 0 is the code, 1 the number, 3 the date, 4 the
        /// unit, and 5 onward the figures.
        /// </summary>
        private static readonly string[,] ColumnsS1 =
        {
            { "KodNapr", "Код направления" }, { "NumbEvent", "№ мероприятия" }, { "NameMeropr", "Наименование мероприятия" },
            { "DateIntro", "Дата внедрения" }, { null, "Ед. изм." }, { "VolumeIntro", "Объем внедрения" },
            { "ActualSaving", "Фактическая экономия" }, { "AllCost", "Затраты, всего" }
        };
        /// <summary>
        /// Section 2 columns, where 6 and 7 are the fuel codes. These open a picker and are not
        /// checked as figures.
        /// </summary>
        private static readonly string[,] ColumnsS2 =
        {
            { "KodNapr", "Код направления" }, { "NumbEvent", "№ мероприятия" }, { "NameMeropr", "Наименование мероприятия" },
            { "DateIntro", "Дата внедрения" }, { null, "Ед. изм." }, { "VolumeIntro", "Объем внедрения" },
            { "KodFuelBefore", "Код топлива до" }, { "KodFuelAfter", "Код топлива после" }, { "UsingMVT", "Использование МВТ" },
            { "AllCosts", "Затраты, всего" }
        };
        /// <summary>
        /// Appended after each section's own columns, so they start at index 8 in section 1 and at
        /// index 10 in section 2.
        /// </summary>
        private static readonly string[,] ColumnsFinance =
        {
            { "NatBudgetFinance", "Респ. бюджет (фин.)" }, { "InvestmentFunds", "Инновационные фонды" }, { "NationalBudget", "Республиканский бюджет" },
            { "LocalBudget", "Местный бюджет" }, { "Organization", "Собственные средства" }, { "Credit", "Кредиты" }, { "Other", "Прочие" }
        };

        private readonly DbAccess _db;
        private readonly Version _version;
        /// <summary>
        /// Items 0 to 2 are tables 1 to 3; SaveReport cleans and renumbers these lists.
        /// </summary>
        private readonly BindingList<Section1_TER>[] _bindingCollectionS1;
        private readonly BindingList<Section2_MVT>[] _bindingCollectionS2;
        private readonly List<DirectionViewModel> _directions;
        /// <summary>
        /// A grid's index is (section - 1) * 3 + table, so section 2, table 1 is at 4; the same
        /// index is used in _sources.
        /// </summary>
        private readonly DataGridView[] _grids = new DataGridView[6];
        private readonly BindingSource[] _sources = new BindingSource[6];
        /// <summary>
        /// Set by Cancel so that closing after discarding the changes skips the save question.
        /// </summary>
        private bool _closeWithoutQuestion;
        /// <summary>
        /// Only one calendar popup exists at a time: the previous one is disposed when a new one
        /// opens, and the last one is disposed in Dispose.
        /// </summary>
        private PopupControl.Popup _calendarPopup;

        internal CheckBox checkBoxTable1;
        internal CheckBox checkBoxTable2;
        internal CheckBox checkBoxTable3;
        internal CheckBox Section2_checkBoxTable1;
        internal CheckBox Section2_checkBoxTable2;
        internal CheckBox Section2_checkBoxTable3;
        private TabControl tabs;
        private DataGridView gridPlan;
        private DataGridView gridTask;
        private TextBox textBoxFio;
        private TextBox textBoxPhone;
        private TextBox textBoxEmail;
        private Label labelMessage;

        /// <summary>The section 1 grid the user works in.</summary>
        internal DataGridView GridSection1 { get; private set; }

        /// <summary>The section 2 grid the user works in.</summary>
        internal DataGridView GridSection2 { get; private set; }

        /// <summary>Новый отчет.</summary>
        public static ReportPanel Create(string okpo, string nameOrganization, string year, string quarter)
        {
            var db = new DbAccess();
            BindingList<Section1_TER>[] s1;
            BindingList<Section2_MVT>[] s2;
            Section3_Plan plan;
            Section3_Task task;
            Comment comment;
            // CreateReport fills the row lists, the plan, the task and the contacts through its
            // out parameters; the same DbAccess goes to the panel, which later saves through it.
            var version = db.CreateReport(okpo, nameOrganization, year, quarter, out s1, out s2, out plan, out task, out comment);
            return new ReportPanel(db, version, s1, s2, plan, task, comment);
        }

        /// <summary>Открытие версии отчета.</summary>
        public static ReportPanel Open(int versionId)
        {
            var db = new DbAccess();
            BindingList<Section1_TER>[] s1;
            BindingList<Section2_MVT>[] s2;
            Section3_Plan plan;
            Section3_Task task;
            Comment comment;
            var version = db.OpenReport(versionId, out s1, out s2, out plan, out task, out comment);
            return new ReportPanel(db, version, s1, s2, plan, task, comment);
        }

        private ReportPanel(DbAccess db, Version version, BindingList<Section1_TER>[] s1, BindingList<Section2_MVT>[] s2,
                            Section3_Plan plan, Section3_Task task, Comment comment)
        {
            _db = db;
            _version = version;
            _bindingCollectionS1 = s1;
            _bindingCollectionS2 = s2;
            // Codes are kept as text to match the cell text in Grid_CellFormatting; direction 12
            // becomes "12".
            _directions = db.GetDestinationSave()
                .Select(d => new DirectionViewModel { Code = Convert.ToString(d.CodeDirection), Unit = d.Unit }).ToList();
            // InitializeComponent must run first, because it creates the grids that BindGrids
            // binds.
            InitializeComponent();
            BindGrids();

            // Each box shows whether its table already holds a total row.
            checkBoxTable1.Checked = HasTotalRow(s1[0].Select(r => r.NameMeropr), 1);
            checkBoxTable2.Checked = HasTotalRow(s1[1].Select(r => r.NameMeropr), 1);
            checkBoxTable3.Checked = HasTotalRow(s1[2].Select(r => r.NameMeropr), 1);
            Section2_checkBoxTable1.Checked = HasTotalRow(s2[0].Select(r => r.NameMeropr), 2);
            Section2_checkBoxTable2.Checked = HasTotalRow(s2[1].Select(r => r.NameMeropr), 2);
            Section2_checkBoxTable3.Checked = HasTotalRow(s2[2].Select(r => r.NameMeropr), 2);

            // Each single-record grid is bound to a one-item list, so its edits go straight to the
            // plan or task entity.
            gridPlan.DataSource = new BindingList<Section3_Plan> { plan };
            gridTask.DataSource = new BindingList<Section3_Task> { task };
            // Two-way binding writes the text boxes back into the comment entity.
            textBoxFio.DataBindings.Add("Text", comment, "FIO");
            textBoxPhone.DataBindings.Add("Text", comment, "NumbetPhone");
            textBoxEmail.DataBindings.Add("Text", comment, "Email");
            Text = string.Format("Отчет {0} {1}, {2} год, {3} квартал", version.Report.KodOrganization,
                                 version.Report.NameOrganization, version.Report.Year, version.Report.Quarter);
        }

        private static bool HasTotalRow(IEnumerable<string> names, int section)
        {
            // Exact match on either caption. In section 2, a row named "Всего по разделу 2"
            // counts, but "Всего по разделу 1" does not.
            return names.Any(n => n == "Итого" || n == "Всего по разделу " + section);
        }

        #region Grids
        private DataGridView CreateSectionGrid(int section, int table)
        {
            // The Tag "T1" to "T3" names the table for the date check and the calendar. The Name
            // carries the section, which SectionOf reads. Row deletion goes only through the
            // delete button.
            var grid = new DataGridView
            {
                Dock = DockStyle.Fill,
                Tag = "T" + (table + 1),
                Name = "Section" + section + "_gridTable" + (table + 1),
                AutoGenerateColumns = false,
                AllowUserToDeleteRows = false,
                SelectionMode = DataGridViewSelectionMode.CellSelect,
                ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize
            };
            var columns = section == 1 ? ColumnsS1 : ColumnsS2;
            // Every column uses ReportCell, so text typed or written into a cell is converted to
            // the bound type.
            for (int i = 0; i < columns.GetLength(0); i++) AddColumn(grid, columns[i, 0], columns[i, 1]);
            for (int i = 0; i < ColumnsFinance.GetLength(0); i++) AddColumn(grid, ColumnsFinance[i, 0], ColumnsFinance[i, 1]);
            grid.Columns[2].Width = 250;

            grid.Enter += (sender, e) => SetWorkGrid(grid, section);
            grid.CellDoubleClick += Grid_CellDoubleClick;
            grid.CellValidating += Grid_CellValidating;
            grid.CellEndEdit += Grid_CellEndEdit;
            grid.CellFormatting += Grid_CellFormatting;
            grid.DataError += Grid_DataError;
            grid.DataBindingComplete += (sender, e) => PaintTable(grid);
            _grids[(section - 1) * 3 + table] = grid;
            // The first table of each section serves as the work grid until the user enters
            // another.
            if (table == 0) SetWorkGrid(grid, section);
            return grid;
        }

        /// <summary>
        /// Cell of the report grids. Text becomes the bound property's type here (the separator
        /// through ReplaceSeparator), since Mono's grid raises no CellParsing and does not convert
        /// the date text the calendar writes into a bound cell.
        /// </summary>
        private class ReportCell : DataGridViewTextBoxCell
        {
            public override object ParseFormattedValue(object formattedValue, DataGridViewCellStyle cellStyle,
                TypeConverter formattedValueTypeConverter, TypeConverter valueTypeConverter)
            {
                var text = formattedValue as string;
                // Only string input is converted here; anything else goes to the base parsing.
                return text == null ? base.ParseFormattedValue(formattedValue, cellStyle, formattedValueTypeConverter, valueTypeConverter) : ToValue(text);
            }

            protected override bool SetValue(int rowIndex, object value)
            {
                var text = value as string;
                // Strings written from code are converted too, so the bound item always receives
                // its property's type.
                return base.SetValue(rowIndex, text == null ? value : ToValue(text));
            }

            private object ToValue(string text)
            {
                // Finds the property this column shows on the item type of the grid's source and
                // unwraps Nullable, so decimal? becomes decimal.
                var property = ListBindingHelper.GetListItemType(DataGridView.DataSource).GetProperty(OwningColumn.DataPropertyName);
                Type type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                if (type == typeof(string)) return text;
                // For non-string properties, blank text becomes null, so clearing a cell empties
                // the value instead of failing.
                if (text.Trim().Length == 0) return null;
                // Dates are converted as written; other types pass through ReplaceSeparator first,
                // and ChangeType then uses the current culture.
                return Convert.ChangeType(type == typeof(DateTime) ? text : text.ReplaceSeparator(), type);
            }
        }

        private static void AddColumn(DataGridView grid, string property, string header)
        {
            // A null property gives a read-only column named "Unit", whose value comes from
            // formatting. Sorting is off, so rows keep the order of the bound list, which
            // SaveReport stores as RowIndex.
            grid.Columns.Add(new DataGridViewTextBoxColumn
            {
                CellTemplate = new ReportCell(),
                DataPropertyName = property,
                HeaderText = header,
                Name = property ?? "Unit",
                ReadOnly = property == null,
                SortMode = DataGridViewColumnSortMode.NotSortable
            });
        }

        private void SetWorkGrid(DataGridView grid, int section)
        {
            if (section == 1) GridSection1 = grid;
            else GridSection2 = grid;
        }

        /// <summary>Shades and locks the code and total rows (PaintTableS1/S2).</summary>
        private static void PaintTable(DataGridView grid)
        {
            if (SectionOf(grid) == 1) grid.PaintTableS1();
            else grid.PaintTableS2();
        }

        private static int SectionOf(DataGridView grid)
        {
            // Depends on the Name set in CreateSectionGrid: "Section1_gridTable2" is section 1,
            // and every other name is section 2.
            return grid.Name.StartsWith("Section1") ? 1 : 2;
        }

        private static bool IsFigureColumn(DataGridView grid, int column)
        {
            // Column 5 onward, except the fuel codes in section 2. There, column 8 (UsingMVT) is a
            // figure, but column 7 is not.
            return column >= 5 && !(SectionOf(grid) == 2 && (column == 6 || column == 7));
        }

        /// <summary>
        /// The picked cell becomes current and is out of edit, so that the editor's text does not
        /// overwrite the picked value.
        /// </summary>
        private static void EnsureRow(DataGridView grid, int rowIndex, int columnIndex)
        {
            grid.CurrentCell = grid[columnIndex, rowIndex];
            grid.EndEdit();
        }

        private void Grid_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            var grid = (DataGridView)sender;
            // Header clicks (row -1) and locked rows open nothing.
            if (e.RowIndex < 0 || grid.Rows[e.RowIndex].ReadOnly) return;
            int section = SectionOf(grid);
            // The clicked grid becomes the work grid, so the picker writes into it.
            SetWorkGrid(grid, section);
            // Column 0 opens PopupForm for the section; in section 2, columns 6 and 7 open it with
            // 3 instead.
            if (e.ColumnIndex == 0)
            {
                EnsureRow(grid, e.RowIndex, e.ColumnIndex);
                new PopupForm(this, section).ShowDialog(this);
            }
            else if (section == 2 && (e.ColumnIndex == 6 || e.ColumnIndex == 7))
            {
                EnsureRow(grid, e.RowIndex, e.ColumnIndex);
                new PopupForm(this, 3).ShowDialog(this);
            }
            else if (e.ColumnIndex == 3)
            {
                EnsureRow(grid, e.RowIndex, e.ColumnIndex);
                // The calendar receives the table tag and the report's year and quarter, both
                // converted to int.
                var calendar = new GridCalendarControl(this, section, (string)grid.Tag,
                                                       Convert.ToInt32(_version.Report.Year), Convert.ToInt32(_version.Report.Quarter));
                // The popup appears just below the cell, at the bottom-left corner of the cell's
                // display rectangle.
                var cell = grid.GetCellDisplayRectangle(e.ColumnIndex, e.RowIndex, false);
                if (_calendarPopup != null) _calendarPopup.Dispose();
                _calendarPopup = new PopupControl.Popup(calendar);
                _calendarPopup.Show(grid, cell.Left, cell.Bottom);
            }
        }

        /// <summary>
        /// A refused value shows the validator's message and stays in the cell, in edit.
        /// </summary>
        private void Grid_CellValidating(object sender, DataGridViewCellValidatingEventArgs e)
        {
            var grid = (DataGridView)sender;
            // This is the editor's text; a null value becomes an empty string.
            string text = Convert.ToString(e.FormattedValue);
            string errorText = null;
            bool valid = true;
            if (e.ColumnIndex == 3)
            {
                string tag = (string)grid.Tag;
                // ValidateDate gets true for tables 1 and 2 and false for table 3, and it checks
                // against the report's year.
                valid = CustomValidator.ValidateDate(text, _version.Report.Year, out errorText, tag == "T1" || tag == "T2");
            }
            else if (e.ColumnIndex == 1)
            {
                // The event number has its own rule. Columns not matched here, such as 0, 2 and
                // section 2's 6 and 7, accept any text.
                valid = CustomValidator.ValidateNumberEvent(text, out errorText);
            }
            else if (IsFigureColumn(grid, e.ColumnIndex))
            {
                valid = ValidateFigure(text, out errorText);
            }
            // An accepted value clears any earlier error by running the end-edit handler.
            if (!valid) Refuse(sender, e, errorText);
            else Grid_CellEndEdit(sender, new DataGridViewCellEventArgs(e.ColumnIndex, e.RowIndex));
        }

        private static bool ValidateFigure(string text, out string errorText)
        {
            decimal number;
            // The default message covers text that does not parse; when a parsed number is
            // refused, ValidateNonNegative sets its own message.
            errorText = "Введите число.";
            // Empty text is accepted and later becomes null in ReportCell. Text such as "12,5"
            // must parse after ReplaceSeparator and then pass ValidateNonNegative.
            return text.Length == 0
                || (decimal.TryParse(text.ReplaceSeparator(), out number) && CustomValidator.ValidateNonNegative(number, out errorText));
        }

        /// <summary>
        /// The message goes to the cell and the panel's status line: a message box here would
        /// take the focus from the cell and validate it again.
        /// </summary>
        private void Refuse(object grid, DataGridViewCellValidatingEventArgs e, string errorText)
        {
            // Cancelling keeps the editor open on the refused text.
            e.Cancel = true;
            ((DataGridView)grid)[e.ColumnIndex, e.RowIndex].ErrorText = errorText;
            labelMessage.Text = errorText;
        }

        private void Grid_DataError(object sender, DataGridViewDataErrorEventArgs e)
        {
            // Conversion errors are not thrown; they only show in the status line.
            e.ThrowException = false;
            labelMessage.Text = "Некорректное значение.";
        }

        private void Grid_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            ((DataGridView)sender)[e.ColumnIndex, e.RowIndex].ErrorText = null;
            // The status line is cleared as well, so one valid edit removes a message left by
            // Refuse or Grid_DataError.
            labelMessage.Text = null;
        }

        /// <summary>Column 4 shows the unit of the row's direction.</summary>
        private void Grid_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            if (e.ColumnIndex != 4 || e.RowIndex < 0) return;
            // The unit is looked up by the code in column 0 each time the cell is formatted; an
            // unknown or empty code shows nothing.
            string code = Convert.ToString(((DataGridView)sender)[0, e.RowIndex].Value);
            var direction = _directions.FirstOrDefault(d => d.Code == code);
            e.Value = direction == null ? null : direction.Unit;
            e.FormattingApplied = true;
        }
        #endregion

        #region Buttons, closing
        private DataGridView WorkGrid
        {
            // Tabs 0 and 1 are the section pages; on section 3 or the contacts tab there is no
            // work grid, so the row buttons do nothing.
            get { return tabs.SelectedIndex == 0 ? GridSection1 : tabs.SelectedIndex == 1 ? GridSection2 : null; }
        }

        /// <summary>
        /// A table with a code or total row, which PaintTableS1/S2 locked, takes no new rows.
        /// </summary>
        private void buttonAddRow_Click(object sender, EventArgs e)
        {
            var grid = WorkGrid;
            if (grid == null || grid.Rows.Cast<DataGridViewRow>().Any(r => r.ReadOnly)) return;
            // The row is added through the list rather than the grid: AddNew creates the item and
            // EndNew commits it at the last index.
            var list = ((BindingSource)grid.DataSource).List;
            ((IBindingList)list).AddNew();
            ((ICancelAddNew)list).EndNew(list.Count - 1);
            // Puts the cursor in column 1, the event number, of the new row.
            grid.CurrentCell = grid[1, list.Count - 1];
        }

        private void buttonDeleteRow_Click(object sender, EventArgs e)
        {
            var grid = WorkGrid;
            if (grid == null) return;
            // The bound item is read before DeleteRow runs, so it can still be taken out of the
            // list if only the grid row went.
            var item = grid.CurrentRow == null ? null : grid.CurrentRow.DataBoundItem;
            if (grid == GridSection1) DeleteRow.DeleteSection1(this, grid);
            else DeleteRow.DeleteSection2(this, grid);
            RemoveLeftItem(grid, item);
        }

        /// <summary>Rows.RemoveAt that takes the row's item out of the report too (PopupForm's code 1).</summary>
        internal void RemoveRow(DataGridView grid, int rowIndex)
        {
            // The item is read first, because the row no longer exists after RemoveAt.
            var item = grid.Rows[rowIndex].DataBoundItem;
            grid.Rows.RemoveAt(rowIndex);
            RemoveLeftItem(grid, item);
        }

        /// <summary>Mono's Rows.RemoveAt leaves the removed row's item in the bound list.</summary>
        private void RemoveLeftItem(DataGridView grid, object item)
        {
            var list = ((BindingSource)grid.DataSource).List;
            // A list longer than the grid means the item stayed behind; when the counts match,
            // nothing is removed.
            if (item != null && grid.Rows.Count < list.Count) Quietly(() => list.Remove(item));
        }

        /// <summary>
        /// Rows keep the order they have in their table. Rows added and left blank are not saved.
        /// </summary>
        internal void SaveReport()
        {
            // Validate runs the focused control's handlers, then EndEdits commits the editors, so
            // typed text reaches the items before cleaning starts.
            Validate();
            EndEdits();
            Quietly(() =>
            {
                foreach (IBindingList list in _bindingCollectionS1.Cast<IBindingList>().Concat(_bindingCollectionS2))
                {
                    // Blank rows are collected first and removed afterwards, because removing
                    // while enumerating the list would fail.
                    foreach (var blank in list.Cast<object>().Where(IsBlank).ToList()) list.Remove(blank);
                    // RowIndex is set by reflection to each item's position. When the middle row
                    // of three is blank and dropped, the other two get 0 and 1.
                    for (int i = 0; i < list.Count; i++) list[i].GetType().GetProperty("RowIndex").SetValue(list[i], i, null);
                }
            });
            _db.Save();
        }

        /// <summary>
        /// Changes the bound lists with the grids looking away, then shows them the result: Mono's
        /// grid loses track of rows taken out of its list under it, and takes only its own row out
        /// on Rows.RemoveAt. Mono raises no DataBindingComplete after the reset, so the rows are
        /// painted here.
        /// </summary>
        private void Quietly(Action change)
        {
            // Events are turned off on all six sources, because a change may touch any list.
            foreach (var source in _sources) source.RaiseListChangedEvents = false;
            change();
            for (int i = 0; i < _sources.Length; i++)
            {
                _sources[i].RaiseListChangedEvents = true;
                // ResetBindings(false) reports that the whole list changed but its schema did not,
                // so the grid rebuilds its rows from the list.
                _sources[i].ResetBindings(false);
                PaintTable(_grids[i]);
            }
        }

        private void BindGrids()
        {
            for (int i = 0; i < 6; i++)
            {
                // Rows come through the add button only: Mono's grid starts a bound row as soon as
                // its new-row line turns current and loses track of it.
                _sources[i] = new BindingSource { DataSource = i < 3 ? (object)_bindingCollectionS1[i] : _bindingCollectionS2[i - 3], AllowNew = false };
                _grids[i].DataSource = _sources[i];
            }
        }

        /// <summary>
        /// Keys and bookkeeping properties that IsBlank ignores; a row with only these set counts
        /// as blank.
        /// </summary>
        private static readonly string[] Bookkeeping = { "id", "ReportId", "VersionId", "KodOrganization", "PRZ1", "RowIndex" };

        private static bool IsBlank(object row)
        {
            // Only value-type and string properties are checked, so navigation properties never
            // keep a row. A row with only NameMeropr filled is kept.
            return row.GetType().GetProperties()
                .Where(p => !Bookkeeping.Contains(p.Name) && (p.PropertyType.IsValueType || p.PropertyType == typeof(string)))
                .All(p => p.GetValue(row, null) == null);
        }

        private void buttonSave_Click(object sender, EventArgs e)
        {
            SaveReport();
            MessageBox.Show(this, "Отчет сохранен.", "Сохранение", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            // The pending changes go to CancelChanges, and the flag set next stops OnFormClosing
            // from asking about them.
            _db.CancelChanges();
            _closeWithoutQuestion = true;
            Close();
        }

        /// <summary>Commits an open cell editor, which Validate() does not on Mono.</summary>
        private void EndEdits()
        {
            foreach (var grid in _grids.Concat(new[] { gridPlan, gridTask })) grid.EndEdit();
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Editors are committed first, so HasChanges sees what was typed.
            EndEdits();
            if (!_closeWithoutQuestion && _db.HasChanges())
            {
                var answer = MessageBox.Show(this, "Сохранить изменения отчета?", "Закрытие отчета",
                                             MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
                // No closes the panel without saving, and Cancel keeps it open.
                if (answer == DialogResult.Yes) SaveReport();
                else if (answer == DialogResult.Cancel) e.Cancel = true;
            }
            base.OnFormClosing(e);
        }

        /// <summary>
        /// The calendar's popup goes here, on this thread: Mono's finalizer would dispose the
        /// calendar on its own thread and end the program.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && _calendarPopup != null) _calendarPopup.Dispose();
            base.Dispose(disposing);
        }
        #endregion

        #region InitializeComponent
        private TabPage CreateSectionPage(int section)
        {
            var page = new TabPage("Раздел " + section);
            // Each table takes two layout rows: a fixed 26-pixel header with the caption and the
            // total box, then the grid with a third of the remaining height.
            var layout = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 1, RowCount = 6 };
            for (int table = 0; table < 3; table++)
            {
                // AutoCheck is off, so the box only shows what the constructor sets and cannot be
                // ticked by hand.
                var checkBox = new CheckBox { Text = "Итого", AutoCheck = false, AutoSize = true, Dock = DockStyle.Right };
                var header = new Panel { Dock = DockStyle.Fill, Height = 24 };
                header.Controls.Add(new Label { Text = "Таблица " + (table + 1), AutoSize = true, Dock = DockStyle.Left });
                header.Controls.Add(checkBox);
                layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 26));
                layout.RowStyles.Add(new RowStyle(SizeType.Percent, 33.3F));
                layout.Controls.Add(header, 0, table * 2);
                layout.Controls.Add(CreateSectionGrid(section, table), 0, table * 2 + 1);
                // Stores the box in the field for its section and table, which the constructor
                // then sets.
                SetCheckBox(section, table, checkBox);
            }
            page.Controls.Add(layout);
            return page;
        }

        private void SetCheckBox(int section, int table, CheckBox checkBox)
        {
            if (section == 1)
            {
                if (table == 0) checkBoxTable1 = checkBox;
                else if (table == 1) checkBoxTable2 = checkBox;
                else checkBoxTable3 = checkBox;
            }
            else
            {
                if (table == 0) Section2_checkBoxTable1 = checkBox;
                else if (table == 1) Section2_checkBoxTable2 = checkBox;
                else Section2_checkBoxTable3 = checkBox;
            }
        }

        private DataGridView CreateRecordGrid(string[,] columns)
        {
            var grid = new DataGridView
            {
                Dock = DockStyle.Top,
                Height = 70,
                AutoGenerateColumns = false,
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false,
                RowHeadersVisible = false,
                ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill
            };
            for (int i = 0; i < columns.GetLength(0); i++) AddColumn(grid, columns[i, 0], columns[i, 1]);
            // Every column here is a figure, so every cell gets the figure check.
            grid.CellValidating += (sender, e) =>
            {
                string errorText;
                if (!ValidateFigure(Convert.ToString(e.FormattedValue), out errorText)) Refuse(sender, e, errorText);
                else Grid_CellEndEdit(sender, new DataGridViewCellEventArgs(e.ColumnIndex, e.RowIndex));
            };
            grid.CellEndEdit += Grid_CellEndEdit;
            grid.DataError += Grid_DataError;
            return grid;
        }

        private TextBox AddContactField(Control page, string caption, int top)
        {
            page.Controls.Add(new Label { Text = caption, Location = new Point(12, top + 3), AutoSize = true });
            var textBox = new TextBox { Location = new Point(180, top), Width = 400 };
            page.Controls.Add(textBox);
            return textBox;
        }

        /// <summary>
        /// The plan grid has twelve columns, three per quarter; quarter index 1, for example, fills
        /// columns 3 to 5 with Plan2, Fact2 and Complete2. The buttons flow right to left, so
        /// Cancel sits at the far right and the red status line follows the add button.
        /// </summary>
        private void InitializeComponent()
        {
            tabs = new TabControl { Dock = DockStyle.Fill };
            tabs.TabPages.Add(CreateSectionPage(1));
            tabs.TabPages.Add(CreateSectionPage(2));

            var planColumns = new string[12, 2];
            for (int q = 0; q < 4; q++)
            {
                planColumns[q * 3, 0] = "Plan" + (q + 1);
                planColumns[q * 3, 1] = "План, " + (q + 1) + " кв.";
                planColumns[q * 3 + 1, 0] = "Fact" + (q + 1);
                planColumns[q * 3 + 1, 1] = "Факт, " + (q + 1) + " кв.";
                planColumns[q * 3 + 2, 0] = "Complete" + (q + 1);
                planColumns[q * 3 + 2, 1] = "Выполнение, %";
            }
            gridPlan = CreateRecordGrid(planColumns);
            gridTask = CreateRecordGrid(new[,]
            {
                { "YearTask", "Задание на год" }, { "InFact", "Выполнено" }, { "TargetYear", "Целевой показатель" }, { "TargetFact", "Фактически" }
            });
            var section3 = new TabPage("Раздел 3");
            section3.Controls.Add(gridTask);
            section3.Controls.Add(new Label { Text = "Задание по экономии ТЭР", Dock = DockStyle.Top });
            section3.Controls.Add(gridPlan);
            section3.Controls.Add(new Label { Text = "Выполнение плана мероприятий", Dock = DockStyle.Top });
            tabs.TabPages.Add(section3);

            var contacts = new TabPage("Контактные данные");
            textBoxFio = AddContactField(contacts, "Фамилия исполнителя", 12);
            textBoxPhone = AddContactField(contacts, "Телефон", 40);
            textBoxEmail = AddContactField(contacts, "Электронная почта", 68);
            tabs.TabPages.Add(contacts);

            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 34, FlowDirection = FlowDirection.RightToLeft };
            var buttonCancel = new Button { Text = "Отмена", Name = "buttonCancel" };
            var buttonSave = new Button { Text = "Сохранить", Name = "buttonSave" };
            var buttonDeleteRow = new Button { Text = "Удалить строку", Name = "buttonDeleteRow", Width = 120 };
            var buttonAddRow = new Button { Text = "Добавить строку", Name = "buttonAddRow", Width = 120 };
            buttonAddRow.Click += buttonAddRow_Click;
            buttonCancel.Click += buttonCancel_Click;
            buttonSave.Click += buttonSave_Click;
            buttonDeleteRow.Click += buttonDeleteRow_Click;
            buttons.Controls.Add(buttonCancel);
            buttons.Controls.Add(buttonSave);
            buttons.Controls.Add(buttonDeleteRow);
            buttons.Controls.Add(buttonAddRow);
            labelMessage = new Label { Name = "labelMessage", AutoSize = true, ForeColor = Color.Red, Padding = new Padding(0, 6, 0, 0) };
            buttons.Controls.Add(labelMessage);

            Controls.Add(tabs);
            Controls.Add(buttons);
            ClientSize = new Size(1000, 700);
            Name = "ReportPanel";
            StartPosition = FormStartPosition.CenterParent;
        }
        #endregion
    }
}
