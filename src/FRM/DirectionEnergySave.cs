using System.Windows.Forms;

namespace ERespondent.FRM
{
    public class DirectionEnergySave : Form
    {
    }
}
