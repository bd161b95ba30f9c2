using System.Windows.Forms;

namespace ERespondent
{
    public class ReportPanel : Form
    {
        internal CheckBox checkBoxTable1 = new CheckBox();
        internal CheckBox checkBoxTable2 = new CheckBox();
        internal CheckBox checkBoxTable3 = new CheckBox();
        internal CheckBox Section2_checkBoxTable1 = new CheckBox();
        internal CheckBox Section2_checkBoxTable2 = new CheckBox();
        internal CheckBox Section2_checkBoxTable3 = new CheckBox();

        internal DataGridView GridSection1 { get; private set; }
        internal DataGridView GridSection2 { get; private set; }
    }
}
