/*
 * Starts the Windows Forms program with visual styles and runs the message loop on MainForm until
 * that form closes; it also exposes the current culture's decimal separator.
 */
using System;
using System.Globalization;
using System.Windows.Forms;
using ERespondent.FRM;

namespace ERespondent
{
    static class Program
    {
        /// <summary>
        /// Decimal separator of the culture the program runs in.
        /// </summary>
        public static readonly string SEPARATOR_CULTURE = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;

        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            // Must run before any window is created, or it throws.
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm());
        }
    }
}
