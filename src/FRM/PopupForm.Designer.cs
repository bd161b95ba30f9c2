namespace ERespondent.FRM
{
    partial class PopupForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PopupForm));
            this.dataGridViewDestination = new System.Windows.Forms.DataGridView();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewDestination)).BeginInit();
            this.SuspendLayout();
            // 
            // dataGridViewDestination
            // 
            this.dataGridViewDestination.AllowUserToAddRows = false;
            this.dataGridViewDestination.AllowUserToDeleteRows = false;
            this.dataGridViewDestination.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.dataGridViewDestination.BackgroundColor = System.Drawing.SystemColors.GradientInactiveCaption;
            this.dataGridViewDestination.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridViewDestination.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dataGridViewDestination.Location = new System.Drawing.Point(0, 0);
            this.dataGridViewDestination.Name = "dataGridViewDestination";
            this.dataGridViewDestination.ReadOnly = true;
            this.dataGridViewDestination.RowHeadersVisible = false;
            this.dataGridViewDestination.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dataGridViewDestination.Size = new System.Drawing.Size(728, 332);
            this.dataGridViewDestination.TabIndex = 0;
            this.dataGridViewDestination.CellMouseDoubleClick += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.dataGridViewDestination_CellMouseDoubleClick);
            // 
            // PopupForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.GradientActiveCaption;
            this.ClientSize = new System.Drawing.Size(728, 332);
            this.Controls.Add(this.dataGridViewDestination);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "PopupForm";
            this.Text = "Наименование мероприятия";
            this.Load += new System.EventHandler(this.PopupForm_Load);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewDestination)).EndInit();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.DataGridView dataGridViewDestination;
    }
}
