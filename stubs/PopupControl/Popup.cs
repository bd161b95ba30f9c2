// Stand-in for the third-party popup control: a drop-down that hosts one control and becomes
// that control's Parent when shown. It does no resizing of its own.
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace PopupControl
{
    public class Popup : ToolStripDropDown
    {
        private readonly Control _content;
        private readonly ToolStripControlHost _host;

        public Popup(Control content)
        {
            _content = content;
            AutoSize = false;
            Padding = Padding.Empty;
            Margin = Padding.Empty;
            _host = new ToolStripControlHost(content) { AutoSize = false, Margin = Padding.Empty, Padding = Padding.Empty };
            Items.Add(_host);
        }

        /// <summary>The hosted control grows to hold its children (Mono draws some controls larger).</summary>
        protected override void OnOpening(CancelEventArgs e)
        {
            var children = _content.Controls.Cast<Control>().ToList();
            _content.Size = new Size(children.Select(c => c.Right).Concat(new[] { _content.Width }).Max(),
                                     children.Select(c => c.Bottom).Concat(new[] { _content.Height }).Max());
            _host.Size = _content.Size;
            Size = _content.Size;
            base.OnOpening(e);
        }

        protected override void OnOpened(System.EventArgs e)
        {
            _content.Location = Point.Empty;
            base.OnOpened(e);
        }

        /// <summary>The hosted control goes first, while this popup is still its Parent.</summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing) _content.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>Resizing messages are not taken over here, so the hosted control handles all.</summary>
        public bool ProcessResizing(ref Message m)
        {
            return false;
        }
    }
}
