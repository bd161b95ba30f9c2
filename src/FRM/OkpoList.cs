/*
 * Reference list of organisations held in one DbAccess for the life of the window. Adding and
 * changing call DbAccess at once and then reread the grid, while deleting only takes the entry out
 * of the bound list. Nothing reaches the database until SaveOrganizations calls Save. A small
 * dialog built in code collects the code and name, and it stays open for as long as Apply returns
 * a refusal.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ERespondent.DAL;
using ERespondent.Entity;

namespace ERespondent.FRM
{
    /// <summary>
    /// Справочник организаций (код ОКПО и наименование).
    /// </summary>
    public class OkpoList : Form
    {
        private readonly DbAccess _db = new DbAccess();
        private ObservableListSource<OKPO> _organizations;
        internal DataGridView gridOkpo;

        public OkpoList()
        {
            InitializeComponent();
            ShowOrganizations();
        }

        private void ShowOrganizations()
        {
            _organizations = _db.GetAllOKPO();
            gridOkpo.DataSource = _organizations;
        }

        internal OKPO Current
        {
            get { return gridOkpo.CurrentRow == null ? null : gridOkpo.CurrentRow.DataBoundItem as OKPO; }
        }

        /// <summary>
        /// Adds an organisation, or changes the one given; returns DbAccess's refusal, or null.
        /// </summary>
        internal string Apply(OKPO edited, string code, string name)
        {
            long okpo;
            // Checked before DbAccess is called, so non-numeric text is refused without touching
            // the context.
            if (!long.TryParse(code, out okpo)) return "Код ОКПО должен состоять из цифр.";
            try
            {
                var entered = new OKPO { CodeOKPO = okpo, NameOrganization = name };
                if (edited == null) _db.AddOkpo(entered);
                else _db.UpdateOkpo(edited.CodeOKPO ?? 0, entered);
            }
            catch (ApplicationException e)
            {
                return e.Message;
            }
            // Rebinds to a fresh read, so the grid shows the new or changed entry.
            ShowOrganizations();
            return null;
        }

        internal void Delete(OKPO okpo)
        {
            _organizations.Remove(okpo);
            // Rebinding after the removal rereads the list from the context.
            ShowOrganizations();
        }

        internal void SaveOrganizations()
        {
            _db.Save();
        }

        private void Edit(OKPO edited)
        {
            using (var dialog = new Form { Text = "Организация", ClientSize = new Size(420, 100), FormBorderStyle = FormBorderStyle.FixedDialog, StartPosition = FormStartPosition.CenterParent })
            {
                var code = new TextBox { Location = new Point(130, 10), Width = 270, Text = edited == null ? null : Convert.ToString(edited.CodeOKPO) };
                var name = new TextBox { Location = new Point(130, 38), Width = 270, Text = edited == null ? null : edited.NameOrganization };
                var ok = new Button { Text = "OK", Location = new Point(244, 68) };
                var cancel = new Button { Text = "Отмена", Location = new Point(325, 68), DialogResult = DialogResult.Cancel };
                ok.Click += (sender, e) =>
                {
                    // The code is trimmed and the name is not; on a refusal the dialog stays open
                    // with the entered text kept.
                    string refusal = Apply(edited, code.Text.Trim(), name.Text);
                    if (refusal == null) dialog.Close();
                    else MessageBox.Show(dialog, refusal, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                };
                dialog.Controls.Add(new Label { Text = "Код ОКПО", Location = new Point(10, 13), AutoSize = true });
                dialog.Controls.Add(new Label { Text = "Наименование", Location = new Point(10, 41), AutoSize = true });
                dialog.Controls.AddRange(new Control[] { code, name, ok, cancel });
                dialog.AcceptButton = ok;
                dialog.CancelButton = cancel;
                dialog.ShowDialog(this);
            }
        }

        private void InitializeComponent()
        {
            gridOkpo = MainForm.CreateGrid("gridOkpo");
            gridOkpo.Columns.Add(new DataGridViewTextBoxColumn { DataPropertyName = "CodeOKPO", HeaderText = "Код ОКПО" });
            gridOkpo.Columns.Add(new DataGridViewTextBoxColumn { DataPropertyName = "NameOrganization", HeaderText = "Наименование организации", FillWeight = 300 });
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 34, FlowDirection = FlowDirection.RightToLeft };
            MainForm.AddButton(buttons, "Сохранить", (sender, e) => SaveOrganizations());
            MainForm.AddButton(buttons, "Удалить", (sender, e) => { if (Current != null) Delete(Current); });
            MainForm.AddButton(buttons, "Изменить", (sender, e) => { if (Current != null) Edit(Current); });
            MainForm.AddButton(buttons, "Добавить", (sender, e) => Edit(null));
            Controls.Add(gridOkpo);
            Controls.Add(buttons);
            ClientSize = new Size(700, 450);
            StartPosition = FormStartPosition.CenterParent;
            Text = "Справочник организаций (ОКПО)";
        }
    }
}
