using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ERespondent.DAL;
using ERespondent.Properties;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ERespondent.Tests
{
    /// <summary>Points the program's settings at a new, empty database file.</summary>
    static class TestDb
    {
        public static DbAccess Fresh()
        {
            string file = Path.Combine(Path.GetTempPath(), "eresp-test-" + Guid.NewGuid().ToString("N") + ".db");
            Settings.Default.ConnectionDB = "Data Source=" + file + ";Schema=DAL/Schema.sql";
            return new DbAccess();
        }

        /// <summary>
        /// Runs the action and answers the message box with this caption that it shows, from inside
        /// the box's modal loop; false when no such box showed.
        /// </summary>
        public static bool Answering(string caption, DialogResult answer, Action action)
        {
            bool asked = false;
            using (var timer = new Timer { Interval = 50 })
            {
                timer.Tick += (sender, e) =>
                {
                    var box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal && f.Text == caption);
                    if (box == null) return;
                    asked = true;
                    box.DialogResult = answer;
                };
                timer.Start();
                action();
            }
            return asked;
        }
    }
}
