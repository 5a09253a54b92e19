/*
 * Main window that opens minimized and off the taskbar, so nothing visible appears.
 */
using System.Windows.Forms;

namespace SpiderRates
{
    public partial class Form1 : Form
    {
        public Form1()
        {
            this.WindowState = FormWindowState.Minimized;
            this.ShowInTaskbar = false;
            InitializeComponent();
        }
    }
}
