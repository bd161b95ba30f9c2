/*
 * A dialog for adding or editing one energy-saving direction, made of a code, a name and a unit.
 * The constructor picks the mode: with a grid row it fills the three boxes from cells 1–3, and OK
 * writes them back into that row. Without a row, OK builds a DestinationSave and passes it to the
 * owning DirectionEnergySave through AddDirection. The code is read as a nullable int, and a code
 * that is not a number shows a warning and keeps the dialog open.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ERespondent.FRM
{
    /// <summary>
    /// Форма добавления и редактирования основного направления энергосбережения и повышения энергетической эффективности
    /// </summary>
    public class DirectionEnergySaveAddEdit : Form
    {
        /// <summary>
        /// Данные формы
        /// </summary>
        private readonly DirectionEnergySave _form;
        /// <summary>
        /// Set only by the editing constructor; buttonOk_Click writes back to the row when this is
        /// not null and adds a new direction otherwise.
        /// </summary>
        private DataGridViewRow _rowEdit;
        private Label labelNumber;
        private Label labelDirectionName;
        private Label labelUnit;
        private TextBox textBoxKod;
        private TextBox textBoxNameDir;
        private TextBox textBoxUnit;
        private Button buttonOk;
        private Button buttonCancel;
        private IContainer components = null;

        public DirectionEnergySaveAddEdit(DirectionEnergySave form)
        {
            InitializeComponent();
            _form = form;
        }
        public DirectionEnergySaveAddEdit(DirectionEnergySave form, DataGridViewRow currentRow)
        {
            InitializeComponent();
            _rowEdit = currentRow;
            _form = form;
            // Cells 1, 2 and 3 hold the code, the name and the unit; a null cell value leaves its
            // box empty.
            textBoxKod.Text = _rowEdit.Cells[1].Value != null ? _rowEdit.Cells[1].Value.ToString() : null;
            textBoxNameDir.Text = _rowEdit.Cells[2].Value != null ? _rowEdit.Cells[2].Value.ToString() : null;
            textBoxUnit.Text = _rowEdit.Cells[3].Value != null ? _rowEdit.Cells[3].Value.ToString() : null;
        }
        /// <summary>
        /// Writes the boxes into the edited row, or adds a new direction to the list window.
        /// </summary>
        private void buttonOk_Click(object sender, EventArgs e)
        {
            int? code;
            try
            {
                // An empty box gives a null code instead of an error; "12" gives 12, while "1a" or
                // " " throws FormatException.
                code = String.IsNullOrEmpty(textBoxKod.Text) ? null : (int?)Convert.ToInt32(textBoxKod.Text);
            }
            catch (FormatException)
            {
                MessageBox.Show(this, "Код направления должен быть числом.", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                // Returning here leaves the dialog open with the user's text so the code can be
                // corrected.
                return;
            }
            if (_rowEdit != null)
            {
                // The row is changed in place, so the caller's grid shows the edit without a call
                // to AddDirection.
                _rowEdit.Cells[1].Value = code;
                _rowEdit.Cells[2].Value = textBoxNameDir.Text;
                _rowEdit.Cells[3].Value = textBoxUnit.Text;
            }
            else
            {
                _form.AddDirection(new Entity.DestinationSave { CodeDirection = code, DestinationsSave = textBoxNameDir.Text, Unit = textBoxUnit.Text });
            }
            // Both modes close the form without setting DialogResult.
            Close();
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            // Closing here discards whatever was typed; neither the row nor the list window is
            // touched.
            Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(DirectionEnergySaveAddEdit));
            labelNumber = new Label();
            labelDirectionName = new Label();
            labelUnit = new Label();
            textBoxKod = new TextBox();
            textBoxNameDir = new TextBox();
            textBoxUnit = new TextBox();
            buttonOk = new Button();
            buttonCancel = new Button();
            SuspendLayout();
            // 
            // labelNumber
            // 
            labelNumber.AutoSize = true;
            labelNumber.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            labelNumber.Location = new Point(12, 21);
            labelNumber.Name = "labelNumber";
            labelNumber.Size = new Size(95, 13);
            labelNumber.TabIndex = 0;
            labelNumber.Text = "Код направления";
            // 
            // labelDirectionName
            // 
            labelDirectionName.AutoSize = true;
            labelDirectionName.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            labelDirectionName.Location = new Point(12, 47);
            labelDirectionName.Name = "labelDirectionName";
            labelDirectionName.Size = new Size(153, 13);
            labelDirectionName.TabIndex = 1;
            labelDirectionName.Text = "Наименование мероприятия";
            // 
            // labelUnit
            // 
            labelUnit.AutoSize = true;
            labelUnit.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            labelUnit.Location = new Point(12, 75);
            labelUnit.Name = "labelUnit";
            labelUnit.Size = new Size(109, 13);
            labelUnit.TabIndex = 2;
            labelUnit.Text = "Единица измерения";
            // 
            // textBoxKod
            // 
            textBoxKod.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            textBoxKod.Location = new Point(188, 18);
            textBoxKod.Name = "textBoxKod";
            textBoxKod.Size = new Size(311, 20);
            textBoxKod.TabIndex = 3;
            // 
            // textBoxNameDir
            // 
            textBoxNameDir.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            textBoxNameDir.Location = new Point(188, 44);
            textBoxNameDir.Name = "textBoxNameDir";
            textBoxNameDir.Size = new Size(311, 20);
            textBoxNameDir.TabIndex = 4;
            // 
            // textBoxUnit
            // 
            textBoxUnit.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            textBoxUnit.Location = new Point(188, 72);
            textBoxUnit.Name = "textBoxUnit";
            textBoxUnit.Size = new Size(311, 20);
            textBoxUnit.TabIndex = 5;
            // 
            // buttonOk
            // 
            buttonOk.Location = new Point(343, 107);
            buttonOk.Name = "buttonOk";
            buttonOk.Size = new Size(75, 23);
            buttonOk.TabIndex = 6;
            buttonOk.Text = "OK";
            buttonOk.UseVisualStyleBackColor = true;
            buttonOk.Click += new EventHandler(buttonOk_Click);
            // 
            // buttonCancel
            // 
            buttonCancel.Location = new Point(424, 107);
            buttonCancel.Name = "buttonCancel";
            buttonCancel.Size = new Size(75, 23);
            buttonCancel.TabIndex = 7;
            buttonCancel.Text = "Отмена";
            buttonCancel.UseVisualStyleBackColor = true;
            buttonCancel.Click += new EventHandler(buttonCancel_Click);
            // 
            // DirectionEnergySaveAddEdit
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = SystemColors.GradientActiveCaption;
            ClientSize = new Size(511, 133);
            Controls.Add(buttonCancel);
            Controls.Add(buttonOk);
            Controls.Add(textBoxUnit);
            Controls.Add(textBoxNameDir);
            Controls.Add(textBoxKod);
            Controls.Add(labelUnit);
            Controls.Add(labelDirectionName);
            Controls.Add(labelNumber);
            Icon = ((Icon)(resources.GetObject("$this.Icon")));
            Name = "DirectionEnergySaveAddEdit";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Перечень основных направлений энергосбережения";
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
