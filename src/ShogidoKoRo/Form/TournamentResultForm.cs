using System;
using System.Windows.Forms;

namespace Shogidokoro
{
    public partial class TournamentResultForm : Form
    {
    }
}
