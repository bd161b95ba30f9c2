/*
 * Shows the energy-saving directions from one DbAccess in a grid bound to an observable list. New
 * entries go into both the context and the bound list, and nothing is written to the database
 * until SaveDirections calls Save.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ERespondent.DAL;
using ERespondent.Entity;

namespace ERespondent.FRM
{
    /// <summary>
    /// Перечень основных направлений энергосбережения: код, наименование и единица измерения.
    /// </summary>
    public class DirectionEnergySave : Form
    {
        private readonly DbAccess _db = new DbAccess();
        private readonly ObservableListSource<DestinationSave> _directions;
        internal DataGridView dataGridViewDirections;

        public DirectionEnergySave()
        {
            InitializeComponent();
            _directions = _db.GetDestinationSave();
            dataGridViewDirections.DataSource = _directions;
        }

        /// <summary>Новое направление из формы добавления.</summary>
        internal void AddDirection(DestinationSave direction)
        {
            // The entry is added to the context so that Save writes it, and to the bound list so
            // that the grid shows it at once.
            _db.Context.DestinationSaves.Add(direction);
            _directions.Add(direction);
        }

        internal void SaveDirections()
        {
            _db.Save();
        }

        private void InitializeComponent()
        {
            dataGridViewDirections = MainForm.CreateGrid("dataGridViewDirections");
            // Cells 1, 2 and 3 are the code, name and unit that DirectionEnergySaveAddEdit reads.
            dataGridViewDirections.Columns.AddRange(
                new DataGridViewTextBoxColumn { DataPropertyName = "CodeRecord", Visible = false },
                new DataGridViewTextBoxColumn { DataPropertyName = "CodeDirection", HeaderText = "Код направления" },
                new DataGridViewTextBoxColumn { DataPropertyName = "DestinationsSave", HeaderText = "Наименование мероприятия", FillWeight = 300 },
                new DataGridViewTextBoxColumn { DataPropertyName = "Unit", HeaderText = "Единица измерения" });
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 34, FlowDirection = FlowDirection.RightToLeft };
            MainForm.AddButton(buttons, "Сохранить", (sender, e) => SaveDirections());
            MainForm.AddButton(buttons, "Изменить", (sender, e) =>
            {
                if (dataGridViewDirections.CurrentRow != null)
                    new DirectionEnergySaveAddEdit(this, dataGridViewDirections.CurrentRow).ShowDialog(this);
            });
            MainForm.AddButton(buttons, "Добавить", (sender, e) => new DirectionEnergySaveAddEdit(this).ShowDialog(this));
            Controls.Add(dataGridViewDirections);
            Controls.Add(buttons);
            ClientSize = new Size(800, 450);
            StartPosition = FormStartPosition.CenterParent;
            Text = "Перечень основных направлений энергосбережения";
        }
    }
}
