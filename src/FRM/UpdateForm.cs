/*
 * Runs UpdateHelper on a background worker that starts once the form is shown. The helper writes
 * its steps into the log list, and progress events set the bar.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ERespondent.CLS.Update;

namespace ERespondent.FRM
{
    /// <summary>
    /// Проверка обновлений: журнал шагов (значок, время, сообщение) и ход проверки.
    /// </summary>
    public class UpdateForm : Form
    {
        internal ListView listViewLog;
        internal ProgressBar progressBar;
        internal BackgroundWorker worker;

        public UpdateForm()
        {
            InitializeComponent();
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            worker.RunWorkerAsync();
        }

        private void InitializeComponent()
        {
            // Information, Warning, Error: the order of UpdateHelper's image indexes (blank placeholders).
            var images = new ImageList();
            for (int i = 0; i < 3; i++) images.Images.Add(new Bitmap(16, 16));
            listViewLog = new ListView { Dock = DockStyle.Fill, View = View.Details, SmallImageList = images, FullRowSelect = true };
            listViewLog.Columns.Add("", 24);
            listViewLog.Columns.Add("Время", 90);
            listViewLog.Columns.Add("Сообщение", 360);
            progressBar = new ProgressBar { Dock = DockStyle.Bottom, Height = 20 };
            worker = new BackgroundWorker();
            worker.DoWork += (sender, e) => new UpdateHelper(listViewLog).InstallUpdateSyncWithInfo(worker);
            worker.ProgressChanged += (sender, e) => progressBar.Value = e.ProgressPercentage;
            Controls.Add(listViewLog);
            Controls.Add(progressBar);
            ClientSize = new Size(500, 260);
            StartPosition = FormStartPosition.CenterParent;
            Text = "Проверка обновлений";
        }
    }
}
