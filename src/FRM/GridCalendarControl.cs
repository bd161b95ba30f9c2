/*
 * Popup date picker that limits choosable dates by table tag, year and quarter and writes the
 * picked date into a report grid. Load sets the range via GetQuarterMonth; a pick writes a short
 * date string to column 3 of the current row of GridSection1 for part 1, else GridSection2, then
 * hides the popup, whose parent must be a PopupControl.Popup.
 */
using System;
using System.Windows.Forms;

namespace ERespondent.FRM
{
    public partial class GridCalendarControl : UserControl
    {
        private readonly ReportPanel _form;
        private readonly int _part;
        private readonly string _tagTable;
        private readonly int _year;
        private readonly int _quarter;

        public GridCalendarControl(ReportPanel form, int part, string tagTable, int year, int quarter)
        {
            InitializeComponent();

            MinimumSize = Size;                 // Минимальный размер контрола
            DoubleBuffered = true;              // Двойная буферизация окна. Без неё весьма заметная анимация при ресайзинге окна
            ResizeRedraw = true;                // Перерисовывать всю клиентскую область при ресайзинге
            _form = form;
            _part = part;
            _tagTable = tagTable;
            _year = year;
            _quarter = quarter;
        }

        protected override void WndProc(ref Message m)
        {
            // When the popup's ProcessResizing handles the message it is not passed on to the base
            // handler; any other parent type makes this cast throw.
            if (((PopupControl.Popup) Parent).ProcessResizing(ref m))
                return;
            base.WndProc(ref m);
        }
        /// <summary>
        /// Установка мин макс даты по квартальной активности
        /// </summary>
        private void GridCalendarControl_Load(object sender, EventArgs e)
        {
            calendar.ShowToday = false;
            // T1 and T2 allow 1 January of the year up to the last day of the given quarter, e.g.
            // year 2021, quarter 2 gives 2021-01-01 to 2021-06-30.
            if (_tagTable.Equals("T1") || _tagTable.Equals("T2"))
            {
                calendar.MinDate = new DateTime(_year, 1, 1);
                var month = GetQuarterMonth(_quarter, false);
                calendar.MaxDate = new DateTime(_year, month, DateTime.DaysInMonth(_year, month));
            }
            else
            {
                // Other tables end at the previous quarter, starting from 1 January of the prior
                // year: quarter 3 of 2021 gives 2020-01-01 to 2021-06-30, and quarter 1 wraps to
                // quarter 4 of the prior year, ending 2020-12-31.
                calendar.MinDate = new DateTime(_year - 1, 1, 1);
                var month = GetQuarterMonth((_quarter - 1 == 0) ? 4 : (_quarter - 1), false);
                calendar.MaxDate = new DateTime(
                    (_quarter == 1) ? _year - 1 : _year,
                    month,
                    DateTime.DaysInMonth(_year, month)
                    );
            }
        }
        /// <summary>
        /// Выбор на календаре
        /// </summary>
        private void calendar_DateSelected(object sender, DateRangeEventArgs e)
        {
            if (_part == 1)
            {
                if (_form.GridSection1.CurrentRow != null && _form.GridSection1.CurrentRow.Index >= 0)
                {
                    if (_form.GridSection1.CurrentCell != null)
                    {
                        _form.GridSection1.NotifyCurrentCellDirty(true);
                    }
                    var rowIndex = _form.GridSection1.CurrentRow.Index;
                    _form.GridSection1[3, rowIndex].Value = calendar.SelectionRange.Start.ToShortDateString();
                }
            }
            else
            {
                if (_form.GridSection2.CurrentRow != null && _form.GridSection2.CurrentRow.Index >= 0)
                {
                    if (_form.GridSection2.CurrentCell != null)
                    {
                        _form.GridSection2.NotifyCurrentCellDirty(true);
                    }
                    var rowIndex = _form.GridSection2.CurrentRow.Index;
                    _form.GridSection2[3, rowIndex].Value = calendar.SelectionRange.Start.ToShortDateString();
                }
            }
            // The popup hides even when no row was current, so a pick with no target row only
            // closes it.
            Parent.Hide();
        }

        /// <summary>
        /// Получение месяца по квартальности
        /// </summary>
        /// <param name="quarter">Номер квартала</param>
        /// <param name="isMin">Признак начального месяца квартала</param>
        /// <returns>Начальный/конечный месяц</returns>
        private int GetQuarterMonth(int quarter, bool isMin)
        {
            // Both calls here pass false, so only the last month, 3, 6, 9 or 12, is used; a
            // quarter outside 1 to 4 falls back to the whole year.
            int month;
            switch (quarter)
            {
                case 1: month = isMin ? 1 : 3; break;
                case 2: month = isMin ? 4 : 6; break;
                case 3: month = isMin ? 7 : 9; break;
                case 4: month = isMin ? 10 : 12; break;
                default: month = isMin ? 1 : 12; break;
            }
            return month;
        }
    }
}
