/*
 * Dialog that collects the organisation, year and quarter for a new or copied report. The OKPO box
 * offers reference entries but also accepts typed text, and picking an entry fills in the name.
 * The properties read the controls each time they are asked, and OK closes the dialog only after
 * the code passes its check.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ERespondent.CLS.ViewModel;
using ERespondent.Entity;

namespace ERespondent.FRM
{
    /// <summary>
    /// Организация (из справочника ОКПО или введенная), год и квартал нового отчета.
    /// </summary>
    public class NewReportForm : Form
    {
        private ComboBox comboBoxOkpo;
        private TextBox textBoxName;
        private NumericUpDown numericYear;
        private ComboBox comboBoxQuarter;

        public NewReportForm(IEnumerable<OKPO> organizations)
        {
            InitializeComponent();
            comboBoxOkpo.DisplayMember = "CodeOKPO";
            // Entries are sorted by code, and DisplayMember makes the box's Text the code, whether
            // typed or picked.
            comboBoxOkpo.Items.AddRange(organizations.OrderBy(o => o.CodeOKPO).Cast<object>().ToArray());
            comboBoxOkpo.SelectedIndexChanged += (sender, e) =>
            {
                var okpo = comboBoxOkpo.SelectedItem as OKPO;
                if (okpo != null) textBoxName.Text = okpo.NameOrganization;
            };
        }

        public NewReportViewModel Organization
        {
            // The code is trimmed but the name is taken as typed, even when it differs from the
            // reference entry.
            get { return new NewReportViewModel { Okpo = comboBoxOkpo.Text.Trim(), NameOrganization = textBoxName.Text }; }
        }

        public string Year { get { return numericYear.Value.ToString(); } }

        public string Quarter { get { return comboBoxQuarter.Text; } }

        private void buttonOk_Click(object sender, EventArgs e)
        {
            long code;
            // Any whole number from 100000000 upward passes: "12345678" is refused and "123456789"
            // accepted. Non-numeric text, or a value beyond the long range, fails TryParse.
            if (!long.TryParse(Organization.Okpo, out code) || code < 100000000)
            {
                MessageBox.Show(this, "Код ОКПО должен состоять не менее чем из 9 цифр.", "Новый отчет", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            DialogResult = DialogResult.OK;
            Close();
        }

        private Control AddField(string caption, Control field, int top)
        {
            Controls.Add(new Label { Text = caption, Location = new Point(12, top + 3), AutoSize = true });
            field.Location = new Point(150, top);
            field.Width = 300;
            Controls.Add(field);
            return field;
        }

        /// <summary>
        /// The quarter box preselects the current quarter as (month - 1) / 3, so May gives index 1,
        /// the item "2"; the year starts at the current year within 2000 to 2100.
        /// </summary>
        private void InitializeComponent()
        {
            comboBoxOkpo = (ComboBox)AddField("Код ОКПО", new ComboBox { Name = "comboBoxOkpo" }, 12);
            textBoxName = (TextBox)AddField("Организация", new TextBox { Name = "textBoxName" }, 40);
            numericYear = (NumericUpDown)AddField("Год", new NumericUpDown { Name = "numericYear", Minimum = 2000, Maximum = 2100, Value = DateTime.Now.Year }, 68);
            comboBoxQuarter = (ComboBox)AddField("Квартал", new ComboBox { Name = "comboBoxQuarter", DropDownStyle = ComboBoxStyle.DropDownList }, 96);
            comboBoxQuarter.Items.AddRange(new object[] { "1", "2", "3", "4" });
            comboBoxQuarter.SelectedIndex = (DateTime.Now.Month - 1) / 3;
            var buttonOk = new Button { Text = "OK", Location = new Point(294, 132) };
            var buttonCancel = new Button { Text = "Отмена", Location = new Point(375, 132), DialogResult = DialogResult.Cancel };
            buttonOk.Click += buttonOk_Click;
            Controls.Add(buttonOk);
            Controls.Add(buttonCancel);
            AcceptButton = buttonOk;
            CancelButton = buttonCancel;
            ClientSize = new Size(464, 166);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Новый отчет";
        }
    }
}
