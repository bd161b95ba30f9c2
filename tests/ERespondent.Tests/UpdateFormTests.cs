/*
 * Shows the update window on the test thread and pumps messages until its background worker
 * reports completion, then checks the single log line and the progress bar. A small
 * synchronization context sends every posted callback to the window itself, so completion and
 * progress callbacks reach the thread that is pumping.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using ERespondent.FRM;
using Xunit;

namespace ERespondent.Tests
{
    public class UpdateFormTests
    {
        /// <summary>
        /// Posts to the window's thread: Mono's WindowsFormsSynchronizationContext posts to the
        /// thread that made the first one, which may be an earlier test's and no longer pumps.
        /// </summary>
        private class WindowContext : SynchronizationContext
        {
            private readonly Control _window;

            public WindowContext(Control window)
            {
                _window = window;
            }

            public override void Post(SendOrPostCallback d, object state)
            {
                // BeginInvoke queues the callback on the thread that owns the window's handle,
                // which is the test thread running the pump loop below.
                _window.BeginInvoke(d, state);
            }
        }

        [Fact]
        public void UpdateCheckOfACopyNotInstalledThroughClickOnceLogsStartAndTenPercent()
        {
            var window = new UpdateForm();
            // The context must be in place before the worker starts, so that its completion
            // callback is posted here.
            SynchronizationContext.SetSynchronizationContext(new WindowContext(window));
            bool done = false;
            window.worker.RunWorkerCompleted += (sender, e) => done = true;
            window.Show();
            // The loop gives up after twenty seconds; each DoEvents runs the callbacks queued so
            // far.
            var until = DateTime.Now.AddSeconds(20);
            while (!done && DateTime.Now < until) Application.DoEvents();
            // One more pass runs anything queued just before the completion handler set the flag.
            Application.DoEvents();
            window.Hide();

            // A false flag here means the deadline passed before the worker finished.
            Assert.True(done);
            var line = Assert.Single(window.listViewLog.Items.Cast<ListViewItem>());
            Assert.Equal("Старт...", line.SubItems[2].Text);
            Assert.Equal(0, line.ImageIndex);
            Assert.Equal(10, window.progressBar.Value);
        }
    }
}
