/*
 * Deletes the selected row of a section 1 or section 2 grid on a ReportPanel. Rows labelled as
 * totals are treated differently: instead of being removed, they clear the form checkbox that
 * matches the grid's Tag, T1, T2 or T3. Column 2 holds the row label that is compared against the
 * total captions. An InvalidOperationException raised by RemoveAt, as DataGridView does for the
 * uncommitted new row, is reported in a message box. Both methods then hide any open cell editor.
 * Without a current row, the user is only asked to pick a row.
 */
using System;
using System.Windows.Forms;

namespace ERespondent.CLS.UtilityFunction
{
    class DeleteRow
    {
        public static void DeleteSection1(ReportPanel form, DataGridView gridSection)
        {
            if (gridSection.CurrentRow != null)
            {

                // In section 1 a row whose cells are all null is left in place silently; only a
                // row with at least one value can be deleted.
                bool anyCellIsFilled = false;

                Int32 currentRow = gridSection.CurrentRow.Index;

                try
                {
                    for (int i = 0; i < gridSection.ColumnCount; i++)
                    {
                        if (gridSection[i, currentRow].Value != null)
                            anyCellIsFilled = true;
                    }

                    if (anyCellIsFilled)
                    {
                        // A row with no label in column 2 counts as an ordinary data row and is
                        // removed.
                        if (gridSection[2, currentRow].Value != null)
                        {
                            if (gridSection[2, currentRow].Value.ToString().Equals("Итого")
                                || gridSection[2, currentRow].Value.ToString().Equals("Всего по разделу 1"))
                            {
                                // A Tag other than T1, T2 or T3 matches no case, so a total row is
                                // then neither removed nor changes a checkbox.
                                switch (gridSection.Tag.ToString())
                                {
                                    case "T1":
                                        // RowCount includes the new-row placeholder when adding is
                                        // allowed. A count of 1 with the current row labelled
                                        // "Итого" therefore means the total is the only row and
                                        // adding is off. Removing it and allowing additions again
                                        // leaves an empty, editable table.
                                        if (gridSection.RowCount == 1 &&
                                            gridSection[2, currentRow].Value.ToString().Equals("Итого"))
                                        {
                                            gridSection.Rows.RemoveAt(currentRow);
                                            gridSection.AllowUserToAddRows = true;
                                        }
                                        // The checkbox is cleared even when the total row was kept
                                        // because other rows remain.
                                        form.checkBoxTable1.Checked = false;
                                        break;
                                    case "T2":
                                        if (gridSection.RowCount == 1 &&
                                            gridSection[2, currentRow].Value.ToString().Equals("Итого"))
                                        {
                                            gridSection.Rows.RemoveAt(currentRow);
                                            gridSection.AllowUserToAddRows = true;
                                        }
                                        form.checkBoxTable2.Checked = false;
                                        break;
                                    case "T3":
                                        // For table 3 the total row is never removed here; only
                                        // its checkbox is cleared.
                                        form.checkBoxTable3.Checked = false;
                                        break;
                                }
                            }
                            else
                                gridSection.Rows.RemoveAt(currentRow);
                        }
                        else
                            gridSection.Rows.RemoveAt(currentRow);

                    }

                }
                catch (InvalidOperationException)
                {
                    MessageBox.Show("Удаление непереданной строки невозможно!", "Удаление строки", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                }
                // This runs whether or not a row was removed, including after the error message.
                if (gridSection.EditingControl != null)
                    gridSection.EditingControl.Hide();
            }
            else
            {
                MessageBox.Show("Выберите строку!");
            }
        }

        public static void DeleteSection2(ReportPanel form, DataGridView gridSection)
        {
            if (gridSection.CurrentRow != null)
            {
                Int32 currentRow = gridSection.CurrentRow.Index;

                try
                {
                    // Unlike section 1, there is no check for an all-empty row, so selecting the
                    // placeholder row reaches RemoveAt and ends in the message below.
                    if (gridSection[2, currentRow].Value != null)
                    {
                        if (gridSection[2, currentRow].Value.ToString().Equals("Итого")
                                || gridSection[2, currentRow].Value.ToString().Equals("Всего по разделу 2"))
                        {
                            // Section 2 totals are never removed; each one only clears the
                            // checkbox of its table.
                            switch (gridSection.Tag.ToString())
                            {
                                case "T1":
                                    form.Section2_checkBoxTable1.Checked = false;
                                    break;
                                case "T2":
                                    form.Section2_checkBoxTable2.Checked = false;
                                    break;
                                case "T3":
                                    form.Section2_checkBoxTable3.Checked = false;
                                    break;
                            }
                        }
                        else
                            gridSection.Rows.RemoveAt(currentRow);
                    }
                    else
                        gridSection.Rows.RemoveAt(currentRow);
                }
                catch (InvalidOperationException)
                {
                    MessageBox.Show("Удаление непереданной строки невозможно!", "Удаление строки", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                }
                if (gridSection.EditingControl != null)
                    gridSection.EditingControl.Hide();
            }
            else
            {
                MessageBox.Show("Выберите строку!");
            }
        }
    }
}
