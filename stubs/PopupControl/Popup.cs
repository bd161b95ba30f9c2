// Stand-in for the third-party popup control: a drop-down that hosts one control and becomes
// that control's Parent when shown. It does no resizing of its own.
using System.Windows.Forms;

namespace PopupControl
{
    public class Popup : ToolStripDropDown
    {
        public Popup(Control content)
        {
            AutoSize = false;
            Padding = Padding.Empty;
            Margin = Padding.Empty;
            Size = content.Size;
            Items.Add(new ToolStripControlHost(content) { AutoSize = false, Margin = Padding.Empty, Padding = Padding.Empty, Size = content.Size });
        }

        /// <summary>Resizing messages are not taken over here, so the hosted control handles all.</summary>
        public bool ProcessResizing(ref Message m)
        {
            return false;
        }
    }
}
