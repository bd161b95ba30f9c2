/*
 * Lookup dialog over DbAccess listing energy-saving directions for sections 1 and 2 or fuel and
 * energy types for section 3, sorted by code. Double-clicking a row copies its code from column 1
 * into the ReportPanel: sections 1 and 2 write column 0 of the current GridSection1 or
 * GridSection2 row and remove that row when the code is 1, while section 3 writes the current cell
 * of GridSection2. The form closes after any pick with a current row.
 */
using System;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using System.Windows.Forms;
using ERespondent.DAL;

namespace ERespondent.FRM
{
    public partial class PopupForm : Form
    {
        private DbAccess _dbAccess = new DbAccess();
        public enum FormAction
        {
            Okpo,
            DestinationSave,
            CodeFuel
        }
        private readonly ReportPanel _form;
        private readonly int _numberSection;

        public PopupForm(ReportPanel form, int numberSection)
        {
            InitializeComponent();
            _form = form;
            _numberSection = numberSection;
        }

        /// <summary>
        /// Загрузка данных
        /// </summary>
        private void PopupForm_Load(object sender, EventArgs e)
        {
            try
            {
                if (_numberSection != 3)
                {
                    // Load fills the context's local cache, which is then sorted by code and
                    // copied to a list, so the grid binds to a snapshot; the column indices below
                    // follow the entity's property order, with column 0 hidden.
                    _dbAccess.Context.DestinationSaves.Load();
                    dataGridViewDestination.DataSource = _dbAccess.Context.DestinationSaves.Local.OrderBy(o => o.CodeDirection).ToList();
                    dataGridViewDestination.Columns[0].Visible = false;
                    dataGridViewDestination.Columns[1].HeaderText = @"Код направлений";
                    dataGridViewDestination.Columns[1].FillWeight = 25;
                    dataGridViewDestination.Columns[2].HeaderText = @"Основные направления энергосбережения";
                    dataGridViewDestination.Columns[2].FillWeight = 150;
                    dataGridViewDestination.Columns[3].HeaderText = @"Единица измерения";
                    dataGridViewDestination.Columns[3].FillWeight = 25;
                }
                else
                {
                    // Section 3 retitles the form and labels two columns after the hidden one,
                    // where the direction list labels three.
                    Text = @"Виды топлива и энергии";
                    _dbAccess.Context.TypeFuelEnergies.Load();
                    dataGridViewDestination.DataSource = _dbAccess.Context.TypeFuelEnergies.Local.OrderBy(o => o.CodeTypeFuel).ToList();
                    dataGridViewDestination.Columns[0].Visible = false;
                    dataGridViewDestination.Columns[1].HeaderText = @"Код топлива";
                    dataGridViewDestination.Columns[1].FillWeight = 25;
                    dataGridViewDestination.Columns[2].HeaderText = @"Вид топлива или энергии";
                    dataGridViewDestination.Columns[2].FillWeight = 150;
                }
            }
            catch (SqlException)
            {
                // A connection failure shows a server error and any other failure a generic coded
                // message; in both cases the grid stays unfilled and the form stays open.
                MessageBox.Show(@"Ошибка подключения к серверу!", @"Sql", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (Exception)
            {
                MessageBox.Show(@"Код 0х03!", @"Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Выбор по значению
        /// </summary>
        private void dataGridViewDestination_CellMouseDoubleClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            var dataGrid = (DataGridView) sender;
            // With no current row the double click does nothing and the form stays open.
            if (dataGrid.CurrentRow != null)
            {
                var row = dataGrid.Rows[dataGrid.CurrentRow.Index];
                switch (_numberSection)
                {
                    case 1:
                        // The code is written before RemoveRow is tried, so if removal throws
                        // InvalidOperationException the cell is cleared again and the message is
                        // shown.
                        _form.GridSection1[0, _form.GridSection1.CurrentRow.Index].Value = row.Cells[1].Value;
                        try
                        {
                            if (row.Cells[1].Value.ToString().Equals("1")) // Код мероприятия равен 1
                                _form.RemoveRow(_form.GridSection1, _form.GridSection1.CurrentCell.RowIndex);
                        }
                        catch (InvalidOperationException ex)
                        {
                            _form.GridSection1[0, _form.GridSection1.CurrentRow.Index].Value = null;
                            MessageBox.Show(ex.Message, @"Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        }
                        _form.GridSection1.CurrentCell = null; // Закрываем ячейку (снимаем выделение)
                        break;
                    case 2:
                        _form.GridSection2[0, _form.GridSection2.CurrentRow.Index].Value = row.Cells[1].Value;
                        try
                        {
                            if (row.Cells[1].Value.ToString().Equals("1")) // Код мероприятия равен 1
                                _form.RemoveRow(_form.GridSection2, _form.GridSection2.CurrentCell.RowIndex);
                        }
                        catch (InvalidOperationException ex)
                        {
                            _form.GridSection2[0, _form.GridSection2.CurrentRow.Index].Value = null;
                            MessageBox.Show(ex.Message, @"Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        }
                        _form.GridSection2.CurrentCell = null; // Закрываем ячейку (снимаем выделение)
                        break;
                    case 3:
                        // Section 3 writes into whichever column of GridSection2 is current and
                        // skips the code-1 removal.
                        _form.GridSection2[_form.GridSection2.CurrentCell.ColumnIndex, _form.GridSection2.CurrentCell.RowIndex].Value = row.Cells[1].Value;
                        break;
                }
                // Close runs for any section number, including values other than 1 to 3, which
                // write nothing.
                Close();
            }
        }
    }
}
