using System;
using System.Windows.Forms;

namespace NorteVex
{
    static class Program
    {
        /// <summary>
        /// Process-wide flags shared between forms; this program's SendEmail sets isSendingEmail
        /// when its run starts and clears it when sending ends or the form closes.
        /// </summary>
        public static bool isReceivingEmail = false;
        public static bool isSendingEmail = false;
        public static bool isSendingSMS = false;
        public static bool isSendingReport = false;
        public static bool isReceivingEmailShowed = false; //Show or not Receive Email Window
        public static bool isSendingEmailShowed = true;    //Show or not Send Email Window
        public static bool isSendingReportShowed = true;    //Show or not Send Report Window
        public static bool isSendingSMSShowed = true;       //Show or not Send SMS Window

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Main());
        }
    }
}
