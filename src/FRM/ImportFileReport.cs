/*
 * A dialog that lets the user pick an XML report file and hands its path back to the caller.
 * Browse hides the status label and disables Import, then opens a file dialog filtered to .xml
 * files. When a file is chosen, it enables Import, shows the label and puts the path in the
 * read-only box. Import sets DialogResult to OK and closes, after which the caller reads
 * PathToXmlFile.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ERespondent.FRM
{
    public class ImportFileReport : Form
    {
        private Label labelPath;
        private TextBox textBoxFilePath;
        private Button buttonBrowse;
        private Button buttonImport;
        private Label labelStatusLoad;
        /// <summary>
        /// Returns only the box text; this form never opens or reads the file.
        /// </summary>
        public String PathToXmlFile { get { return textBoxFilePath.Text; } }
        private IContainer components = null;
        public ImportFileReport()
        {
            InitializeComponent();
        }
        private void buttonBrowse_Click(object sender, EventArgs e)
        {
            // Reset first, so cancelling the file dialog leaves Import disabled even though the
            // box still shows an earlier path.
            labelStatusLoad.Visible = false;
            buttonImport.Enabled = false;
            try
            {
                using (OpenFileDialog dialog = new OpenFileDialog())
                {
                    dialog.Filter = "Xml документ (*.xml)|*.xml";

                    // An empty FileName is treated like a cancel, so Import stays disabled.
                    if (DialogResult.OK == dialog.ShowDialog() && dialog.FileName.Length > 0)
                    {
                        buttonImport.Enabled = true;
                        labelStatusLoad.Visible = true;
                        textBoxFilePath.Text = dialog.FileName;
                    }
                }
            }
            catch (System.Xml.XmlException)
            {
                MessageBox.Show("Ошибка при обработке Xml-файла. Возможно отчет поврежден.", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (System.IO.FileNotFoundException)
            {

                MessageBox.Show("Файл не существует или попытка доступа к файлу закончилась неудачей.", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (System.IO.PathTooLongException)
            {
                MessageBox.Show("Путь или имя файла превышает максимальную длину, определенную системой.", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (Exception)
            {
                // Exceptions other than the three above pass to the caller unchanged.
                throw;
            }
        }
        private void buttonImport_Click(object sender, EventArgs e)
        {
            // Setting DialogResult makes ShowDialog return OK; closing the window another way
            // returns Cancel, so the caller can tell the two apart.
            DialogResult = DialogResult.OK;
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
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ImportFileReport));
            labelPath = new Label();
            textBoxFilePath = new TextBox();
            buttonBrowse = new Button();
            buttonImport = new Button();
            labelStatusLoad = new Label();
            SuspendLayout();
            // 
            // labelPath
            // 
            labelPath.AutoSize = true;
            labelPath.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            labelPath.Location = new Point(9, 9);
            labelPath.Name = "labelPath";
            labelPath.Size = new Size(104, 15);
            labelPath.TabIndex = 0;
            labelPath.Text = "Выберите файл:";
            // 
            // textBoxFilePath
            // 
            textBoxFilePath.Location = new Point(12, 28);
            textBoxFilePath.Name = "textBoxFilePath";
            textBoxFilePath.ReadOnly = true;
            textBoxFilePath.Size = new Size(386, 20);
            textBoxFilePath.TabIndex = 1;
            // 
            // buttonBrowse
            // 
            buttonBrowse.Location = new Point(405, 26);
            buttonBrowse.Name = "buttonBrowse";
            buttonBrowse.Size = new Size(75, 23);
            buttonBrowse.TabIndex = 2;
            buttonBrowse.Text = "Обзор...";
            buttonBrowse.UseVisualStyleBackColor = true;
            buttonBrowse.Click += new EventHandler(buttonBrowse_Click);
            // 
            // buttonImport
            // 
            buttonImport.Enabled = false;
            buttonImport.Location = new Point(405, 77);
            buttonImport.Name = "buttonImport";
            buttonImport.Size = new Size(75, 23);
            buttonImport.TabIndex = 3;
            buttonImport.Text = "Импорт";
            buttonImport.UseVisualStyleBackColor = true;
            buttonImport.Click += new EventHandler(buttonImport_Click);
            // 
            // labelStatusLoad
            // 
            labelStatusLoad.AutoSize = true;
            labelStatusLoad.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            labelStatusLoad.ForeColor = Color.Green;
            labelStatusLoad.Location = new Point(9, 51);
            labelStatusLoad.Name = "labelStatusLoad";
            labelStatusLoad.Size = new Size(150, 15);
            labelStatusLoad.TabIndex = 4;
            labelStatusLoad.Text = "Отчет успешно загружен";
            labelStatusLoad.Visible = false;
            // 
            // ImportFileReport
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = SystemColors.GradientActiveCaption;
            ClientSize = new Size(489, 112);
            Controls.Add(labelStatusLoad);
            Controls.Add(buttonImport);
            Controls.Add(buttonBrowse);
            Controls.Add(textBoxFilePath);
            Controls.Add(labelPath);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            Icon = ((Icon)(resources.GetObject("$this.Icon")));
            MaximizeBox = false;
            MaximumSize = new Size(505, 150);
            MinimizeBox = false;
            MinimumSize = new Size(505, 150);
            Name = "ImportFileReport";
            Text = "Импорт отчета";
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
