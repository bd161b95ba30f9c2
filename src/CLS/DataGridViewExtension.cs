/*
 * Styles the data-bound rows of two section grids according to flags on their bound entities, and
 * converts the decimal separator in the current cell. PaintTableS1 and PaintTableS2 walk every row
 * and use PRZ1, PRZ2 and PRZ3 to choose a helper. Each helper greys fixed cell indices and makes
 * the row read-only, and any styled row also switches off the grid's new-row placeholder.
 * ReplaceSeparator works on its own and uses only the current cell and Program.SEPARATOR_CULTURE.
 */
using ERespondent.Entity;
using System;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Drawing;

namespace ERespondent.CLS
{
    public static class DataGridViewExtension
    {
        #region Раскрашивание таблиц
        /// <summary>
        /// Greys cells 2 to 5, aligns them right and locks the row, so the row needs at least six
        /// cells; all four cells share one style object.
        /// </summary>
        private static void StyleRowAllSection1(DataGridViewRow row)
        {
            DataGridViewCellStyle grayStyle = new DataGridViewCellStyle()
            {
                BackColor = Color.LightGray,
                Alignment = DataGridViewContentAlignment.MiddleRight
            };

            row.Cells[2].Style = grayStyle;
            row.Cells[3].Style = grayStyle;
            row.Cells[4].Style = grayStyle;
            row.Cells[5].Style = grayStyle;

            row.ReadOnly = true;
        }
        /// <summary>
        /// Applied to total rows: cells 2 to 5 become grey and left-aligned, cells 7 to 14 are set
        /// to white, and cell 6 keeps its style. The row needs at least 15 cells or the indexer
        /// throws.
        /// </summary>
        private static void StyleRowAllTotalSection1(DataGridViewRow row)
        {
            DataGridViewCellStyle grayStyle = new DataGridViewCellStyle()
            {
                BackColor = Color.LightGray,
                Alignment = DataGridViewContentAlignment.MiddleLeft
            };
            DataGridViewCellStyle whiteStyle = new DataGridViewCellStyle()
            {
                BackColor = Color.White
            };

            row.Cells[2].Style = grayStyle;
            row.Cells[3].Style = grayStyle;
            row.Cells[4].Style = grayStyle;
            row.Cells[5].Style = grayStyle;

            //data grid
            for (int x = 7; x <= 14; x++)
            {
                row.Cells[x].Style = whiteStyle;
            }

            row.ReadOnly = true;
        }
        /// <summary>
        /// Call this after binding, since the choice of style comes from DataBoundItem. Rows whose
        /// item is not a Section1_TER, such as the empty new row, are skipped. AllowUserToAddRows
        /// is only set to false here and is never restored.
        /// </summary>
        public static void PaintTableS1(this DataGridView grid)
        {
            foreach (DataGridViewRow row in grid.Rows)
            {
                Section1_TER section1Row = row.DataBoundItem as Section1_TER;

                if (section1Row != null)
                {

                    //звичайний титульний, повністю забарвлюється в сірий
                    if (section1Row.PRZ1 == 1 || section1Row.PRZ1 == 2)
                    {
                        if (section1Row.PRZ2 == 1)
                        {
                            StyleRowAllSection1(row);
                            grid.AllowUserToAddRows = false;
                        }
                    }
                    //кодна сторінка
                    else
                    {
                        //буква і ПЕ розфарбовуємо сірим
                        if (section1Row.PRZ2== 1)
                        {
                            StyleRowAllSection1(row);
                            grid.AllowUserToAddRows = false;
                        }

                        //загальна сума
                        if (section1Row.PRZ3== 1)
                        {
                            StyleRowAllTotalSection1(row);
                            grid.AllowUserToAddRows = false;
                        }
                    }
                }
            }
        }
        #endregion

        #region Раскрашивание таблиц
        private static void StyleRowAllSection2(DataGridViewRow row)
        {
            DataGridViewCellStyle grayStyle = new DataGridViewCellStyle()
            {
                BackColor = Color.LightGray,
                Alignment = DataGridViewContentAlignment.MiddleLeft
            };

            row.Cells[2].Style = grayStyle;
            row.Cells[3].Style = grayStyle;
            row.Cells[4].Style = grayStyle;
            row.Cells[5].Style = grayStyle;
            row.Cells[6].Style = grayStyle;
            row.Cells[7].Style = grayStyle;

            row.ReadOnly = true;
        }
        /// <summary>
        /// Greys cells 2 to 7, whitens cells 8 to 16 and locks the row, so the row needs at least
        /// 17 cells.
        /// </summary>
        private static void StyleRowAllTotalSection2(DataGridViewRow row)
        {
            DataGridViewCellStyle grayStyle = new DataGridViewCellStyle()
            {
                BackColor = Color.LightGray,
                Alignment = DataGridViewContentAlignment.MiddleLeft
            };
            DataGridViewCellStyle whiteStyle = new DataGridViewCellStyle()
            {
                BackColor = Color.White
            };

            row.Cells[2].Style = grayStyle;
            row.Cells[3].Style = grayStyle;
            row.Cells[4].Style = grayStyle;
            row.Cells[5].Style = grayStyle;
            row.Cells[6].Style = grayStyle;
            row.Cells[7].Style = grayStyle;

            //data grid
            for (int x = 8; x <= 16; x++)
            {
                row.Cells[x].Style = whiteStyle;
            }

            row.ReadOnly = true;
        }
        /// <summary>
        /// Unlike PaintTableS1, PRZ1 plays no part here: PRZ2 selects the grey style and PRZ3 the
        /// total style, and the total style wins when both are 1.
        /// </summary>
        public static void PaintTableS2(this DataGridView grid)
        {
            foreach (DataGridViewRow row in grid.Rows)
            {
                Section2_MVT section2Row = row.DataBoundItem as Section2_MVT;

                if (section2Row != null)
                {
                    //буква і ПЕ розфарбовуємо сірим
                    if (section2Row.PRZ2 == 1)
                    {
                        StyleRowAllSection2(row);
                        grid.AllowUserToAddRows = false;
                    }

                    //загальна сума
                    if (section2Row.PRZ3 == 1)
                    {
                        StyleRowAllTotalSection2(row);
                        grid.AllowUserToAddRows = false;
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Rewrites the current cell's text to use the separator in Program.SEPARATOR_CULTURE. With
        /// ',' configured, 3.75 matches the point pattern and becomes 3,75; with any other
        /// separator, commas are replaced by it.
        /// </summary>
        public static void ReplaceSeparator(this DataGridView grid)
        {
            try
            {
                // Neither pattern is anchored and both need at least two digits, so 5 is left as
                // it is while 12 still matches; Replace then changes every occurrence of the
                // symbol.
                var regPoint = new Regex(@"\d+\.?\d+");
                var regComma = new Regex(@"\d+\,?\d+");

                Regex selectedRegex;
                string replacingSymbol;

                if (Program.SEPARATOR_CULTURE.Equals(","))
                {
                    selectedRegex = regPoint;
                    replacingSymbol = ".";

                }
                else
                {
                    selectedRegex = regComma;
                    replacingSymbol = ",";

                }

                // If there is no current cell or its value is null, this line throws. Like any
                // other failure here, that error is rethrown as an ApplicationException that
                // carries only the original message.
                if (selectedRegex.IsMatch(grid.CurrentCell.Value.ToString()))
                {
                    grid.CurrentCell.Value = grid.CurrentCell.Value.ToString().Replace(replacingSymbol, Program.SEPARATOR_CULTURE);
                }
            }
            catch (Exception ex)
            {
                throw new ApplicationException(ex.Message);
            }
        }
    }
}
