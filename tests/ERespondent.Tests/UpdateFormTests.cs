using System;
using System.Linq;
using System.Windows.Forms;
using ERespondent.FRM;
using Xunit;

namespace ERespondent.Tests
{
    public class UpdateFormTests
    {
        [Fact]
        public void UpdateCheckOfACopyNotInstalledThroughClickOnceLogsStartAndTenPercent()
        {
            var window = new UpdateForm();
            bool done = false;
            window.worker.RunWorkerCompleted += (sender, e) => done = true;
            window.Show();
            var until = DateTime.Now.AddSeconds(20);
            while (!done && DateTime.Now < until) Application.DoEvents();
            Application.DoEvents();
            window.Hide();

            Assert.True(done);
            var line = Assert.Single(window.listViewLog.Items.Cast<ListViewItem>());
            Assert.Equal("Старт...", line.SubItems[2].Text);
            Assert.Equal(0, line.ImageIndex);
            Assert.Equal(10, window.progressBar.Value);
        }
    }
}
