using System;
using System.Windows.Forms;

namespace NorteVex
{
    public partial class Main : Form
    {
        public Main()
        {
            InitializeComponent();
        }

        private void Main_Load(object sender, EventArgs e)
        {
            openEmailWindows();
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            openEmailWindows();
        }

        /// <summary>
        /// Opens a Receiving Email window when no receive run is on and a Sending Email window when
        /// no send run is on. Each is shown either way, since its run starts when it loads; the
        /// Program flags only choose between a normal window and a minimized one without a taskbar entry.
        /// </summary>
        private void openEmailWindows()
        {
            if (!Program.isReceivingEmail) showWindow(new ReceiveEmail(), Program.isReceivingEmailShowed);
            if (!Program.isSendingEmail) showWindow(new SendEmail(), Program.isSendingEmailShowed);
        }

        private void showWindow(Form frmWindow, bool bShowed)
        {
            if (!bShowed)
            {
                frmWindow.WindowState = FormWindowState.Minimized;
                frmWindow.ShowInTaskbar = false;
            }
            frmWindow.Show();
        }
    }
}
